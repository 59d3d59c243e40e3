using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a continuous linear system defined by a rational transfer function.
    /// </summary>
    public class QModelSystemTransferFunction : QModelSystem
    {
        private static readonly string systemName = "Transfer Function";

        private double[] numerator;
        private double[] denominator;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Cyvator.qdex.Core.Models.QModelSystemTransferFunction" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="numerator">The numerator.</param>
        /// <param name="denominator">The denominator.</param>
        public QModelSystemTransferFunction(QModelSolver context, double[] numerator, double[] denominator) : base(context, 1, 1)
        {
            // A leading denominator coefficient of zero is rejected because the highest derivative
            // is divided by it.
            if (denominator != null && denominator.Length > 0 && denominator[0] == 0)
            {
                throw new ArgumentException(CoreResources.InvalidDenominator);
            }

            // A numerator longer than the denominator would make the transfer function improper,
            // which the state realization here cannot represent.
            if (numerator != null && denominator != null && numerator.Length > denominator.Length)
            {
                throw new ArgumentException(CoreResources.ImproperTransferFunction);
            }

            this.Numerator = numerator;
            this.Denominator = denominator;

            if (numerator != null && denominator != null)
            {
                // The system is last in loop only when it is strictly proper, meaning the output
                // has no direct feedthrough. For example, 1/(s+1) is strictly proper and
                // (s+2)/(s+1) is not.
                this.LastInLoop = numerator.Length < denominator.Length;
            }
        }

        /// <summary>
        /// Gets or sets the numerator.
        /// </summary>
        /// <value>
        /// The numerator.
        /// </value>
        public double[] Numerator
        {
            get => numerator;
            set
            {
                // A null or empty assignment is ignored, so a constructor given null leaves the
                // coefficients null and later evaluation throws.
                if (value == null || value.Length == 0)
                {
                    return;
                }

                numerator = value;

                if (denominator != null)
                {
                    this.LastInLoop = numerator.Length < denominator.Length;
                }
            }

        }

        /// <summary>
        /// Gets or sets the denominator.
        /// </summary>
        /// <value>
        /// The denominator.
        /// </value>
        /// <exception cref="System.ArgumentException">CoreResources.InvalidDenominator</exception>
        public double[] Denominator
        {
            get => denominator;
            set
            {
                if (value == null || value.Length == 0)
                {
                    return;
                }

                if (value[0] == 0)
                {
                    throw new ArgumentException(CoreResources.InvalidDenominator);
                }

                denominator = value;
                int width = this.GetInputPortWidth(0);

                if (width != -1)
                {
                    // Each input channel gets its own copy of the states, order = denominator
                    // length - 1. For example, width 2 and a denominator of [1, 3, 2] give 4
                    // states.
                    this.NumberOfStates = width * (value.Length - 1);
                }

                if (numerator != null)
                {
                    this.LastInLoop = numerator.Length < denominator.Length;
                }
            }
        }

        /// <inheritdoc />
        /// <exception cref="QException">
        /// Cannot compute dX since the states are null.
        /// or
        /// Cannot compute dX since the number of inputs provided does not match the B matrix.
        /// </exception>
        public override void CalculateDerivatives(double t)
        {
            if (this.X == null || this.Xdot == null)
            {
                throw new QException("Cannot compute dX since the states are null.");
            }

            if (this.U == null)
            {
                throw new QException("Cannot compute dX since the number of inputs provided does not match the B matrix.");
            }
            
            int numChannels = this.GetInputPortWidth(0);

            // loop over all sets of states (affecting each input)
            for (int k = 0; k < numChannels; k++)
            {
                // The states use controllable canonical form per channel. X[offset+i] is the i-th
                // derivative of an internal variable, and the top derivative follows from the
                // denominator.
                int order = denominator.Length - 1;

                int offset = k * order;

                // the first n-1 derivatives are obtained by shifting xdot n-1 position to the x
                for (int i = 0; i < order - 1; ++i)
                {
                    this.Xdot[offset + i] = this.X[offset + i + 1];
                }

                // get the highest derivative by computing all the terms in the equation
                double currState = 0;

                for (int i = 0; i < order; ++i)
                {
                    // The coefficients are stored highest power first, so denominator[order - i]
                    // multiplies the i-th derivative.
                    currState += -denominator[order - i] * this.X[offset + i];
                }

                var input = this.GetInputPort(0);

                if (input != null)
                {
                    currState += input[k].Value;
                }

                currState /= denominator[0];
                this.Xdot[offset + order - 1] = currState;
            }
        }

        /// <inheritdoc />
        /// <exception cref="QException">
        /// Cannot compute Y since the number of inputs provided does not match the C matrix.
        /// or
        /// Cannot compute the output Y since Y is null.
        /// </exception>
        protected override void EvaluateOutputs(double t)
        {
            if (this.U == null)
            {
                throw new QException("Cannot compute Y since the number of inputs provided does not match the C matrix.");
            }

            if (this.Y == null)
            {
                throw new QException("Cannot compute the output Y since Y is null.");
            }

            QSignal[] input = this.GetInputPort(0);
            QSignal[] output = this.GetOutputPort(0);

            double b0 = 0;

            // The direct-feedthrough gain b0 is nonzero only when the numerator and denominator
            // have the same degree.
            if (this.numerator.Length == this.denominator.Length)
            {
                b0 = this.numerator[0];
            }

            double a0 = this.denominator[0];
            int order = this.denominator.Length - 1;
            int inputWidth = this.GetInputPortWidth(0);

            for (int i = 0; i < inputWidth; i++)
            {
                int offset = i * order;

                // The output subtracts b0/a0 times the denominator term from each numerator
                // coefficient, which is the standard conversion for a biproper transfer function.
                double curEval = (b0 * input[i].Value) / a0;

                for (int j = 0; j < order; ++j)
                {
                    double currNum = 0;

                    if (j < this.numerator.Length)
                    {
                        // Numerator coefficients are read from the end, so the lowest power lines
                        // up with X[offset].
                        currNum = this.numerator[this.numerator.Length - j - 1];
                    }

                    curEval += (currNum - this.denominator[order - j] * b0 / a0) * this.X[offset + j];
                }

                output[i].Value = curEval;
            }
        }

        /// <inheritdoc />
        public override string SystemName => systemName;

        /// <inheritdoc />
        public override void SetDefaultSignalDimensions()
        {
            this.SetInputPortWidth(0, -1);
            this.SetOutputPortWidth(0, -1);
        }

        /// <inheritdoc />
        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // The output width copies the input width, but only once inputs are resolved; until
            // then it stays unresolved.
            if (!inputsResolved)
            {
                return;
            }

            int width = this.GetInputPortWidth(0);
            this.SetOutputPortWidth(0, width);
        }

        /// <inheritdoc />
        public override void InitializeStates()
        {
            // The state count is recomputed from the current input width before the base class
            // allocates the buffers. A width of -1 would produce a negative count.
            this.NumberOfStates = this.GetInputPortWidth(0) * (denominator.Length - 1);
            base.InitializeStates();
        }

        /// <inheritdoc />
        /// <exception cref="QException">
        /// Improper transfer functions [numerator.Length &gt; denominator.Length] are not supported.</exception>
        public override void ValidateSystem()
        {
            if (numerator.Length > denominator.Length)
            {
                throw new QException(CoreResources.ImproperTransferFunction);
            }
        }
    }
}
