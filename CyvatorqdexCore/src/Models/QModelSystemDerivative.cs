namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a computational system that computes an backwards derivative of the input.
    /// </summary>
    public class QModelSystemDerivative : QModelSystem
    {
        /// <summary>
        /// Holds the input seen on the previous call. It is sized in InitializeWorkVectors, which
        /// must run before evaluation.
        /// </summary>
        private double[] previousInput;

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemDerivative"/> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver"/> context for this system.</param>
        public QModelSystemDerivative(QModelSolver context)
            : base(context, 1, 1)
        {
        }

        private static readonly string systemName = "Derivative";

        /// <summary>
        /// Gets the name of the block.
        /// </summary>
        public override string SystemName => systemName;

        /// <summary>
        /// Evaluates the block's output port(s).
        /// </summary>
        /// <param name="t">The current simulation time.</param>
        protected override void EvaluateOutputs(double t)
        {
            if (U == null) return;

            if (Y == null)
            {
                throw new QException("Error: cannot compute the system output because the output signal is null.");
            }

            var input = GetInputPort(0);
            var output = GetOutputPort(0);

            var width = GetInputPortWidth(0);

            // At t = 0 there is no previous sample, so the output is zero and the history is
            // seeded.
            if (t == 0)
            {
                for (int i = 0; i < width; i++)
                {
                    previousInput[i] = input[i].Value;
                    output[i].Value = 0;
                }
                return;
            }

            for (int i = 0; i < width; i++)
            {
                double ipt = input[i].Value;

                // This is a backward difference over one solver period. For example, inputs 1.0
                // then 1.5 with a period of 0.1 give 5.0.
                output[i].Value = (ipt - previousInput[i]) / Context.Period;

                previousInput[i] = ipt;
            }
        }

        /// <summary>
        /// Sets the default signal dimensions for the block.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            // Both widths are left unresolved so they follow the connected signal.
            SetInputPortWidth(0, -1);
            SetOutputPortWidth(0, -1);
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

            var width = GetInputPortWidth(0);
            SetOutputPortWidth(0, width);
        }

        /// <summary>
        /// Performs any actions required to initialize the simulation workspace buffers for execution.
        /// </summary>
        /// <remarks>
        /// Normally meant to resize buffers based on the signal dimensions, after signals have been resolved.
        /// </remarks>
        public override void InitializeWorkVectors()
        {
            var width = GetInputPortWidth(0);
            previousInput = new double[width];
        }
    }
}
