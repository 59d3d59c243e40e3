/*
 * Produces a ramp source with no inputs and one output port. At time t, element i of that port is
 * amplitude[i] * t + bias[i]. The two parameter arrays may differ in length: the port is as wide
 * as the longer one, and the shorter one keeps repeating its last element. Property reads and
 * writes take the simulation context's workspace read or write lock and copy arrays in both
 * directions, so callers never hold the stored arrays.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemRamp : QModelSystemSource
    {
        private static readonly string systemName = "Ramp";

        public const double DEFAULT_AMPLITUDE = 1.0;
        public const double DEFAULT_BIAS = 0.0;

        private double[] amplitude;
        private double[] bias;

        /// <summary>
        /// Scalar overload that wraps each value in a one-element array, giving a ramp one element
        /// wide.
        /// </summary>
        public QModelSystemRamp(QModelSolver context, double amplitude = DEFAULT_AMPLITUDE, double bias = DEFAULT_BIAS) : this(context, new double[] { amplitude }, new double[] { bias })
        { }

        /// <summary>
        /// The base receives one output port and no inputs. Both arrays are stored as passed, not
        /// copied, so later changes by the caller show through until a setter replaces them.
        /// </summary>
        public QModelSystemRamp(QModelSolver context, double[] amplitude, double[] bias) : base(context, 1)
        {
            if (amplitude == null)
                throw new ArgumentNullException(string.Format(CoreResources.ArgumentNull_Name, nameof(amplitude)));

            this.amplitude = amplitude;

            if (bias == null)
                throw new ArgumentNullException(string.Format(CoreResources.ArgumentNull_Name, nameof(bias)));

            this.bias = bias;
        }

        /// <summary>
        /// Get/Set signal amplitudes.
        /// </summary>
        public double[] Amplitude
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])amplitude.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                // A null value is ignored and keeps the current amplitudes; otherwise a fresh copy
                // replaces the stored array under the write lock.
                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        amplitude = new double[value.Length];
                        value.CopyTo(amplitude, 0);
                    }
                    finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
                }
            }
        }

        /// <summary>
        /// Get/Set signal biases.
        /// </summary>
        public double[] Bias
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])bias.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        bias = new double[value.Length];
                        value.CopyTo(bias, 0);
                    }
                    finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
                }
            }
        }

        public override string SystemName => systemName;

        protected override void EvaluateOutputs(double t)
        {
            var output = GetOutputPort(0);
            var width = GetOutputPortWidth(0);
            for (var i = 0; i < width; i++)
            {
                // An index past the end of an array reuses its last element. For example,
                // amplitude {2, 3} with bias {1} at t = 4 gives outputs 9 and 13.
                double a;
                if (i < amplitude.Length)
                    a = amplitude[i];
                else
                    a = amplitude[amplitude.Length - 1];
                double b;
                if (i < bias.Length)
                    b = bias[i];
                else
                    b = bias[bias.Length - 1];
                output[i].Value = a * t + b;
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            // The width follows the longer parameter array, so amplitude {2, 3} with bias {1}
            // makes the port 2 wide.
            SetOutputPortWidth(0, Math.Max(amplitude.Length, bias.Length));
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // The output width depends only on the parameters, so the same rule applies whether or
            // not inputs are resolved.
            SetDefaultSignalDimensions();
        }
    }
}
