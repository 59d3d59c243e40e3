using System;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extension methods for the double class.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Epsilon to compare double variables. This value is equal to DBL_MIN from C++.
        /// </summary>
        public const double NormalizedEpsilon = 2.2250738585072014E-308d;

        /// <summary>
        /// Restricts the value of a within the boundaries defined by min and max.
        /// </summary>
        /// <param name="value">Value to bound</param>
        /// <param name="min">Lower bound</param>
        /// <param name="max">Upper bound</param>
        /// <returns></returns>
        public static double Bounded(this double value, double min, double max)
        {
            // Clamps to the lower bound first, then the upper, so if min > max the result is
            // always max.
            value = Math.Max(value, min);
            value = Math.Min(value, max);
            return value;
        }

        /// <summary>
        /// Checks the equality of a double according to an epsilon set by <see cref="double.Epsilon"/>.
        /// </summary>
        /// <param name="value">Value to compare</param>
        /// <param name="arg">Value to check the equality against</param>
        /// <returns>The equality result</returns>
        public static bool IsEqualTo(this double value, double arg)
        {
            // double.Epsilon is the smallest subnormal value, so in practice this is nearly exact
            // equality: 0.1 + 0.2 is not equal to 0.3 by this test.
            return Math.Abs(value - arg) <= double.Epsilon;
        }

        /// <summary>
        /// Check wether a value is zero within <see cref="double.Epsilon"/>
        /// </summary>
        /// <param name="value">Vlaue to check against zero</param>
        /// <returns>Wether 'value' is zero</returns>
        public static bool IsZero(this double value) => value.IsEqualTo(0);

        /// <summary>
        /// Check wether a value is not zero within <see cref="double.Epsilon"/>
        /// </summary>
        /// <param name="value">Value to check against zero</param>
        /// <returns>Wether 'value' is not zero</returns>
        public static bool IsNotZero(this double value) => !IsZero(value);

        /// <summary>
        /// Check wether a value is less than zero within <see cref="double.Epsilon"/>
        /// </summary>
        /// <param name="value">Value to check against zero</param>
        /// <returns>Wether 'value' is less than zero</returns>
        public static bool IsLessThanZero(this double value) => -System.Math.Abs(double.Epsilon) > value;

        /// <summary>
        /// Check wether a value is greater than zero within <see cref="double.Epsilon"/>
        /// </summary>
        /// <param name="value">Value to check against zero</param>
        /// <returns>Wether 'value' is greater than zero</returns>
        public static bool IsGreaterThanZero(this float value) => value > System.Math.Abs(Double.Epsilon);
    }
}
