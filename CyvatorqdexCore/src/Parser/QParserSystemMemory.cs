/*
 * Wraps a memory block of given depth for the parser. The initial value is exchanged as a vector
 * object and is optional, and output access takes one-based numbers.
 */
using Cyvator.qdex.Core.Models;
using System;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemMemory : QModelSystemMemory
    {
        /// <summary>
        /// A null initial value is passed to the base as null rather than converted.
        /// </summary>
        public QParserSystemMemory(QModelSolver context, int depth, vector initialValue) : base(context, depth, initialValue != null ? initialValue.ToArray() : null) { }

        public new object InitialValue
        {
            get
            {
                // When no initial value is set, the inherited zero member is wrapped in a vector
                // instead, so the getter never returns null.
                return new vector(base.InitialValue != null ? base.InitialValue : zero);
            }
            set
            {
                base.InitialValue = GetVectorProperty(nameof(InitialValue), value);
            }
        }

        /// <summary>
        /// Port and signal must be at least 1 and are each reduced by one, so OutputAt(1, 2) reads
        /// base port 0, signal 1.
        /// </summary>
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
