/*
 * Wraps a ramp block for the parser. Amplitude and bias are exchanged as vector objects and stored
 * through the inherited GetVectorProperty, and output access takes one-based port and signal
 * numbers.
 */
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;
using System;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemRamp : QModelSystemRamp
    {
        /// <summary>
        /// Both vectors are converted with ToArray, so neither may be null.
        /// </summary>
        public QParserSystemRamp(QModelSolver parent, vector amplitude, vector bias) : base(parent, amplitude.ToArray(), bias.ToArray()) { }

        /// <summary>
        /// Hides the base array property so parser code reads and writes vector objects.
        /// </summary>
        public new object Amplitude
        {
            get { return new vector(base.Amplitude); }
            set { base.Amplitude = GetVectorProperty(nameof(Amplitude), value); }
        }

        public new object Bias
        {
            get { return new vector(base.Bias); }
            // Bias uses the same conversion as Amplitude, with its own property name passed along.
            set { base.Bias = GetVectorProperty(nameof(Bias), value); }
        }

        /// <summary>
        /// Checks that port and signal are at least 1, then subtracts one from each: OutputAt(2, 1)
        /// reads base port 1, signal 0.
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
