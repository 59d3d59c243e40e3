/*
 * Routes data to outputs under a control input on port 0, treating control values as 1-based
 * choices clamped into range. With exactly two input ports it picks elements: each control element
 * selects one element of the data vector on port 1 into the single output port. With more ports it
 * picks whole ports: control element i chooses which data port is copied to output port i, and all
 * data ports must share one width. Widths start unresolved at -1 and are filled in from connected
 * data.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemSelector : QModelSystem
    {
        private static readonly string systemName = "Selector";

        /// <summary>
        /// The base sees the port counts before the check below. The two-input case always gets
        /// exactly one output port, whatever numOutputPorts says.
        /// </summary>
        public QModelSystemSelector(QModelSolver context, int numInputPorts, int numOutputPorts) : base(context, numInputPorts, (numInputPorts == 2) ? 1 : numOutputPorts)
        {
            if (numInputPorts < 2)
                throw new QException(CoreResources.TooFewSelectorInputs);
        }

        public override string SystemName => systemName;

        protected override void EvaluateOutputs(double t)
        {
            if (U is null)
                return;

            if (Y is null)
                throw new QException("Error: cannot compute the system output because the output signal is null.");

            var input = GetInputPort(0);
            var numControlSignals = GetInputPortWidth(0);

            if (NumberOfInputPorts == 2)
            {
                var input1 = GetInputPort(1);
                var output = GetOutputPort(0);
                var numSignals = GetInputPortWidth(1);

                for (var i = 0; i < numControlSignals; i++)
                {
                    // Control values are 1-based and truncated toward zero. With data width 3,
                    // control {0, 2, 7} gives indices 0, 1 and 2 after clamping, so out-of-range
                    // choices stick to the first or last element.
                    var index = (int)(input[i].Value - 1.0);

                    if (index < 0)
                        index = 0;
                    else if (index >= numSignals)
                        index = numSignals - 1;

                    output[i].Value = input1[index].Value;
                }
            }
            else
            {
                for (var i = 0; i < numControlSignals; i++)
                {
                    // Port 0 is the control, so valid choices run from 1 to NumberOfInputPorts -
                    // 1. With four input ports, control {0, 5} copies port 1 to output 0 and port
                    // 3 to output 1.
                    var index = (int)input[i].Value;

                    if (index < 1)
                        index = 1;
                    else if (index >= NumberOfInputPorts)
                        index = NumberOfInputPorts - 1;

                    var signals = GetInputPort(index);
                    var output = GetOutputPort(i);
                    // The copy length comes from the output port, which
                    // DetermineOutputSignalDimensions sets to the shared data width.
                    var numSignals = GetOutputPortWidth(i);
                    for (var j = 0; j < numSignals; j++)
                        output[j].Value = signals[j].Value;
                }
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            for (var i = 0; i < NumberOfInputPorts; i++)
                SetInputPortWidth(i, -1);
            for (var i = 0; i < NumberOfOutputPorts; i++)
                SetOutputPortWidth(i, -1);
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            if (NumberOfInputPorts == 2)
            {
                if (!inputsResolved)
                    return;

                var dim = GetInputPortWidth(0);

                // In element mode there is one output element per control element.
                SetOutputPortWidth(0, dim);
            }
            else
            {
                var maxDim = GetInputPortWidth(1);

                // compute maximum input signal dimension (excluding the control input)
                for (var i = 2; i < NumberOfInputPorts; i++)
                {
                    var dim = GetInputPortWidth(i);

                    // Math.Max lets unresolved ports (-1) drop out, so maxDim stays -1 only while
                    // no data port has a width.
                    maxDim = Math.Max(maxDim, dim);
                }

                // if there is at least one resolved signal
                if (maxDim != -1)
                {
                    // verify that all other signals have the same dimension as this one
                    for (var i = 2; i < NumberOfInputPorts; i++)
                    {
                        var dim = GetInputPortWidth(i);

                        // Unresolved ports are skipped. Widths 3, -1, 3 pass and set every output
                        // to 3, while widths 3 and 2 throw.
                        if (dim != -1 && dim != maxDim)
                            throw new QException(this, string.Format(CoreResources.InputsMismatch_Expected_Actual, maxDim, dim));
                    }

                    // set all output signal dimensions to the maximum
                    for (var i = 0; i < NumberOfOutputPorts; i++)
                        SetOutputPortWidth(i, maxDim);
                }
            }
        }

        public override int GetDefaultInputSignalDimension(int port)
        {
            // Port 0, the control, defaults to a single element.
            var dim = 1;

            if (NumberOfInputPorts == 2)
            {
                if (port > 0)
                {
                    // size the data input like the control input
                    dim = GetInputPortWidth(0);
                }
            }
            else
            {
                if (port > 0)
                {
                    // find the maximum dimension of the remaining data inputs
                    dim = GetInputPortWidth(1);

                    // compute maximum input signal dimension (excluding the control input)
                    for (port = 2; port < NumberOfInputPorts; port++)
                    {
                        var inputDim = GetInputPortWidth(port);

                        dim = Math.Max(dim, inputDim);
                    }
                }
            }

            return dim;
        }
    }
}
