/*
 * Clamps each element of its single input vector between per-element minimum and maximum bounds
 * and passes values inside the range unchanged. A bound array shorter than the signal repeats its
 * last element. Setting a bound array longer than one element also forces both port widths to that
 * length, while scalar bounds leave the width to follow the connected input. Reads and writes of
 * the bounds are guarded by the simulation context's workspace locks.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemSaturation : QModelSystem
    {
        private static readonly string systemName = "Saturation";

        public const double DEFAULT_MAXIMUM = 1.0;
        public const double DEFAULT_MINIMUM = -1.0;

        private double[] minimum;
        private double[] maximum;

        /// <summary>
        /// Defaults to clamping into [-1, 1] with scalar bounds, which leave the width open.
        /// </summary>
        public QModelSystemSaturation(QModelSolver context) : this(context, new double[] { DEFAULT_MINIMUM }, new double[] { DEFAULT_MAXIMUM })
        { }

        public QModelSystemSaturation(QModelSolver context, double minimum, double maximum) : this(context, new double[] { minimum }, new double[] { maximum })
        { }

        /// <summary>
        /// The bounds go through the property setters, so they are copied and may resize the ports.
        /// When both arrays have more than one element, the maximum is set last and decides the
        /// widths.
        /// </summary>
        public QModelSystemSaturation(QModelSolver context, double[] minimum, double[] maximum) : base(context, 1, 1)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double[] Maximum
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])maximum.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                solverContext.SimContext.AcquireWorkspaceWriteLock();
                try
                {
                    if (value != null)
                    {
                        maximum = new double[value.Length];
                        value.CopyTo(maximum, 0);

                        // Only vector bounds fix the port widths; a one-element bound applies to
                        // every element of any width.
                        if (value.Length > 1)
                        {
                            SetInputPortWidth(0, value.Length);
                            SetOutputPortWidth(0, value.Length);
                        }
                    }
                }
                finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
            }
        }

        public double[] Minimum
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])minimum.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                solverContext.SimContext.AcquireWorkspaceWriteLock();
                try
                {
                    if (value != null)
                    {
                        minimum = new double[value.Length];
                        value.CopyTo(minimum, 0);

                        if (value.Length > 1)
                        {
                            SetInputPortWidth(0, value.Length);
                            SetOutputPortWidth(0, value.Length);
                        }
                    }
                }
                finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
            }
        }

        public override string SystemName => systemName;

        protected override void EvaluateOutputs(double t)
        {
            // With no input signal yet there is nothing to clamp, so the step is skipped quietly.
            // A missing output while an input is present is an error.
            if (U is null)
                return;

            if (Y is null)
                throw new QException("Error: cannot compute the system output because the output signal is null.");

            var input = GetInputPort(0);
            var output = GetOutputPort(0);
            var width = GetInputPortWidth(0);
            for (var i = 0; i < width; i++)
            {
                double max;
                if (i < maximum.Length)
                    max = maximum[i];
                else
                    max = maximum[maximum.Length - 1];
                double min;
                if (i < minimum.Length)
                    min = minimum[i];
                else
                    min = minimum[minimum.Length - 1];
                // The maximum is tested first. For example, minimum {-1}, maximum {1, 5} and input
                // {3, 3} give {1, 3}.
                if (input[i].Value > max)
                    output[i].Value = max;
                else if (input[i].Value < min)
                    output[i].Value = min;
                else
                    output[i].Value = input[i].Value;
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            // -1 marks an unresolved width. It stays -1 when both bounds are scalar; otherwise it
            // takes the longer vector bound, so a minimum of length 3 and a maximum of length 2
            // give 3.
            var dim = -1;

            if (minimum != null && minimum.Length > 1)
                dim = minimum.Length;
            if (maximum != null && maximum.Length > 1 && dim < maximum.Length)
                dim = maximum.Length;

            SetInputPortWidth(0, dim);
            SetOutputPortWidth(0, dim);
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // Until the input width is known the output is left untouched; after that the output
            // mirrors the input width.
            if (!inputsResolved)
                return;

            var dim = GetInputPortWidth(0);

            SetOutputPortWidth(0, dim);
        }
    }
}
