/*
 * Adapts the signal generator model for parser use. The constructor takes vector arguments and
 * converts them to arrays for the base. The properties return each array wrapped in a new vector
 * and accept any object through GetVectorProperty. OutputAt and OutputsAt take port and signal
 * numbers counted from 1 and turn them into the base's 0-based indices.
 */
using System;

using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemSignalGenerator : QModelSystemSignalGenerator
    {
        /// <summary>
        /// The base call receives frequency before amplitude, in the opposite order to this
        /// constructor's parameters.
        /// </summary>
        public QParserSystemSignalGenerator(QModelSolver parent, QWaveformType waveform,
            vector amplitude, vector frequency, vector phase, vector bias)
            : base(parent, waveform, frequency.ToArray(), amplitude.ToArray(), phase.ToArray(), bias.ToArray())
        {
        }

        /// <summary>
        /// Each get builds a new vector from the base array. Each set passes the value and the
        /// property name to GetVectorProperty and stores the array it returns.
        /// </summary>
        public object Amplitude
        {
            get { return new vector(base.Amplitude); }
            set { base.Amplitude = GetVectorProperty("Amplitude", value); }
        }

        public object Frequency
        {
            get { return new vector(base.Frequency); }
            set { base.Frequency = GetVectorProperty("Frequency", value); }
        }

        public object Phase
        {
            get { return new vector(base.Phase); }
            set { base.Phase = GetVectorProperty("Phase", value); }
        }

        public object Bias
        {
            get { return new vector(base.Bias); }
            set { base.Bias = GetVectorProperty("Bias", value); }
        }

        public double OutputAt(int port, int signal)
        {
            // Only values below 1 are rejected here; upper bounds are left to the base.
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException("port");
            }
            if (signal < 1)
            {
                throw new ArgumentOutOfRangeException("signal");
            }
            // Example: OutputAt(1, 2) reads base OutputAt(0, 1).
            return base.OutputAt(port - 1, signal - 1);
        }

        public vector OutputsAt(int port)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException("port");
            }
            return new vector(base.OutputsAt(port - 1));
        }
    }
}
