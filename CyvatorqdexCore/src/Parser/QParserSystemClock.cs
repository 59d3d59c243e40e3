/*
 * Exposes a clock block to the parser with one-based port and signal numbers, converting them to
 * the zero-based indices of the base model.
 */
using Cyvator.qdex.Core.Models;
using System;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemClock : QModelSystemClock
    {
        public QParserSystemClock(QModelSolver parent) : base(parent) { }
        
        /// <summary>
        /// Rejects port or signal below 1 and then subtracts one from each. OutputAt(1, 1) reads
        /// base port 0, signal 0, and upper bounds are left to the base.
        /// </summary>
        public double OutputAt(int port, int signal)
        {
            if(port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            if(signal < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(signal));
            }
            return base.OutputAt(port - 1, signal - 1);
        }

        /// <summary>
        /// Same lower-bound check on port; the base outputs are returned wrapped in a vector.
        /// </summary>
        public vector OutputsAt(int port)
        {
            if(port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            return new vector(base.OutputsAt(port - 1));
        }
    }
}
