/*
 * Produces a step signal on one output port: each output element holds an initial value before its
 * switch time and a final value from that time on. Three arrays hold the per-element initial
 * values, final values and switch times. The output width is the longest of the three, and a
 * shorter array lends its last entry to the higher elements. The properties copy arrays in and out
 * under the workspace read or write lock and recompute the width on every write, while
 * EvaluateOutputs reads the fields directly.
 */
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a step system.
    /// </summary>
    public class QModelSystemStep : QModelSystemSource
    {
        private static readonly string systemName = "Step";

        /// <summary>
        /// The default initial value
        /// </summary>
        public const double DEFAULT_INITIAL_VALUE = 0;
        /// <summary>
        /// The default final value
        /// </summary>
        public const double DEFAULT_FINAL_VALUE = 1;
        /// <summary>
        /// The default time
        /// </summary>
        public const double DEFAULT_TIME = 1;

        /// <summary>
        /// Per-element values output before the switch time; elements past the end of this array
        /// reuse its last entry.
        /// </summary>
        private double[] initialValue;

        /// <summary>
        /// Per-element values output from the switch time on, with the same last-entry reuse for
        /// higher elements.
        /// </summary>
        private double[] finalValue;

        /// <summary>
        /// Per-element switch times; an element changes to its final value once t reaches its time.
        /// </summary>
        private double[] time;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Cyvator.qdex.Core.Models.QModelSystemStep"/> class.
        /// </summary>
        /// <param name="context">The simulation context.</param>
        /// <inheritdoc />
        public QModelSystemStep(QModelSolver context) : this(context, DEFAULT_INITIAL_VALUE, DEFAULT_FINAL_VALUE, DEFAULT_TIME)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Cyvator.qdex.Core.Models.QModelSystemStep"/> class.
        /// </summary>
        /// <param name="context">The simulation context.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="finalValue">The final value.</param>
        /// <param name="time">The time.</param>
        /// <inheritdoc />
        public QModelSystemStep(QModelSolver context, double initialValue, double finalValue, double time) : this(context, new double[] { initialValue }, new double[] { finalValue }, new double[] { time })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Cyvator.qdex.Core.Models.QModelSystemStep"/> class.
        /// </summary>
        /// <param name="context">The simulation context.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="finalValue">The final value.</param>
        /// <param name="time">The time.</param>
        /// <inheritdoc />
        public QModelSystemStep(QModelSolver context, double[] initialValue, double[] finalValue, double[] time) : base(context, 1)
        {
            // This constructor stores the caller's arrays themselves, not copies, and rejects null
            // for each one; the output width is not set here but later by
            // SetDefaultSignalDimensions, DetermineOutputSignalDimensions or a property setter.
            this.initialValue = initialValue ?? throw new QException(string.Format(CoreResources.ArgumentNull_Name, "initialValue"));
            this.finalValue = finalValue ?? throw new QException(string.Format(CoreResources.ArgumentNull_Name, "finalValue"));
            this.time = time ?? throw new QException(string.Format(CoreResources.ArgumentNull_Name, "time"));
        }

        /// <summary>
        /// Sets output port 0 to the largest of the three array lengths, e.g. initial {0}, final
        /// {1, 5} and time {2} give width 2.
        /// </summary>
        private void SetOutputPortWidth()
        {
            int outputWidth = Math.Max(this.initialValue.Length, Math.Max(this.finalValue.Length, this.time.Length));
            this.SetOutputPortWidth(0, outputWidth);
        }

        /// <summary>
        /// Gets or sets the initial value.
        /// </summary>
        /// <value>
        /// The initial value.
        /// </value>
        public double[] InitialValue
        {
            get
            {
                // The read lock keeps a writer from swapping the array while the clone is taken.
                solverContext.SimContext.AcquireWorkspaceReadLock();

                try
                {
                    // A clone is returned so callers cannot change the stored values outside the
                    // write lock.
                    return (double[])this.initialValue.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                solverContext.SimContext.AcquireWorkspaceWriteLock();

                try
                {
                    // Copies into a fresh array, so later edits to the caller's array do not reach
                    // the step, then resizes the output port because the longest array may have
                    // changed.
                    this.initialValue = new double[value.Length];
                    value.CopyTo(this.initialValue, 0);
                    this.SetOutputPortWidth();
                }
                finally
                {
                    // Released in finally so an exception during the copy or resize does not leave
                    // the write lock held.
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the final values.
        /// </summary>
        /// <value>
        /// The final value.
        /// </value>
        public double[] FinalValue
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();

                try
                {
                    return (double[])this.finalValue.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                solverContext.SimContext.AcquireWorkspaceWriteLock();

                try
                {
                    this.finalValue = new double[value.Length];
                    value.CopyTo(this.finalValue, 0);
                    this.SetOutputPortWidth();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the step time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        public double[] Time
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();

                try
                {
                    return (double[])this.time.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                solverContext.SimContext.AcquireWorkspaceWriteLock();

                try
                {
                    this.time = new double[value.Length];
                    value.CopyTo(this.time, 0);
                    this.SetOutputPortWidth();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }
        /// <inheritdoc />
        public override string SystemName => systemName;

        /// <inheritdoc />
        protected override void EvaluateOutputs(double t)
        {
            // Each output element i is evaluated up to the port width, which can exceed the length
            // of any single array.
            QSignal[] output = this.GetOutputPort(0);
            int order = this.GetOutputPortWidth(0);

            for (int i = 0; i < order; i++)
            {
                double time = 0;

                if (this.time != null)
                {
                    // An array shorter than the port width supplies its last entry, so a
                    // one-element time array switches every element at once.
                    if (i < this.time.Length)
                    {
                        time = this.time[i];
                    }
                    else
                    {
                        time = this.time[this.time.Length - 1];
                    }
                }

                // If the array for the active phase is null the element outputs 0.
                double sigValue = 0;

                // Strictly before the switch time the initial value holds; at t equal to the time
                // the final value is already output. With initial {0}, final {1, 5} and time {2},
                // t = 1 gives outputs 0 and 0, and t = 2 gives 1 and 5.
                if (t < time)
                {
                    if (this.initialValue != null)
                    {
                        if (i < this.initialValue.Length)
                        {
                            sigValue = this.initialValue[i];
                        }
                        else
                        {
                            sigValue = this.initialValue[this.initialValue.Length - 1];
                        }
                    }
                }
                else if (this.finalValue != null)
                {
                    if (i < this.finalValue.Length)
                    {
                        sigValue = this.finalValue[i];
                    }
                    else
                    {
                        sigValue = this.finalValue[this.finalValue.Length - 1];
                    }
                }

                output[i].Value = sigValue;
            }
        }

        /// <inheritdoc />
        public override void SetDefaultSignalDimensions()
        {
            // Both dimension passes size the output from the three arrays alone, since nothing
            // else affects the step's width.
            this.SetOutputPortWidth();
        }

        /// <inheritdoc />
        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            this.SetOutputPortWidth();
        }
    }
}
