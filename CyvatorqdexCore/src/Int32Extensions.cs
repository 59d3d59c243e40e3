using System;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extensions methods for Int32.
    /// </summary>
    public static class Int32Extensions
    {
        /// <summary>
        /// Restricts the value of a within the boundaries defined by min and max.
        /// </summary>
        /// <param name="value">Value to bound</param>
        /// <param name="min">Lower bound</param>
        /// <param name="max">Upper bound</param>
        /// <returns></returns>
        public static int Bounded(this int value, int min, int max)
        {
            // Clamps to the lower bound first, then the upper, so if min > max the result is
            // always max.
            value = Math.Max(value, min);
            value = Math.Min(value, max);
            return value;
        }
    }
}
