/*
 * Multiplies its inputs together, dividing by any input marked with '/' in Reciprocality. With one
 * port it reduces that port's elements to a single scalar; with several it combines the ports
 * element by element, and a scalar port applies to every element. The width methods mark every
 * port unresolved, take the widest input as the output width, and propose that width to input
 * ports that are still unresolved.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemProduct : QModelSystem
    {
        /// <summary>
        /// Character i of Reciprocality being '/' makes input i a divisor; any other character or a
        /// missing one makes it a factor.
        /// </summary>
        public QModelSystemProduct(QModelSolver context, int numInputPorts = 1, string reciprocality = null)
            : base(context, numInputPorts, 1)
        {
            if (reciprocality == null)
                Reciprocality = string.Empty;
            else
                Reciprocality = reciprocality;
        }

        /// <summary>
        /// Reciprocality is read on each evaluation, so a change applies from the next step on;
        /// with one port its characters index elements, and with several they index ports.
        /// </summary>
        public string Reciprocality;

        public override string SystemName
        {
            get { return systemName; }
        }

        protected override void EvaluateOutputs(double t)
        {
            if (U == null)
                return;
            if (Y == null)
                throw new QException("Error: Product cannot compute the system output because the output signal is null.");

            var output = GetOutputPort(0);
            if (NumberOfInputPorts == 1)
            {
                var input = GetInputPort(0);
                var inputSize = GetInputPortWidth(0);
                output[0].Value = 1.0;
                for (var idx = 0; idx < inputSize; ++idx)
                {
                    var inputElement = input[idx];
                    // A null element is skipped and so acts as a factor of 1.
                    if (inputElement != null)
                    {
                        if (idx < Reciprocality.Length && Reciprocality[idx] == '/')
                            output[0].Value /= inputElement.Value;
                        else
                            output[0].Value *= inputElement.Value;
                    }
                }
            }
            else
            {
                var outputSize = GetOutputPortWidth(0);
                // The output is reset to 1.0 every step, because the ports below multiply into it
                // in place.
                for (var idx = 0; idx < outputSize; ++idx)
                    output[idx].Value = 1.0;
                for (var port = 0; port < NumberOfInputPorts; ++port)
                {
                    var input = GetInputPort(port);
                    if (input != null)
                    {
                        if (port < Reciprocality.Length && Reciprocality[port] == '/')
                        {
                            // A scalar port is applied to every output element; any other width
                            // must equal the output width.
                            if (input.Length == 1)
                            {
                                // A null scalar element is skipped, leaving the output as it
                                // stands.
                                if (input[0] != null)
                                {
                                    var value = input[0].Value;
                                    for (var idx = 0; idx < outputSize; ++idx)
                                        output[idx].Value /= value;
                                }
                            }
                            else if (input.Length == outputSize)
                            {
                                for (var idx = 0; idx < outputSize; ++idx)
                                {
                                    if (input[idx] != null)
                                        output[idx].Value /= input[idx].Value;
                                }
                            }
                            else
                                throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, "product"));
                        }
                        else
                        {
                            if (input.Length == 1)
                            {
                                if (input[0] != null)
                                {
                                    var value = input[0].Value;
                                    for (var idx = 0; idx < outputSize; ++idx)
                                        output[idx].Value *= value;
                                }
                            }
                            else if (input.Length == outputSize)
                            {
                                for (var idx = 0; idx < outputSize; ++idx)
                                {
                                    if (input[idx] != null)
                                        output[idx].Value *= input[idx].Value;
                                }
                            }
                            else
                                throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, "product"));
                        }
                    }
                }
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            for (var i = 0; i < NumberOfInputPorts; ++i)
                SetInputPortWidth(i, -1);
            SetOutputPortWidth(0, -1);
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // One port always reduces to a scalar output.
            if (NumberOfInputPorts == 1)
                SetOutputPortWidth(0, 1);
            else
            {
                // An unresolved -1 loses to any resolved width, so the result is -1 only if every
                // port is unresolved.
                var inputSize = GetInputPortWidth(0);
                for (var i = 1; i < NumberOfInputPorts; ++i)
                    inputSize = Math.Max(inputSize, GetInputPortWidth(i));
                if (inputSize != -1)
                {
                    // Port 0 is not checked here, but a mismatch on it is still caught by the
                    // length check during evaluation.
                    for (var i = 1; i < NumberOfInputPorts; ++i)
                    {
                        var ii = GetInputPortWidth(i);
                        // Scalar inputs broadcast, so only non-scalar widths must match the widest
                        // input.
                        if (ii != -1 && ii > 1 && ii != inputSize) // nonscalar inputs
                            throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, "product"));
                    }
                    // As with a broadcast, a width of 1 is committed only once inputs are
                    // resolved, because a later vector input could still widen it.
                    if (inputsResolved || inputSize > 1)
                        SetOutputPortWidth(0, inputSize);
                }
            }
        }

        /// <summary>
        /// It returns true whenever any input width is known, even if no port was changed.
        /// </summary>
        public override bool DeterminePreferredInputSignalDimensions()
        {
            bool hasInputConstraints = false;
            var inputSize = GetInputPortWidth(0);
            for (var i = 1; i < NumberOfInputPorts; ++i)
                inputSize = Math.Max(inputSize, GetInputPortWidth(i));

            if (inputSize != -1)
            {
                for (var i = 0; i < NumberOfInputPorts; ++i)
                {
                    // Only unresolved ports get the proposed width; ports that are already
                    // resolved, scalars included, are left alone.
                    if (GetInputPortWidth(i) == -1)
                        SetInputPortWidth(i, inputSize);
                }
                hasInputConstraints = true;
            }
            return hasInputConstraints;
        }

        static readonly string systemName = "Product";
    }
}
