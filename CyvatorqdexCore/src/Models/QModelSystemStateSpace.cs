namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a state-space linear system.
    /// </summary>
    public class QModelSystemStateSpace : QModelSystem
    {
        /// <summary>
        /// All four matrices stay null until a setter or SetABCD assigns them, so the getters below
        /// throw on an unset matrix and the shape checks in each setter only compare against
        /// matrices already present.
        /// </summary>
        private double[,] matrixA;
        private double[,] matrixB;
        private double[,] matrixC;
        private double[,] matrixD;

        private static readonly string systemName = "State-Space";

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Cyvator.qdex.Core.Models.QModelSystemStateSpace"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <inheritdoc />
        public QModelSystemStateSpace(QModelSolver context) : base(context, 1, 1)
        {
        }

        /// <summary>
        /// Gets or sets the matrix A.
        /// </summary>
        /// <value>
        /// The matrix.
        /// </value>
        /// <exception cref="QException">Cannot set the State-space system matrix A. The matrix A must be a square matrix.</exception>
        public double[,] A
        {
            get
            {
                // The getter returns a copy taken under the read lock, so callers can change the
                // result without touching the matrix the solver reads.
                solverContext.SimContext.AcquireWorkspaceReadLock();

                try
                {
                    return (double[,])this.matrixA.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                // A null assignment is ignored and keeps the previous matrix; use SetABCD to fail
                // on a null matrix.
                if (value == null)
                {
                    return;
                }

                // Validate matrix A must be a square matrix.
                if (value.GetLength(0) != value.GetLength(1))
                {
                    throw new QException("Cannot set the State-space system matrix A. The matrix A must be a square matrix.");
                }

                // The shape check runs before the lock is taken because it reads only the
                // argument; the assignment and the state count must change together under the
                // write lock.
                solverContext.SimContext.AcquireWorkspaceWriteLock();

                try
                {
                    // The array is stored by reference, so a caller who later edits it changes the
                    // live system without any lock.
                    this.matrixA = value;
                    this.NumberOfStates = value.GetLength(0);
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the matrix B.
        /// </summary>
        /// <value>
        /// The matrix.
        /// </value>
        /// <exception cref="QException">
        /// Cannot set the State-space system matrix B. The matrix B must have the same number of rows as the number of states.
        /// or
        /// Cannot set the State-space system matrix B. The matrix B must have the same number of columns as the number of inputs.
        /// </exception>
        public double[,] B
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();

                try
                {
                    return (double[,])this.matrixB.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                solverContext.SimContext.AcquireWorkspaceWriteLock();

                try
                {
                    // Validate matrix B. It must have the same number of rows as the number of rows in matrix A
                    // It must have the same number of columns as the number of inputs
                    if ((this.matrixA != null) && (value.GetLength(0) != this.matrixA.GetLength(0)))
                    {
                        throw new QException("Cannot set the State-space system matrix B. The matrix B must have the same number of rows as the number of states.");
                    }

                    // Columns are checked against the input width only once D is set, because
                    // until then B itself decides the width set below.
                    if ((this.matrixD != null) && (value.GetLength(1) != this.GetInputPortWidth(0)))
                    {
                        throw new QException("Cannot set the State-space system matrix B. The matrix B must have the same number of columns as the number of inputs.");
                    }

                    this.matrixB = value;
                    // Both the state count and the input width follow B, so the state and input
                    // buffers must be rebuilt in this order afterwards.
                    this.NumberOfStates = value.GetLength(0);
                    this.SetInputPortWidth(0, value.GetLength(1));

                    this.InitializeStates();
                    this.InitializeInputSignals();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the matrix C.
        /// </summary>
        /// <value>
        /// The matrix.
        /// </value>
        /// <exception cref="QException">
        /// Cannot set the State-space system matrix C. The matrix C must have the same number of columns as the number of states.
        /// or
        /// Cannot set the State-space system matrix C. The matrix C must have the same number of rows as the number of outputs.
        /// </exception>
        public double[,] C
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();

                try
                {
                    return (double[,])this.matrixC.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                solverContext.SimContext.AcquireWorkspaceWriteLock();

                try
                {
                    // This checks columns against NumberOfStates, which the last B or C assignment
                    // may have set, not only A.
                    if ((this.matrixA != null) && (value.GetLength(1) != this.NumberOfStates))
                    {
                        throw new QException("Cannot set the State-space system matrix C. The matrix C must have the same number of columns as the number of states.");
                    }

                    // Rows are checked against the output width only once D exists; otherwise C
                    // decides the output width.
                    if ((this.matrixD != null) && (value.GetLength(0) != this.GetOutputPortWidth(0)))
                    {
                        throw new QException("Cannot set the State-space system matrix C. The matrix C must have the same number of rows as the number of outputs.");
                    }
                    this.matrixC = value;
                    // C also resets the state count, so a C with a different column count than A
                    // is accepted whenever A is unset.
                    this.NumberOfStates = value.GetLength(1);
                    this.SetOutputPortWidth(0, value.GetLength(0));
                    this.InitializeStates();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the matrix D.
        /// </summary>
        /// <value>
        /// The matrix.
        /// </value>
        /// <exception cref="QException">
        /// Cannot set the State-space system matrix D. The matrix D must have the same number of rows as the number of outputs.
        /// or
        /// Cannot set the State-space system matrix D. The matrix D must have the same number of columns as the number of inputs.
        /// </exception>
        public double[,] D
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();

                try
                {
                    return (double[,])this.matrixD.Clone();
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                solverContext.SimContext.AcquireWorkspaceWriteLock();

                try
                {
                    // Validate matrix D must have the same number of rows as the number of rows in matrix C
                    // Validate matrix D must have the same number of columns as the number of columns in matrix B
                    if (this.matrixC != null && value.GetLength(0) != this.GetOutputPortWidth(0))
                    {
                        throw new QException("Cannot set the State-space system matrix D. The matrix D must have the same number of rows as the number of outputs.");
                    }

                    if (this.matrixB != null && value.GetLength(1) != this.GetInputPortWidth(0))
                    {
                        throw new QException("Cannot set the State-space system matrix D. The matrix D must have the same number of columns as the number of inputs.");
                    }

                    this.matrixD = value;
                    // D resizes both ports, so it can widen the input beyond B's columns when B is
                    // unset.
                    this.SetInputPortWidth(0, value.GetLength(1));
                    this.SetOutputPortWidth(0, value.GetLength(0));
                    this.InitializeStates();
                    this.InitializeInputSignals();

                    // The system is treated as last in an algebraic loop only when D is all zero,
                    // meaning the output has no direct feedthrough from the input. For example, D
                    // = {{0, 0}} keeps this true and D = {{0, 0.5}} clears it.
                    this.LastInLoop = true;

                    // The outer condition stops the row scan as soon as a nonzero entry clears the
                    // flag; the inner break only ends the current row.
                    for (int row = 0; row < value.GetLength(0) && this.LastInLoop; row++)
                    {
                        for (int column = 0; column < value.GetLength(1); column++)
                        {
                            if (value[row, column] != 0)
                            {
                                this.LastInLoop = false;
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    solverContext.SimContext.ReleaseWorkspaceWriteLock();
                }
            }
        }

        /// <summary>
        /// Sets the A, B, C and D matrices at once.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <param name="c">The c.</param>
        /// <param name="d">The d.</param>
        /// <exception cref="QException">
        /// Invalid argument. Matrices cannot be null.
        /// or
        /// Cannot set the State-space system matrix A. The matrix A must be a square matrix.
        /// or
        /// Cannot set the State-space system matrix B. The matrix B must have the same number of rows as the A matrix.
        /// or
        /// Cannot set the State-space system matrix C. The matrix C must have the same number of columns as the A matrix.
        /// or
        /// Cannot set the State-space system matrix D. The matrix D must have the same number of rows as the C matrix.
        /// or
        /// Cannot set the State-space system matrix D. The matrix D must have the same number of columns as the B matrix.
        /// </exception>
        public void SetABCD(double[,] a, double[,] b, double[,] c, double[,] d)
        {
            // Unlike the single setters, SetABCD rejects any null matrix and checks every shape
            // against its fellow arguments before taking the lock, so a failed call changes
            // nothing.
            if (a == null || b == null || c == null || d == null)
            {
                throw new QException("Invalid argument. Matrices cannot be null.");
            }

            // Validate matrix A must be a square matrix.
            if (a.GetLength(0) != a.GetLength(1))
            {
                throw new QException("Cannot set the State-space system matrix A. The matrix A must be a square matrix.");
            }

            // Validate matrix B. It must have the same number of rows as the number of rows in matrix A
            if (b.GetLength(0) != a.GetLength(0))
            {
                throw new QException("Cannot set the State-space system matrix B. The matrix B must have the same number of rows as the A matrix.");
            }

            // Validate matrix C. It must have the same number of columns as the number of columns in matrix A
            if (c.GetLength(1) != a.GetLength(1))
            {
                throw new QException("Cannot set the State-space system matrix C. The matrix C must have the same number of columns as the A matrix.");
            }

            // Validate matrix D. It must have the same number of rows as the number of rows in matrix C and the same number of columns as the number of columns in matrix B
            if (d.GetLength(0) != c.GetLength(0))
            {
                throw new QException("Cannot set the State-space system matrix D. The matrix D must have the same number of rows as the C matrix.");
            }
            // Sample shapes that pass: A 2x2, B 2x1, C 1x2, D 1x1, giving 2 states, 1 input and 1
            // output.
            if (d.GetLength(1) != b.GetLength(1))
            {
                throw new QException("Cannot set the State-space system matrix D. The matrix D must have the same number of columns as the B matrix.");
            }

            solverContext.SimContext.AcquireWorkspaceWriteLock();

            try
            {
                this.matrixA = a;
                this.matrixB = b;
                this.matrixC = c;
                this.matrixD = d;

                this.NumberOfStates = a.GetLength(0);
                this.SetInputPortWidth(0, b.GetLength(1));
                this.SetOutputPortWidth(0, c.GetLength(0));
                // Only SetABCD also rebuilds the output buffer here, after the port widths have
                // been set.
                this.InitializeStates();
                this.InitializeInputSignals();
                this.InitializeOutputSignals();
            }
            finally
            {
                solverContext.SimContext.ReleaseWorkspaceWriteLock();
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
            // The states must already have been initialized, which happens through the setters or
            // SetABCD after the state count is known.
            if (this.X == null || this.Xdot == null)
            {
                throw new QException("Cannot compute dX since the states are null.");
            }

            if (this.U == null)
            {
                throw new QException("Cannot compute dX since the number of inputs provided does not match the B matrix.");
            }

            QSignal[] input = this.GetInputPort(0);
            int inputWidth = this.GetInputPortWidth(0);
            int numStates = this.NumberOfStates;

            // This computes Xdot = A·X + B·u one state row at a time. When the input port is
            // unconnected, u counts as zero.
            for (int c = 0; c < numStates; c++)
            {
                this.Xdot[c] = 0;

                for (int i = 0; i < numStates; i++)
                {
                    // The loop reads A up to numStates, so A must be at least numStates square,
                    // even if B or C last set the count.
                    this.Xdot[c] += this.matrixA[c, i] * this.X[i];
                }

                if (input != null)
                {
                    for (int j = 0; j < inputWidth; j++)
                    {
                        // Reading B here assumes B is non-null and has at least inputWidth
                        // columns, as ValidateSystem requires.
                        this.Xdot[c] += this.matrixB[c, j] * input[j].Value;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override string SystemName => systemName;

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
            int inputWidth = this.GetInputPortWidth(0);
            QSignal[] output = this.GetOutputPort(0);
            int outputWidth = this.GetOutputPortWidth(0);

            // This computes y = C·X + D·u. The D term is skipped when D is unset or the input is
            // unconnected.
            for (int r = 0; r < outputWidth; ++r)
            {
                output[r].Value = 0.0;

                for (int c = 0; c < this.NumberOfStates; ++c)
                {
                    // Every output row needs a C row, so C must have at least outputWidth rows
                    // even when D set the width.
                    output[r].Value += this.matrixC[r, c] * this.X[c];
                }

                if (input != null && this.matrixD != null)
                {
                    for (int i = 0; i < inputWidth; ++i)
                    {
                        output[r].Value += this.matrixD[r, i] * input[i].Value;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void SetDefaultSignalDimensions()
        {
            // A width of -1 marks the port as unresolved so that signal-width resolution can fill
            // it from the connected blocks. B takes precedence over D for the input width, and C
            // takes precedence over D for the output width.
            if (this.matrixB == null && this.matrixD == null)
            {
                this.SetInputPortWidth(0, -1);
            }
            else
            {
                this.SetInputPortWidth(0, this.matrixB == null ? this.matrixD.GetLength(1) : this.matrixB.GetLength(1));
            }

            if (this.matrixC == null && this.matrixD == null)
            {
                this.SetOutputPortWidth(0, -1);
            }
            else
            {
                this.SetOutputPortWidth(0, this.matrixC == null ? this.matrixD.GetLength(0) : this.matrixC.GetLength(0));
            }
        }

        /// <inheritdoc />
        /// <exception cref="QException">The state-space matrices are undefined.</exception>
        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // Both port widths must be derivable: B or D must be set for the input, and C or D for
            // the output.
            if ((this.matrixB == null && this.matrixD == null) || (this.matrixC == null && this.matrixD == null))
            {
                throw new QException(CoreResources.UndefinedStateSpaceMatrices);
            }

            this.SetDefaultSignalDimensions();
        }

        /// <inheritdoc />
        /// <exception cref="QException">The number of inputs connected to the system ({this.GetInputPortWidth(0)}) does not match the state-space system inputs ({this.matrixB.GetLength(1)}).</exception>
        public override void ValidateSystem()
        {
            // This dereferences B, so B must be set before validation even if D alone supplied the
            // input width.
            if (this.GetInputPortWidth(0) != this.matrixB.GetLength(1))
            {
                throw new QException(string.Format("Error updating signal dimensions for a StateSpaceSystem. The number of inputs connected to the system ({0}) does not match the state-space system inputs ({1}).", this.GetInputPortWidth(0), this.matrixB.GetLength(1)));
            }
        }
    }
}
