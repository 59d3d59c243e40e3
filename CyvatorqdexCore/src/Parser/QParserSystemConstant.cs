/*
 * Wraps a constant block for the parser. Value is exchanged as a vector object and stored through
 * the inherited GetVectorProperty, and output access uses one-based numbers shifted down by one.
 */
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;
using System;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemConstant : QModelSystemConstant
    {
        /// <summary>
        /// The vector is turned into an array for the base; a null vector throws here.
        /// </summary>
        public QParserSystemConstant(QModelSolver parent, vector value) : base(parent, value.ToArray()) { }

        /// <summary>
        /// Hides the base Value so parser code sees an object rather than a raw array.
        /// </summary>
        public new object Value
        {
            get { return new vector(base.Value); }
            set { base.Value = GetVectorProperty(nameof(Value), value); }
        }

        /// <summary>
        /// Port and signal must be at least 1, and each is reduced by one before the base call;
        /// OutputAt(2, 3) reads base port 1, signal 2.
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
