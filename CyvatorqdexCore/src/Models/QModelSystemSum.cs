/*
 * Adds or subtracts the signals arriving at the input ports into one output port. With a single
 * input port, every element of that port's vector is summed into a scalar output and the polarity
 * string is indexed by element. With several ports it is indexed by port: one-element ports are
 * added to every output element and vector ports element by element. The dimension methods first
 * mark all widths unknown (-1), then derive the output width from the widest known input and give
 * that width to inputs still unknown.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Models a system that sums inputs.
    /// <seealso cref="Cyvator.qdex.Core.Models.QModelSystem" />
    /// </summary>
    public class QModelSystemSum : QModelSystem
    {
        private static readonly string systemName = "Sum";

        /// <summary>
        /// Display symbols (aka polarity) of the input signals.
        /// Default is "+" for each input.
        /// </summary>
        /// <example>"|+-||" for a 5-input.</example>
        public string Polarity;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Cyvator.qdex.Core.Models.QModelSystemSum"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="numInputPorts">number of input signals</param>
        /// <param name="polarity">The polarity.</param>
        /// <inheritdoc />
        public QModelSystemSum(QModelSolver context, int numInputPorts = 1, string polarity = null) : base(context, numInputPorts, 1)
        {
            // A null polarity becomes the empty string, so every input is added and the Polarity
            // lookups in EvaluateOutputs need no null check.
            if (polarity == null)
            {
                Polarity = "";
            }
            else
            {
                Polarity = polarity;
            }
        }

        /// <inheritdoc />
        public override string SystemName => systemName;

        /// <inheritdoc />
        /// <exception cref="QException">Error: Sum cannot compute the system output because the output signal is null.</exception>
        protected override void EvaluateOutputs(double t)
        {
            // nothing to evaluate
            if (U == null)
            {
                // With no input signals nothing is written and the output keeps its previous
                // value.
                return;
            }

            if (this.Y == null)
            {
                throw new QException("Error: Sum cannot compute the system output because the output signal is null.");
            }

            QSignal[] output = this.GetOutputPort(0);

            // A single port is reduced to a scalar: with polarity "+-" and input {4, 1, 2} the
            // output is 4 - 1 + 2 = 5, since elements past the polarity's length are added.
            if (this.NumberOfInputPorts == 1)
            {
                QSignal[] input = this.GetInputPort(0);
                int inputWidth = this.GetInputPortWidth(0);

                output[0].Value = 0;

                for (int i = 0; i < inputWidth; i++)
                {
                    QSignal inputSignal = input[i];

                    // Unconnected elements are null and contribute nothing.
                    if (inputSignal != null)
                    {
                        // Only a '-' subtracts; any other character adds.
                        if (i < this.Polarity.Length && this.Polarity[i] == '-')
                        {
                            output[0].Value -= inputSignal.Value;
                        }
                        else
                        {
                            output[0].Value += inputSignal.Value;
                        }
                    }
                }
                return;
            }

            // The output vector is zeroed first because every port accumulates into it.
            int outputWidth = this.GetOutputPortWidth(0);

            for (int i = 0; i < outputWidth; i++)
            {
                output[i].Value = 0;
            }

            for (int i = 0; i < this.NumberOfInputPorts; i++)
            {
                QSignal[] input = this.GetInputPort(i);

                if (input != null)
                {
                    // In this mode the polarity character is chosen by port number, not by
                    // element.
                    if (i < this.Polarity.Length && this.Polarity[i] == '-')
                    {
                        // A one-element port is broadcast to every output element. Example: scalar
                        // 2 on port 0 and {1, 2, 3} on port 1 with polarity "+-" give {1, 0, -1}.
                        if (input.Length == 1)
                        {
                            if (input[0] != null)
                            {
                                double v = input[0].Value;
                                for (int j = 0; j < outputWidth; j++)
                                {
                                    output[j].Value -= v;
                                }
                            }
                        }
                        else if (input.Length == outputWidth)
                        {
                            for (int j = 0; j < outputWidth; j++)
                            {
                                if (input[j] != null)
                                {
                                    output[j].Value -= input[j].Value;
                                }
                            }

                        }
                        else
                        {
                            // A port whose length is neither 1 nor the output width cannot be
                            // aligned, so evaluation stops with an exception.
                            throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, "sum"));
                        }
                    }
                    else
                    {
                        if (input.Length == 1)
                        {
                            if (input[0] != null)
                            {
                                double v = input[0].Value;
                                for (int j = 0; j < outputWidth; j++)
                                {
                                    output[j].Value += v;
                                }
                            }
                        }
                        else if (input.Length == outputWidth)
                        {
                            for (int j = 0; j < outputWidth; j++)
                            {
                                if (input[j] != null)
                                {
                                    output[j].Value += input[j].Value;
                                }
                            }

                        }
                        else
                        {
                            throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, "sum"));
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void SetDefaultSignalDimensions()
        {
            // Marks every width unknown (-1) so the dimension passes can fill them in from
            // connected systems.
            for (int input = 0; input < this.NumberOfInputPorts; input++)
            {
                this.SetInputPortWidth(input, -1);
            }

            this.SetOutputPortWidth(0, -1);
        }

        /// <inheritdoc />
        /// <exception cref="QException">The non-scalar inputs differ in length.</exception>
        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            if (this.NumberOfInputPorts == 1)
            {
                // A single port reduces to a scalar, so the output has width 1 whatever the input
                // width.
                SetOutputPortWidth(0, 1);
            }
            else
            {
                // -1 is below any real width, so maxPort stays -1 only when every input width is
                // unknown.
                int maxPort = GetInputPortWidth(0);
                for (int i = 1; i < NumberOfInputPorts; i++)
                {
                    maxPort = Math.Max(maxPort, GetInputPortWidth(i));
                }

                if (maxPort != -1)
                {
                    for (int i = 1; i < NumberOfInputPorts; i++)
                    {
                        int inputWidth = GetInputPortWidth(i);
                        // Unknown and scalar ports fit beside any width; a port after the first
                        // with a known vector width other than the largest throws, e.g. widths {3,
                        // 2} fail while {3, 1, -1} pass.
                        if (inputWidth != -1 && inputWidth > 1 && inputWidth != maxPort)
                        {
                            throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, "sum"));
                        }
                    }

                    // While inputs are unresolved and maxPort is 1, a port still at -1 could turn
                    // out wider, so the output is fixed only once inputs are resolved or a vector
                    // width is known.
                    if (inputsResolved || maxPort > 1)
                    {
                        SetOutputPortWidth(0, maxPort);
                    }
                }
            }
        }

        /// <inheritdoc />
        public override bool DeterminePreferredInputSignalDimensions()
        {
            bool changed = false;

            int maxPort = GetInputPortWidth(0);
            for (int i = 1; i < NumberOfInputPorts; i++)
            {
                maxPort = Math.Max(maxPort, GetInputPortWidth(i));
            }

            if (maxPort != -1)
            {
                for (int i = 0; i < NumberOfInputPorts; i++)
                {
                    if (GetInputPortWidth(i) == -1)
                    {
                        // Each still-unknown port takes the largest known width, e.g. {3, -1}
                        // becomes {3, 3}.
                        SetInputPortWidth(i, maxPort);
                    }
                }

                // Reports a change whenever any width is known, even if no port was still unknown.
                changed = true;
            }

            return changed;
        }
    }
}
