/*
 * Wraps a custom block, fixed at construction to the given input and output port counts, and
 * offers one-based output access for the parser.
 */
using Cyvator.qdex.Core.Models;
using System;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemCustom : QModelSystemCustom
    {
        public QParserSystemCustom(QModelSolver parent, int numInputPorts, int numOutputPorts) : base(parent, numInputPorts, numOutputPorts) { }

        /// <summary>
        /// Lower bounds only are checked here. Both numbers are then made zero-based, so
        /// OutputAt(1, 4) reads base port 0, signal 3.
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

        /// <summary>
        /// Port 1 maps to base port 0, and the result is wrapped in a vector.
        /// </summary>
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
