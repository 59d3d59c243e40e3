using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a gain component -- multiplies its input by a value.
    /// </summary>
    /// <remarks>
    /// Meant to be overridden to create complex gain components.
    /// </remarks>
    /// <seealso cref="QModelSystem" />
    public class QModelSystemGain : QModelSystem
    {
        /// <summary>
        /// The default gain value
        /// </summary>
        public const double DEFAULT_GAIN = 1.0;
        private static readonly string systemName = "Gain";

        /// <summary>
        /// Only one of gain and matrixGain is used, chosen by the mode fixed in the constructor.
        /// </summary>
        private double[] gain;
        private double[,] matrixGain;

        private QGainMode mode;

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemGain" /> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver" /> context for this system.</param>
        public QModelSystemGain(QModelSolver context) :
            this(context, DEFAULT_GAIN)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemGain" /> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver" /> context for this system.</param>
        /// <param name="gain">The gain to apply.</param>
        public QModelSystemGain(QModelSolver context, double gain) :
            this(context, new double[] {gain})
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemGain" /> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver" /> context for this system.</param>
        /// <param name="gain">The gain to apply.</param>
        public QModelSystemGain(QModelSolver context, double[] gain)
            : base(context, 1, 1)
        {
            // The mode must be set before assigning Value, because the setter rejects the wrong
            // mode.
            mode = QGainMode.Elements;
            Value = gain;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemGain" /> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver" /> context for this system.</param>
        /// <param name="gain">The gain to apply.</param>
        public QModelSystemGain(QModelSolver context, double[,] gain)
            : base(context, 1, 1)
        {
            mode = QGainMode.Matrix;
            MatrixValue = gain;
        }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <value>
        /// The mode of operation.
        /// </value>
        public QGainMode Mode => mode;

        /// <summary>
        /// Gets or sets the value of the gain.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public double[] Value
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try
                {
                    // A copy is returned so callers cannot change the gain outside the workspace
                    // lock.
                    return (double[])gain?.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                if (mode != QGainMode.Elements)
                {
                    throw new QException(this, string.Format(CoreResources.WrongMode_Name_Expected_Actual, "gain", QGainMode.Elements, mode));
                }

                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        // The gain is copied under the write lock, and the output width follows
                        // the gain length.
                        gain = new double[value.Length];
                        value.CopyTo(gain, 0);
                        SetOutputPortWidth(0, value.Length);
                    }
                    finally
                    {
                        solverContext.SimContext.ReleaseWorkspaceWriteLock();
                    }
                    // Output signals are reinitialised after the lock is released, using the new
                    // width.
                    InitializeOutputSignals();
                }
            }
        }

        /// <summary>
        /// Gets or sets the matrix value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public double[,] MatrixValue
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try
                {
                    return (double[,])matrixGain?.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                if (mode != QGainMode.Matrix)
                {
                    throw new QException(this, string.Format(CoreResources.WrongMode_Name_Expected_Actual, "gain", QGainMode.Matrix, mode));
                }

                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        int rows = value.GetLength(0);
                        int columns = value.GetLength(1);
                        matrixGain = new double[rows, columns];
                        // Array.Copy on a two-dimensional array copies all rows * columns elements
                        // in row-major order.
                        Array.Copy(value, matrixGain, rows * columns);
                        // A rows x columns matrix maps an input of width columns to an output of
                        // width rows. For example, a 2x3 matrix maps 3 inputs to 2 outputs.
                        SetInputPortWidth(0, columns);
                        SetOutputPortWidth(0, rows);
                    }
                    finally
                    {
                        solverContext.SimContext.ReleaseWorkspaceWriteLock();
                    }
                    InitializeOutputSignals();
                }
            }
        }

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
                throw new QException(this, "Error: cannot compute the system output because the output signal is null.");
            }

            var input = GetInputPort(0);
            var output = GetOutputPort(0);

            var inputWidth = GetInputPortWidth(0);

            switch (mode)
            {
                case QGainMode.Elements:
                    // A vector input with a scalar gain scales every element, and a vector gain
                    // must match the input length. A scalar input is spread over the gain, giving
                    // gain.Length outputs.
                    if (inputWidth > 1)
                    {
                        if (gain.Length > 1)
                        {
                            if (inputWidth != gain.Length)
                            {
                                throw new QException(this, string.Format(CoreResources.InputAndParameterDifferInLength_Name, systemName));
                            }

                            for (int idx = 0; idx < inputWidth; idx++)
                            {
                                output[idx].Value = input[idx].Value * gain[idx];
                            }
                        }
                        else
                        {
                            var v = gain[0];
                            for (int idx = 0; idx < inputWidth; idx++)
                            {
                                output[idx].Value = input[idx].Value * v;
                            }
                        }
                    }
                    else
                    {
                        double inp = input[0].Value;
                        for (int idx = 0; idx < gain.Length; idx++)
                        {
                            output[idx].Value = inp * gain[idx];
                        }
                    }
                    break;

                case QGainMode.Matrix:

                    int rows = matrixGain.GetLength(0);
                    int columns = matrixGain.GetLength(1);
                    int outputWidth = GetOutputPortWidth(0);

                    if (columns != inputWidth)
                    {
                        throw new QException(this, string.Format(CoreResources.InvalidColumnDimension_Expected_Actual, inputWidth, columns));
                    }
                    if (rows != outputWidth)
                    {
                        throw new QException(this, string.Format(CoreResources.InvalidMatrixDimension_ExpectedRows_ExpectedColumns_ActualRows_ActualColumns, outputWidth, inputWidth, rows, columns));
                    }

                    // Each output is the dot product of one matrix row with the input vector (y =
                    // M u).
                    for (int r = 0; r < rows; r++)
                    {
                        double sum = 0.0;
                        for (int c = 0; c < columns; c++)
                        {
                            sum += matrixGain[r, c] * input[c].Value;
                        }
                        output[r].Value = sum;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the default signal dimensions for the block.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            // Widths are reset here only when an element gain has been assigned.
            if (gain != null)
            {
                switch (mode)
                {
                    case QGainMode.Elements:
                        SetInputPortWidth(0, -1);
                        SetOutputPortWidth(0, -1);
                        break;
                    case QGainMode.Matrix:
                        if (matrixGain != null)
                        {
                            SetInputPortWidth(0, matrixGain.GetLength(1));
                            SetOutputPortWidth(0, matrixGain.GetLength(0));
                        }
                        else
                        {
                            SetInputPortWidth(0, -1);
                            SetOutputPortWidth(0, -1);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Determine the output signal dimensions.
        /// </summary>
        /// <param name="inputsResolved">if set to <c>true</c> the input dimensions should be considered resolved (final).</param>
        /// <remarks>
        /// The method should determine the widths of the block's output port(s) based on the input widths.  If the input dimensions are final then, typically,
        /// all unspecified output dimensions can also be determined.  This routine will be called multiple times during signal diagram resolution; use the
        /// <paramref name="inputsResolved" /> flag to check if a final pass is being made.
        /// </remarks>
        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            if (!inputsResolved) return;

            int inputWidth = GetInputPortWidth(0);

            switch (mode)
            {
                case QGainMode.Elements:
                    // These width rules mirror EvaluateOutputs so that the resolved output width
                    // matches what evaluation writes.
                    if (inputWidth > 1)
                    {
                        if (gain.Length > 1 && inputWidth != gain.Length)
                        {
                            throw new QException(string.Format(CoreResources.InputAndParameterDifferInLength_Name, systemName));
                        }
                        SetOutputPortWidth(0, inputWidth);
                    }
                    else
                    {
                        SetOutputPortWidth(0, gain.Length);
                    }
                    break;

                case QGainMode.Matrix:
                    int columns = matrixGain.GetLength(1);

                    if (inputWidth != columns)
                    {
                        throw new QException(this, string.Format(CoreResources.InvalidColumnDimension_Expected_Actual, columns, inputWidth));
                    }

                    SetOutputPortWidth(0, matrixGain.GetLength(0));
                    break;
            }
        }
    }
}
