using System;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extension methods for the float class.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// Epsilon to compare float variables. This value is equal to FLT_MIN from C++.
        /// </summary>
        public const float NormalizedEpsilon = 1.17549435E-38f;

        /// <summary>
        /// Restricts the value of a within the boundaries defined by min and max.
        /// </summary>
        /// <param name="value">Value to bound</param>
        /// <param name="min">Lower bound</param>
        /// <param name="max">Upper bound</param>
        /// <returns></returns>
        public static float Bounded(this float value, float min, float max)
        {
            // Clamps to the lower bound first, then the upper, so if min > max the result is
            // always max.
            value = Math.Max(value, min);
            value = Math.Min(value, max);
            return value;
        }

        /// <summary>
        /// Checks the equality of a float according to an epsilon set by <see cref="float.Epsilon"/>.
        /// </summary>
        /// <param name="value">Value to compare</param>
        /// <param name="arg">Value to check the equality against</param>
        /// <returns>The equality result</returns>
        public static bool IsValue(this float value, float arg)
        {
            // float.Epsilon is the smallest subnormal float, so this is close to exact equality;
            // results of rounded arithmetic rarely match.
            return Math.Abs(value - arg) <= float.Epsilon;
        }

        /// <summary>
        /// Check wether a value is zero within <see cref="float.Epsilon"/>
        /// </summary>
        /// <param name="value">Vlaue to check against zero</param>
        /// <returns>Wether 'value' is zero</returns>
        public static bool IsZero(this float value) => value.IsValue(0f);

        /// <summary>
        /// Check wether a value is not zero within <see cref="float.Epsilon"/>
        /// </summary>
        /// <param name="value">Value to check against zero</param>
        /// <returns>Wether 'value' is not zero</returns>
        public static bool IsNotZero(this float value) => !IsZero(value);

        /// <summary>
        /// Check wether a value is less than zero within <see cref="float.Epsilon"/>
        /// </summary>
        /// <param name="value">Value to check against zero</param>
        /// <returns>Wether 'value' is less than zero</returns>
        public static bool IsLessThanZero(this float value) => -System.Math.Abs(float.Epsilon) > value;

        /// <summary>
        /// Check wether a value is greater than zero within <see cref="float.Epsilon"/>
        /// </summary>
        /// <param name="value">Value to check against zero</param>
        /// <returns>Wether 'value' is greater than zero</returns>
        public static bool IsGreaterThanZero(this float value) => value > System.Math.Abs(float.Epsilon);
    }
}
