using System.Diagnostics;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Measures the time spent between a call to Tic and the following call to Toc.
    /// </summary>
    public class QComputationTime
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Starts a new measurement, discarding the previous one.
        /// </summary>
        public void Tic()
        {
            stopwatch.Restart();
        }

        /// <summary>
        /// Ends the measurement that the last Tic started.
        /// </summary>
        public void Toc()
        {
            stopwatch.Stop();
        }

        /// <summary>
        /// Returns the time between the last Tic and Toc in milliseconds; while no Toc has
        /// followed the Tic, the time elapsed so far.
        /// </summary>
        public double GetComputationTimeMS()
        {
            return stopwatch.Elapsed.TotalMilliseconds;
        }
    }
}
