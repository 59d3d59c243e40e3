using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Represents a constant system that outputs an arbitrary scalar or vector value bound
    /// to a parameter in the output port.
    /// </summary>
    public class QModelSystemConstant : QModelSystemSource
    {
        private double[] val;

        /// <summary>
        /// Constructor for creation with a constant value.
        /// </summary>
        /// <param name="context">The simulation context to add this system to.</param>
        /// <param name="v">The constant scalar value to be bound to the output port.</param>
        public QModelSystemConstant(QModelSolver context, double v)
            : this(context, new double[1] { v })
        {
        }
        /// <summary>
        /// Constructor for creation with a constant vector.
        /// </summary>
        /// <param name="context">The simulation context to return this system to.</param>
        /// <param name="value">The constant vector value to be bound to the output port.</param>
        public QModelSystemConstant(QModelSolver context, double[] value)
            : base(context, 1)
        {
            // The caller's array is stored without a copy, so changes made to it later show in the
            // output; only the Value setter makes a copy.
            this.val = value;
            if (val == null)
            {
                throw new QException(String.Format(CoreResources.ArgumentNull_Name, "value"));
            }
        }

        /// <summary>
        /// Unlike the public constructors, this one is private and starts with the scalar 0.
        /// </summary>
        private QModelSystemConstant(QModelSolver context)
            : this(context, 0.0)
        {
        }
        private static readonly String systemName = "Constant";
        /// <summary>
        /// Returns the name of this system.
        /// </summary>
        public override String SystemName
        {
            get { return systemName; }
        }

        /// <summary>
        /// Evaluates the outputs of this system. Copies all the doubles in set in "value" to the output signal vector.
        /// </summary>
        protected override void EvaluateOutputs(double t)
        {            
            // Copy the values of the array to the output signal
            QSignal[] yd = GetOutputPort(0);
            int w = GetOutputPortWidth(0);
            // The loop follows the output width, which SetDefaultSignalDimensions keeps equal to
            // val.Length.
            for (int i = 0; i < w; i++)
            {
                yd[i].Value = val[i];
            }
        }
        /// <summary>
        /// Sets the default signal dimensions for the system. This method is typically called
        /// during initialization.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            if (val != null)
            {
                SetOutputPortWidth(0, val.Length);
            }
            else
            {
                SetOutputPortWidth(0, VariableDimension);
            }
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // The output width always comes from the stored value, whatever the inputs are.
            this.SetDefaultSignalDimensions();
        }
        /// <summary>
        /// Gets or sets the value for this system. If the value is non-null, and
        /// the length of the specified array does not match the existing array,
        /// the length of the output signal is changed to match the new length.
        /// </summary>
        public double[] Value
        {
            get 
            {
                double[] ans;
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try
                {
                    // The getter returns a copy, so callers cannot change the stored values
                    // without going through the setter.
                    ans = (double[])val.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
                return ans;
            }
            set 
            {
                solverContext.SimContext.AcquireWorkspaceWriteLock();
                try
                {
                    // A null value is ignored without error, so the stored value and the output
                    // width stay as they were.
                    if (value != null)
                    {
                        val = new double[value.Length];
                        value.CopyTo(this.val, 0);
                        // The output width is changed under the same write lock, so readers never
                        // see a width that differs from val.Length.
                        SetOutputPortWidth(0, value.Length);
                    }
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }
    }
}
