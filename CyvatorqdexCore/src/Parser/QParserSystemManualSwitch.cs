/*
 * Wraps a manual switch so the parser can use one-based selections while the base stores
 * zero-based ones. The constructor converts the initial selection without range checks. The
 * Selection setter validates every entry before converting it. The getter adds one back, so values
 * read equal the one-based values written.
 */
using Cyvator.qdex.Core.Models;
using System;
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Parser
{
	public class QParserSystemManualSwitch : QModelSystemManualSwitch
    {
        /// <summary>
        /// Subtracts one from each entry, so {1, 3} becomes {0, 2}. An empty array gives an empty
        /// array.
        /// </summary>
        static int[] GetZeroBasedSelections(int[] selection)
        {
            int[] ret = new int[selection.Length];
            for (int i = 0; i < selection.Length; ++i)
            {
                ret[i] = selection[i] - 1;
            }
            return ret;
        }

        public QParserSystemManualSwitch(QModelSolver context, int numInputPorts, int[] selection) : 
            base(context, numInputPorts, GetZeroBasedSelections(selection))
        { }

        public new object Selection
        {
            get
            {
                // The array filled below holds one-based values: stored {0, 2} is reported as [1,
                // 3].
                int[] value = base.Selection;
                double[] zeroBased = new double[value.Length];
                for (int i = 0; i < zeroBased.Length; ++i)
                {
                    zeroBased[i] = value[i] + 1; //keeps property consistent with underlying port index
                }
                return new vector(zeroBased);
            }
            set
            {
                if(value is double)
                {
                    // The double is truncated by the cast, so 2.7 selects 2. With one input port
                    // the valid range is 1 to that port's width. With several ports it is 1 to the
                    // port count. With zero ports only the lower bound applies.
                    int intValue = (int)(double)value;
                    if (intValue < 1 || (NumberOfInputPorts == 1 && intValue > GetInputPortWidth(0)) || ((NumberOfInputPorts > 1) && intValue > NumberOfInputPorts))
                    {
                        throw new QException(this, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, nameof(Selection), intValue));
                    }
                    base.Selection = new int[] { intValue - 1 };
                }
                else if(value is vector)
                {
                    // Every entry is checked before anything is stored, so one bad entry leaves
                    // Selection unchanged. With 3 ports, [1, 3] stores {0, 2}, and [4] throws.
                    vector vecvalue = (vector)value;
                    for (int i = 1; i <= vecvalue.count; ++i)
                    {
                        int intValue = (int)vecvalue.at(i);
                        if (intValue < 1 || (NumberOfInputPorts == 1 && intValue > GetInputPortWidth(0)) || ((NumberOfInputPorts > 1) && intValue > NumberOfInputPorts))
                        {
                            throw new QException(this, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, nameof(Selection), intValue));
                        }
                    }

                    int[] zeroBased = new int[vecvalue.count];
                    for (int i = 0; i < zeroBased.Length; ++i)
                    {
                        // The vector's at is one-based, so index i + 1 fills zero-based slot i.
                        zeroBased[i] = (int)vecvalue.at(i + 1) - 1; //keeps property consistent with underlying port index
                    }
                    base.Selection = zeroBased;
                }
                else
                {
                    throw new QException(this, string.Format(CoreResources.InvalidPropertyType_Name_Type, nameof(Selection), value.GetType().Name));
                }
            }
        }

        public double OutputAt(int port, int signal)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            if (signal < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(signal));
            }
            return base.OutputAt(port - 1, signal - 1);
        }

        public vector OutputsAt(int port)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            return new vector(base.OutputsAt(port - 1));
        }
	}
}
