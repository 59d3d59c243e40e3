/*
 * Wraps a saturation block for the parser. Minimum and maximum are exchanged as vector objects,
 * and output access takes one-based port and signal numbers.
 */
using Cyvator.qdex.Core.Models;
using System;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemSaturation : QModelSystemSaturation
    {
        /// <summary>
        /// Both bounds are converted with ToArray, so neither may be null.
        /// </summary>
        public QParserSystemSaturation(QModelSolver parent, vector minimum, vector maximum) : base(parent, minimum.ToArray(), maximum.ToArray()) { }

        /// <summary>
        /// Setters go through the inherited GetVectorProperty with the property name. No check
        /// between minimum and maximum is made here.
        /// </summary>
        public new object Minimum
        {
            get { return new vector(base.Minimum); }
            set { base.Minimum = GetVectorProperty(nameof(Minimum), value); }
        }

        public new object Maximum
        {
            get { return new vector(base.Maximum); }
            set { base.Maximum = GetVectorProperty(nameof(Maximum), value); }
        }

        /// <summary>
        /// Rejects numbers below 1, then shifts both down by one: OutputAt(1, 3) reads base port 0,
        /// signal 2.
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
