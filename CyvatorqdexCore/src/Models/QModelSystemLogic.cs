using System;
using System.Linq;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// A computational block that performs a logical or bitwise operation.
    /// </summary>
    public class QModelSystemLogic : QModelSystem
    {
        private delegate double UnaryOperation(double value);
        private delegate double BinaryOperation(double x, double y);

        private static readonly string systemName = "Logic";

        private UnaryOperation unaryOperation;
        private BinaryOperation binaryOperation;
        private long mask;

        internal static int GetNumInputsForOperation(QLogicOperation operation)
        {
            // This relies on enum order: the first two operation values are the unary ones, and
            // all others take two inputs.
            return ((int)operation < 2) ? 1 : 2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemLogic"/> class.
        /// </summary>
        /// <param name="context">The <see cref="QModelSolver"/> context for this system.</param>
        /// <param name="operation">The logical or bitwise operation.</param>
        /// <param name="bits">The number of bits to use during the calculations for bitwise operations.</param>
        public QModelSystemLogic(QModelSolver context, QLogicOperation operation, int bits = 32) :
            base(context, GetNumInputsForOperation(operation), 1)
        {
            // Limiting to 52 bits keeps masked results exactly representable as doubles. For
            // example, 8 bits gives a mask of 255.
            if ((bits < 1) || (bits > 52)) throw new ArgumentOutOfRangeException(nameof(bits));
            mask = (1L << bits) - 1;

            switch (operation)
            {
                case QLogicOperation.Not:
                    // The logical operations treat any nonzero value as true and output only 0 or
                    // 1.
                    unaryOperation = (v) => (v == 0) ? 1 : 0;
                    break;
                case QLogicOperation.Bitnot:
                    // The cast to long truncates toward zero. For example, with 8 bits the Bitnot
                    // of 0 is 255.
                    unaryOperation = (v) => ~((long)v) & mask;
                    break;
                case QLogicOperation.And:
                    binaryOperation = (lhs, rhs) => ((lhs != 0) && (rhs != 0)) ? 1 : 0;
                    break;
                case QLogicOperation.Or:
                    binaryOperation = (lhs, rhs) => ((lhs != 0) || (rhs != 0)) ? 1 : 0;
                    break;
                case QLogicOperation.Xor:
                    binaryOperation = (lhs, rhs) => ((lhs == 0) ^ (rhs == 0)) ? 1 : 0;
                    break;
                case QLogicOperation.Imp:
                    // Imp is false only when lhs is true and rhs is false; Nimp is its complement.
                    binaryOperation = (lhs, rhs) => ((lhs == 0) || (rhs != 0)) ? 1 : 0;
                    break;
                case QLogicOperation.Nand:
                    binaryOperation = (lhs, rhs) => ((lhs != 0) && (rhs != 0)) ? 0 : 1;
                    break;
                case QLogicOperation.Nor:
                    binaryOperation = (lhs, rhs) => ((lhs != 0) || (rhs != 0)) ? 0 : 1;
                    break;
                case QLogicOperation.Xnor:
                    binaryOperation = (lhs, rhs) => ((lhs == 0) ^ (rhs == 0)) ? 0 : 1;
                    break;
                case QLogicOperation.Nimp:
                    binaryOperation = (lhs, rhs) => ((lhs == 0) || (rhs != 0)) ? 0 : 1;
                    break;

                case QLogicOperation.Bitand:
                    binaryOperation = (lhs, rhs) => ((long)lhs & (long)rhs) & mask;
                    break;
                case QLogicOperation.Bitor:
                    binaryOperation = (lhs, rhs) => ((long)lhs | (long)rhs) & mask;
                    break;
                case QLogicOperation.Bitxor:
                    binaryOperation = (lhs, rhs) => ((long)lhs ^ (long)rhs) & mask;
                    break;
                case QLogicOperation.Bitimp:
                    binaryOperation = (lhs, rhs) => (~((long)lhs) | (long)rhs) & mask;
                    break;
                case QLogicOperation.Bitnand:
                    binaryOperation = (lhs, rhs) => ~((long)lhs & (long)rhs) & mask;
                    break;
                case QLogicOperation.Bitnor:
                    binaryOperation = (lhs, rhs) => ~((long)lhs | (long)rhs) & mask;
                    break;
                case QLogicOperation.Bitxnor:
                    binaryOperation = (lhs, rhs) => ~((long)lhs ^ (long)rhs) & mask;
                    break;
                case QLogicOperation.Bitnimp:
                    binaryOperation = (lhs, rhs) => ((long)lhs & ~((long)rhs)) & mask;
                    break;

                default:
                    throw new QException(this, string.Format(CoreResources.InvalidEnumeratedValue_Value_Name, operation.ToString(), "operation"));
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
                throw new QException("Error: cannot compute the system output because the output signal is null.");
            }

            var input = GetInputPort(0);
            var output = GetOutputPort(0);

            int width_1 = GetInputPortWidth(0);
            int idx;

            if (NumberOfInputPorts > 1)
            {
                var input2 = GetInputPort(1);
                int width_2 = GetInputPortWidth(1);

                // A scalar on either side is broadcast over the other input. For example, widths 1
                // and 4 produce 4 outputs.
                if (width_1 == 1)
                {
                    double val1 = input[0].Value;
                    for (idx = 0; idx < width_2; idx++)
                    {
                        output[idx].Value = binaryOperation(val1, input2[idx].Value);
                    }
                }
                else if (width_2 == 1)
                {
                    double val2 = input2[0].Value;
                    for (idx = 0; idx < width_1; idx++)
                    {
                        output[idx].Value = binaryOperation(input[idx].Value, val2);
                    }
                }
                else
                {
                    for (idx = 0; idx < width_1; idx++)
                    {
                        output[idx].Value = binaryOperation(input[idx].Value, input2[idx].Value);
                    }
                }
            }
            else
            {
                for (idx = 0; idx < width_1; idx++)
                {
                    output[idx].Value = unaryOperation(input[idx].Value);
                }
            }
        }

        /// <summary>
        /// Sets the default signal dimensions for the block.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            SetInputPortWidth(0, -1);
            if (NumberOfInputPorts > 1) SetInputPortWidth(1, -1);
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
            int port_1_width = GetInputPortWidth(0);

            if (NumberOfInputPorts > 1)
            {
                int port_2_width = GetInputPortWidth(1);

                // Two non-scalar inputs must have the same length.
                if ((port_1_width > 1) && (port_2_width > 1) && (port_1_width != port_2_width))
                {
                    throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, this.SystemName));
                }

                if (port_2_width > port_1_width) port_1_width = port_2_width;
            }

            // Before the final pass, the output width is set only once a vector width is known.
            if (inputsResolved || (port_1_width > 1))
            {
                SetOutputPortWidth(0, port_1_width);
            }
        }

        /// <summary>
        /// Determines the preferred input signal dimensions, if appropriate input signal dimensions could not be determined by this signal.
        /// </summary>
        /// <returns>
        /// <c>true</c> if any changes were made to provide preferred dimensions.
        /// </returns>
        /// <remarks>
        /// This method provides one final chance to resolve the input dimensions if possible,
        /// by stepping backward to set the attributes of inputs.  This method is called when
        /// it is believed that the signal vector lengths have been finalized (but may not be).
        /// No more widths should be set or changed.
        /// </remarks>
        public override bool DeterminePreferredInputSignalDimensions()
        {
            int width = GetInputPortWidth(0);

            bool updated = false;
            if (NumberOfInputPorts > 1)
            {
                int width2 = GetInputPortWidth(1);

                // -1 means unresolved. The larger width is chosen, and both ports are forced to
                // it.
                width = Math.Max(width, width2);

                if (width != -1)
                {
                    SetInputPortWidth(0, width);
                    SetInputPortWidth(1, width);
                    updated = true;
                }
            }

            return updated;
        }
    }
}
