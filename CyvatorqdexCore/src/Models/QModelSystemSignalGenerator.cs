/*
 * Generates a periodic or random waveform as a source with no inputs, computing each output
 * element from its own frequency, amplitude, phase and bias at simulation time t. Each parameter
 * array may have its own length: the output width is the longest, and shorter arrays repeat their
 * last element. Phase is in radians; the sine adds it to the angle, while square, triangle and
 * sawtooth convert it to a fraction of a cycle. Properties read and write under the simulation
 * context's workspace locks and copy arrays in and out.
 */
using System;
using System.Threading;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemSignalGenerator : QModelSystemSource
    {
        private static readonly string systemName = "Signal Generator";

        public const double DEFAULT_FREQUENCY = 1.0;
        public const double DEFAULT_AMPLITUDE = 1.0;
        public const double DEFAULT_PHASE = 0.0;
        public const double DEFAULT_BIAS = 0.0;
        public const QWaveformType DEFAULT_WAVEFORM = QWaveformType.Sine;

        private double[] frequency;
        private double[] amplitude;
        private double[] phase;
        private double[] bias;
        private QWaveformType waveform;

        /// <summary>
        /// Shared by all instances and seeded from the clock. Each Random generator takes the next
        /// value through Interlocked.Increment, so generators created at the same instant, even on
        /// different threads, get distinct seeds.
        /// </summary>
        private static int random_seed = (int)DateTime.UtcNow.Ticks;
        /// <summary>
        /// Created only once a Random waveform is chosen, and kept afterwards even if the waveform
        /// changes.
        /// </summary>
        private Random random;

        /// <summary>
        /// Scalar overload that wraps each parameter in a one-element array, giving a generator one
        /// element wide.
        /// </summary>
        public QModelSystemSignalGenerator(QModelSolver context
            , QWaveformType waveform
            , double frequency = DEFAULT_FREQUENCY
            , double amplitude = DEFAULT_AMPLITUDE
            , double phase = DEFAULT_PHASE
            , double bias = DEFAULT_BIAS) : this(context, waveform, new double[] { frequency }, new double[] { amplitude }, new double[] { phase }, new double[] { bias })
        { }

        public QModelSystemSignalGenerator(QModelSolver context, QWaveformType waveform, double[] frequency, double[] amplitude, double[] phase, double[] bias) : base(context, 1)
        {
            // The waveform goes through its setter first so that a Random generator exists before
            // any evaluation. The arrays are then stored as passed, without copying.
            Waveform = waveform;

            if (frequency == null)
                throw new QException(string.Format(CoreResources.ArgumentNull_Name, nameof(frequency)));

            this.frequency = frequency;

            if (amplitude == null)
                throw new QException(string.Format(CoreResources.ArgumentNull_Name, nameof(amplitude)));

            this.amplitude = amplitude;

            if (phase == null)
                throw new QException(string.Format(CoreResources.ArgumentNull_Name, nameof(phase)));

            this.phase = phase;

            if (bias == null)
                throw new QException(string.Format(CoreResources.ArgumentNull_Name, nameof(bias)));

            this.bias = bias;
        }

        public QWaveformType Waveform
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return waveform; }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                solverContext.SimContext.AcquireWorkspaceWriteLock();
                try
                {
                    // The generator is created lazily and only once, so switching away from Random
                    // and back continues the same sequence.
                    if (value == QWaveformType.Random && random == null)
                        random = new Random(Interlocked.Increment(ref random_seed));

                    waveform = value;
                }
                finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
            }
        }

        public double[] Frequency
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])frequency.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                // Null is ignored, as in the other array setters, and the previous values are
                // kept.
                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        frequency = new double[value.Length];
                        value.CopyTo(frequency, 0);
                    }
                    finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
                }
            }
        }

        public double[] Amplitude
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])amplitude.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        amplitude = new double[value.Length];
                        value.CopyTo(amplitude, 0);
                    }
                    finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
                }
            }
        }

        public double[] Phase
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])phase.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        phase = new double[value.Length];
                        value.CopyTo(phase, 0);
                    }
                    finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
                }
            }
        }

        public double[] Bias
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                try { return (double[])bias.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                if (value != null)
                {
                    solverContext.SimContext.AcquireWorkspaceWriteLock();
                    try
                    {
                        bias = new double[value.Length];
                        value.CopyTo(bias, 0);
                    }
                    finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
                }
            }
        }

        public override string SystemName => systemName;

        protected override void EvaluateOutputs(double t)
        {
            var output = GetOutputPort(0);
            var width = GetOutputPortWidth(0);
            for (var i = 0; i < width; i++)
            {
                double amp;
                if (i < amplitude.Length)
                    amp = amplitude[i];
                else
                    amp = amplitude[amplitude.Length - 1];
                double freq;
                if (i < frequency.Length)
                    freq = frequency[i];
                else
                    freq = frequency[frequency.Length - 1];
                double ph;
                if (i < phase.Length)
                    ph = phase[i];
                else
                    ph = phase[phase.Length - 1];
                double b;
                if (i < bias.Length)
                    b = bias[i];
                else
                    b = bias[bias.Length - 1];

                // get the new output sample data
                switch (waveform)
                {
                    case QWaveformType.Sine:
                        {
                            // The sine uses the angle 2π f t + ph. With f = 1, ph = 0 and t = 0.25
                            // it gives b + amp.
                            var a = 2.0 * Math.PI * t;
                            output[i].Value = amp * Math.Sin(a * freq + ph) + b;
                            break;
                        }
                    case QWaveformType.Square:
                        {
                            // a counts cycles, with the phase converted from radians, and the
                            // first half of each cycle is high. So f = 1 and ph = 0 give b + amp
                            // at t = 0.25 and b - amp at t = 0.75.
                            var a = t * freq + ph / (2.0 * Math.PI);
                            if (a - Math.Floor(a) < 0.5)
                                output[i].Value = b + amp;
                            else
                                output[i].Value = b - amp;
                            break;
                        }
                    case QWaveformType.Triangle:
                        {
                            // The quarter-cycle offset makes the triangle start at b and rise,
                            // like the sine. At t = 0 the fraction is 0.25 and 4a - 1 = 0; at t =
                            // 0.25/f it reaches the peak b + amp.
                            var a = (t * freq + ph / (2.0 * Math.PI) + 0.25);
                            a = a - Math.Floor(a);
                            // The first half of the shifted cycle rises linearly from -amp to +amp
                            // and the second half falls back, so the wave stays continuous at a =
                            // 0.5.
                            if (a < 0.5)
                                output[i].Value = amp * (4.0 * a - 1.0) + b;
                            else
                                output[i].Value = amp * (3.0 - 4.0 * a) + b;
                            break;
                        }
                    case QWaveformType.Sawtooth:
                        {
                            // The half-cycle offset starts the sawtooth at b when t = 0. It climbs
                            // toward b + amp, then drops to b - amp at t = 0.5/f, because 2a - 1
                            // jumps from near 1 to -1 when the fraction wraps.
                            var a = (t * freq + ph / (2.0 * Math.PI) + 0.5);
                            a = a - Math.Floor(a);
                            output[i].Value = amp * (2.0 * a - 1.0) + b;
                            break;
                        }
                    case QWaveformType.Random:
                        {
                            // NextDouble lies in [0, 1), so each element gets an independent value
                            // in [b - amp, b + amp) at every evaluation, ignoring t, frequency and
                            // phase.
                            var a = random.NextDouble();
                            output[i].Value = amp * (2.0 * a - 1.0) + b;
                            break;
                        }
                }
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            // The width is the longest of the four parameter arrays; lengths 1, 3, 1 and 2 give
            // width 3.
            SetOutputPortWidth(0, Math.Max(Math.Max(amplitude.Length, frequency.Length), Math.Max(phase.Length, bias.Length)));
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // The output width depends only on the parameters, so input resolution has no effect.
            SetDefaultSignalDimensions();
        }
    }
}
