/*
 * A delay line that outputs each input vector after a fixed number of evaluations. The constructor
 * fixes the depth, and InitializeWorkVectors must run once the input width is known to fill every
 * slot with the initial value. Each EvaluateOutputs call then reads the oldest slot and overwrites
 * it with the current input.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemMemory : QModelSystem
    {
        public QModelSystemMemory(QModelSolver context, int depth, double[] initialValue)
            : base(context, 1, 1)
        {
            if (depth < 1)
                throw new ArgumentOutOfRangeException("depth", string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "depth", depth));
            // Depth 0 would leave no slot to read in EvaluateOutputs, so at least 1 is required.
            memory = new double[depth][];
            // next is the ring-buffer slot that is both read and written on the next evaluation.
            next = 0;
            // With no initial value, the shared one-element zero array is used, so every slot
            // starts at 0.
            this.initialValue = initialValue ?? zero;
            LastInLoop = true;
        }

        public double[] InitialValue
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])initialValue.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                // A null value is ignored and the previous initial value is kept.
                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        initialValue = new double[value.Length];
                        value.CopyTo(initialValue, 0);
                    }
                    finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
                }
            }
        }

        public override string SystemName
        {
            get { return systemName; }
        }

        protected override void EvaluateOutputs(double t)
        {
            if (U == null)
                return;
            if (Y == null)
                throw new QException("Error: cannot compute the system output because the output signal is null.");

            var input0 = GetInputPort(0);
            var y = GetOutputPort(0);
            var width = GetInputPortWidth(0);
            // The read comes before the write. Example, depth 2: calls 1 and 2 output the initial
            // value, and call 3 outputs call 1's input.
            for (var i = 0; i < width; ++i)
            {
                y[i].Value = memory[next][i];
                memory[next][i] = input0[i].Value;
            }
            // The modulo wraps next back to slot 0 after the last slot.
            next = (next + 1) % memory.Length;
        }

        public override void SetDefaultSignalDimensions()
        {
            SetInputPortWidth(0, -1);
            SetOutputPortWidth(0, -1);
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // The output width is copied only once the input width is resolved.
            if (!inputsResolved)
                return;
            var inputSize = GetInputPortWidth(0);
            SetOutputPortWidth(0, inputSize);
        }

        public override void InitializeWorkVectors()
        {
            var inputSize = GetInputPortWidth(0);

            for (var i = 0; i < memory.Length; ++i)
            {
                memory[i] = new double[inputSize];
                var j = 0;
                // Extra elements repeat the last initial value. Example: initial {1, 2} with width
                // 4 gives {1, 2, 2, 2}.
                for (; j < inputSize && j < this.initialValue.Length; ++j)
                    memory[i][j] = this.initialValue[j];
                for (; j < inputSize; ++j)
                    memory[i][j] = this.initialValue[this.initialValue.Length - 1];
            }
        }

        protected static readonly double[] zero = new double[1];
        static readonly string systemName = "Memory";

        double[] initialValue;
        double[][] memory;
        int next;
    }
}
