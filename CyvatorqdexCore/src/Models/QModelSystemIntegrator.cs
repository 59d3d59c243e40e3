namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines an integrator system block.
    /// </summary>
    public class QModelSystemIntegrator : QModelSystem
    {
        private static readonly string systemName = "Integrator";

        private double[] initialConditions;
        private double[] maximums;
        private double[] minimums;
        /// <summary>
        /// The reset port exists only when the reset type is not None, which is why the constructor
        /// declares 2 inputs in that case.
        /// </summary>
        private readonly QEdgeType resetType;
        private double previousReset;

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemIntegrator"/> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver"/> context for this system.</param>
        /// <param name="initial_conditions">The initial conditions.</param>
        /// <param name="minimums">The minimum values.</param>
        /// <param name="maximums">The maximum values.</param>
        /// <param name="reset">The reset type.</param>
        public QModelSystemIntegrator(QModelSolver context, double[] initial_conditions, double[] minimums, double[] maximums, QEdgeType reset = QEdgeType.None) :
            base(context, reset != QEdgeType.None ? 2 : 1, 1)
        {
            this.InitialCondition = initial_conditions;
            this.Minimum = minimums;
            this.Maximum = maximums;
            this.resetType = reset;
            this.LastInLoop = true;
        }

        /// <summary>
        /// Gets the initial condition.
        /// </summary>
        /// <value>
        /// The initial condition.
        /// </value>
        public double[] InitialCondition
        {
            get
            {
                return initialConditions;
            }
            set
            {
                // A null or empty value is ignored and the previous initial conditions are kept.
                if ((value == null) || (value.Length == 0)) return;

                initialConditions = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum limits of the system output.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public double[] Minimum
        {
            get
            {
                return minimums;
            }
            set
            {
                minimums = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum limits of the system output.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public double[] Maximum
        {
            get
            {
                return maximums;
            }
            set
            {
                maximums = value;
            }
        }

        /// <summary>
        /// Calculate the derivatives for model states (dX = Ax + Bu).
        /// </summary>
        /// <param name="t">The current simulation time.</param>
        public override void CalculateDerivatives(double t)
        {
            if (X == null || Xdot == null)
            {
                throw new QException("Cannot compute dX since the states are null.");
            }

            if (U == null)
            {
                throw new QException("Cannot compute dX since the number of inputs provided does not match the B matrix.");
            }

            var inputLength = GetInputPortWidth(0);
            // There is one state per input element, and its derivative is the input itself; an
            // unconnected input contributes 0.
            for (int i = 0; i < inputLength; i++)
            {
                var signal = GetInputPort(0);
                Xdot[i] = (signal != null ? signal[i].Value : 0);
            }
        }

        /// <summary>
        /// Evaluates the block's output port(s).
        /// </summary>
        /// <param name="t">The current simulation time.</param>
        protected override void EvaluateOutputs(double t)
        {
            if (Y == null)
            {
                throw new QException("Cannot compute the output Y since Y is null.");
            }

            var port = GetOutputPort(0);
            var port_width = GetInputPortWidth(0);

            for (int i = 0; i < port_width; i++)
            {
                double limit;

                // limit to min first, then to max
                if (minimums != null && minimums.Length > 0)
                {
                    // When a limit array is shorter than the signal, its last element is reused.
                    // For example, minimums {0,-1} with width 3 give element 2 a minimum of -1.
                    limit = (i < minimums.Length ? minimums[i] : minimums[minimums.Length - 1]);
                    // The state is clamped in place so integration continues from the limit.
                    // Because the maximum is applied second, it wins if the minimum exceeds it.
                    if (X[i] <= limit)
                    {
                        X[i] = limit;
                    }
                }

                if (maximums != null && maximums.Length > 0)
                {
                    limit = (i < maximums.Length ? maximums[i] : maximums[maximums.Length - 1]);
                    if (X[i] >= limit)
                    {
                        X[i] = limit;
                    }
                }

                port[i].Value = X[i];
            }

            if (NumberOfInputPorts > 1)
            {
                var reset_port = GetInputPort(1);
                if (reset_port != null)
                {
                    bool doReset = false;
                    switch (resetType)
                    {
                        case QEdgeType.Rising:
                            // previousReset starts at 0, so a positive first sample counts as a
                            // rising edge.
                            doReset = (previousReset <= 0) && (reset_port[0].Value > 0);
                            break;
                        case QEdgeType.Falling:
                            doReset = (previousReset > 0) && (reset_port[0].Value <= 0);
                            break;
                        case QEdgeType.Either:
                            doReset = ((previousReset <= 0) && (reset_port[0].Value > 0)) ||
                                      ((previousReset > 0) && (reset_port[0].Value <= 0));
                            break;
                        case QEdgeType.Positive:
                            doReset = (reset_port[0].Value > 0);
                            break;
                        case QEdgeType.Negative:
                            doReset = (reset_port[0].Value < 0);
                            break;
                        case QEdgeType.Level:
                            // Level also resets on the step after the signal returns to zero.
                            doReset = (reset_port[0].Value != 0) || (previousReset != 0);
                            break;
                        case QEdgeType.LevelHold:
                            doReset = (reset_port[0].Value != 0);
                            break;
                    }

                    // The value is stored before the reset so that edge detection compares against
                    // this sample on the next step.
                    previousReset = reset_port[0].Value;
                    if (doReset)
                    {
                        if ((initialConditions != null) && (initialConditions.Length > 0))
                        {
                            for (int i = 0; i < port_width; i++)
                            {
                                // A reset writes the state and the output in the same step, again
                                // reusing the last initial condition for longer signals.
                                port[i].Value = X[i] = (i < initialConditions.Length ? initialConditions[i] : initialConditions[initialConditions.Length - 1]);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < port_width; i++)
                            {
                                port[i].Value = X[i] = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the block name.
        /// </summary>
        /// <value>
        /// The name of the system provided by the component (e.g. 'Divide', 'Gain', 'ComplexCofactor'.
        /// </value>
        public override string SystemName => systemName;

        /// <summary>
        /// Sets the default signal dimensions for the block.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            SetInputPortWidth(0, -1);
            SetOutputPortWidth(0, -1);
            // The reset input is always scalar; only its element 0 is read.
            if (NumberOfInputPorts > 1) SetInputPortWidth(1, 1);
        }

        /// <summary>
        /// Determine the output signal dimensions.
        /// </summary>
        /// <param name="inputsResolved">if set to <c>true</c> the input dimensions should be considered resolved (final).</param>
        /// <remarks>
        /// The method should determine the widths of the block's output port(s) based
        /// on the input widths.  If the input dimensions are final then, typically, 
        /// all unspecified output dimensions can also be determined.  This routine
        /// will be called multiple times during signal diagram resolution; use the
        /// <paramref name="inputsResolved" /> flag to check if a final pass is being made.
        /// </remarks>
        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            if (!inputsResolved) return;

            int port_width = GetInputPortWidth(0);
            SetOutputPortWidth(0, port_width);
        }

        /// <summary>
        /// Initializes the simulation parameters and prepares any needed work buffers.
        /// </summary>
        /// <remarks>
        /// Normally meant to handle things like setting the initial conditions and pre-allocating workspace buffers.
        /// </remarks>
        public override void InitializeStates()
        {
            var inputs = GetInputPortWidth(0);
            // The number of states equals the input width. Without initial conditions, the states
            // keep the values they were allocated with.
            NumberOfStates = inputs;
            for (int i = 0; i < inputs; i++)
            {
                if (this.initialConditions != null && this.initialConditions.Length > 0)
                {
                    X[i] = i < this.initialConditions.Length ? this.initialConditions[i] : this.initialConditions[this.initialConditions.Length - 1];
                }
            }
        }
    }
}
