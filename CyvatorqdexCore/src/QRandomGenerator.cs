using Cyvator.qdex.Core.Style;
using System;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Convenience methods to generate random numbers.
    /// </summary>
    public static class QRandomGenerator
    {
        /// <summary>
        /// The fixed seed of 42 makes every run produce the same sequence. Random is not
        /// thread-safe, and concurrent callers can corrupt its state.
        /// </summary>
        static Random random = new Random(42);


        /// <summary>
        /// Random integer value.
        /// </summary>
        /// <returns>Random non-negative value.</returns>
        public static int Integer()
        {
            return random.Next();
        }

        /// <summary>
        /// Random integer value.
        /// </summary>
        /// <param name="max">Maximum value to be returned (&lt; max)</param>
        /// <returns>Random value (&lt; max).</returns>
        public static int Integer(int max)
        {
            // max must be at least 0, or ArgumentOutOfRangeException is thrown; a max of 0 returns
            // 0.
            return random.Next(max);
        }

        /// <summary>
        /// Random integer value.
        /// </summary>
        /// <param name="min">Mimimum value to be returned (≥ min, &lt; max)</param>
        /// <param name="max">Maximum value to be returned (&lt; max)</param>
        /// <returns>Random value (≥ min, &lt; max).</returns>
        public static int Integer(int min, int max)
        {
            // min must not exceed max; the result is min when they are equal.
            return random.Next(min, max);
        }

        /// <summary>
        /// Random float value.
        /// </summary>
        /// <returns>Random floating point value.</returns>
        public static float Float()
        {
            // Narrowing to float can round values near 1 up to exactly 1.0f, so the range is [0,
            // 1], not [0, 1).
            return (float)Double();
        }

        /// <summary>
        /// Random double value.
        /// </summary>
        /// <returns>Random double value.</returns>
        public static double Double()
        {
            return random.NextDouble();
        }

        /// <summary>
        /// Random colour value.
        /// </summary>
        /// <returns>Random colour value.</returns>
        public static QColor Color()
        {           
            // The upper bound is exclusive, so each channel falls in 0..254 and never reaches full
            // intensity.
            var rValue = (uint)Integer(255);
            var gValue = (uint)Integer(255);
            var bValue = (uint)Integer(255);

            // Packs the colour as ARGB with alpha forced to 0xFF, so it is always opaque.
            return (QColor)(0xFF000000 | (rValue << 16) | (gValue << 8) | bValue);
        }
    }
}
