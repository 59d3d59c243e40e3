using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Demultiplexer system component -- breaks a vector signal down into scalar outputs.
    /// </summary>
    public class QModelSystemDemultiplexer : QModelSystem
    {
        private int[] outputs;

        private static readonly string systemName = "Demultiplexer";

        /// <summary>
        /// A single element gives the number of ports; otherwise there is one port per element. For
        /// example, {3} gives 3 ports and {2,0,1} gives 3 ports.
        /// </summary>
        private static int GetNumberOfOutputPorts(int[] outputs)
        {
            if (outputs == null) throw new ArgumentNullException(nameof(outputs));

            if (outputs.Length == 1)
            {
                // A single zero or negative count is rejected here, because it would leave the
                // block with no output ports.
                if (outputs[0] <= 0) throw new ArgumentOutOfRangeException(nameof(outputs));
                return outputs[0];
            }

            return outputs.Length;
        }

        /// <summary>
        /// Gets the name of the block.
        /// </summary>
        public override string SystemName => systemName;

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemDemultiplexer"/> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver"/> context for this system.</param>
        /// <param name="outputs">The mapping of output ports.</param>
        /// <remarks>
        /// The number of elements in <paramref name="outputs"/> defines the number of output ports.
        /// If an element in <paramref name="outputs"/> is zero, the number of outputs will be determined based on the number of inputs.
        /// If <paramref name="outputs"/> has only one element, that element defines the number of output ports.
        /// In this case, the output widths will be calculated based on the input width.
        /// </remarks>
        public QModelSystemDemultiplexer(QModelSolver context, int[] outputs) :
            base(context, 1, GetNumberOfOutputPorts(outputs))
        {
            this.outputs = outputs;
        }

        /// <summary>
        /// Evaluates the block's output port(s).
        /// </summary>
        /// <param name="t">The current simulation time.</param>
        protected override void EvaluateOutputs(double t)
        {
            if (U == null) return;

            if (Y == null)
            {
                throw new QException("Error: Demux cannot compute the system outputs because the output signal is null.");
            }

            var inp = GetInputPort(0);

            // Each port takes the next consecutive slice of the input, so the offset advances by
            // that port's width.
            int fromAddr = 0;

            for (int i = 0; i < NumberOfOutputPorts; i++)
            {
                var outp = GetOutputPort(i);
                int width = GetOutputPortWidth(i);

                if (outp != null)
                {
                    for (int k = 0; k < width; k++)
                    {
                        outp[k].Value = inp[fromAddr + k].Value;
                    }
                }

                fromAddr += width;
            }
        }

        /// <summary>
        /// Sets the default signal dimensions for the block.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            // In the single-count form every width stays unresolved (-1) until the input width is
            // known.
            if (outputs.Length == 1)
            {
                SetInputPortWidth(0, -1);
                for (int i = 0; i < NumberOfOutputPorts; i++)
                {
                    SetOutputPortWidth(i, -1);
                }
                return;
            }

            int fromIndex = 0;

            for (int i = 0; i < NumberOfOutputPorts; i++)
            {
                int width = outputs[i];

                // Any unspecified width makes the total input width unknown. Otherwise the input
                // width is the sum; for example, {2,3} gives an input width of 5.
                if (width <= 0)
                {
                    width = -1;
                    fromIndex = -1;
                }

                SetOutputPortWidth(i, width);

                if (fromIndex != -1) fromIndex += width;
            }

            SetInputPortWidth(0, fromIndex);
        }

        private void SetOutputDimensions(int total)
        {
            if (outputs.Length == 1)
            {
                // Widths are rounded up while that leaves the last port at least one element, and
                // the last port takes what remains. For example, a total of 7 over 3 ports gives
                // widths 3, 3 and 1, and 5 over 4 gives 1, 1, 1 and 2.
                int width = total / outputs[0];
                if (width == 0) throw new QException(string.Format("The input is not large enough to split into {0} outputs.", NumberOfOutputPorts));

                if (total % outputs[0] != 0 && (width + 1) * (NumberOfOutputPorts - 1) < total) width++;

                for (int i = 0; i < NumberOfOutputPorts - 1; i++)
                {
                    SetOutputPortWidth(i, width);
                    total -= width;
                }

                SetOutputPortWidth(NumberOfOutputPorts - 1, total);
                return;
            }

            // Explicit widths are reserved first, and the remainder is shared among the entries
            // that are zero or negative.
            int included = 0;

            for (int i = 0; i < NumberOfOutputPorts; i++)
            {
                int width = outputs[i];
                if (width > 0)
                {
                    SetOutputPortWidth(i, width);
                    total -= width;
                }
                else
                {
                    included++;
                }
            }

            if (included > 0)
            {
                // For example, a remainder of 5 shared by 2 ports rounds up to 3, so the widths
                // become 3 and then 2 after clamping.
                int width = total / included;  // maths!  floor(total / included)
                if (width <= 0) throw new QException(string.Format("The input vector is not large enough to split into the requested output ports."));
                if (total % included != 0) width++;  // ceil(total / included)

                for (int i = 0; i < NumberOfOutputPorts; i++)
                {
                    if (outputs[i] <= 0)
                    {
                        // Clamping keeps the later automatic ports from taking more than is left.
                        if (total < width) width = total;
                        SetOutputPortWidth(i, width);
                        total -= width;
                    }
                }
            }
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
            // Widths are only fixed on the final pass, once the input width is settled.
            if (!inputsResolved) return;

            var width = GetInputPortWidth(0);
            SetOutputDimensions(width);
        }
    }
}
