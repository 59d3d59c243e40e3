using System;
using System.Linq;

namespace Cyvator.qdex.Core.Models
{
    public abstract class QModelGridLines
    {
        /// <summary>
        /// The maximum number of major grid lines that can be calculated.
        /// </summary>
        public const int MaximumMajorLines = 16;
        /// <summary>
        /// The maximum number of minor grid lines that can be calculated.
        /// </summary>
        public const int MaximumMinorLines = 64;

        /// <summary>
        /// Tolerance factor used when snapping grid limits; scaled by the range's power of ten.
        /// </summary>
        protected const double AccuracyFactor = 0.0005;
        protected readonly object sync = new object();
        protected int majorLinesCount;
        protected int minorLinesCount;
        /// <summary>
        /// About single-precision epsilon, so a range smaller than this fraction of the values
        /// cannot be told apart in a float.
        /// </summary>
        protected static readonly double MinRangeFactor = Math.Pow(2.0, -23.0);
        protected static readonly double Log10 = Math.Log(10);
        /// <summary>
        /// Absolute floor on the range, used when both limits are at or near zero.
        /// </summary>
        protected const double AbsMinRange = 1e-30;

        /// <summary>
        /// Specifies the axis for the grid line.
        /// </summary>
        public IQModelAxis Axis { get; protected set; }

        /// <summary>
        /// An array of Major gridlines. Should always be sized to be the same as the Maximum Major lines.
        /// </summary>
        public float[] Major { get; private set; }
        /// <summary>
        /// An array of minor grid lines. Should always be sized to be the same as the maximum minor lines
        /// </summary>
        public float[] Minor { get; private set; }

        /// <summary>
        /// Create an instance of QModelGridLines with the specified axis.
        /// </summary>
        /// <param name="axis">The axis to generate grid lines for.</param>
        protected QModelGridLines(IQModelAxis axis)
        {
            Axis = axis;

            Major = new float[MaximumMajorLines];
            Minor = new float[MaximumMinorLines];
        }

        public virtual void Invalidate()
        {}

        /// <summary>
        /// Calculate the grid-lines for the specified axis using a min and a max range.
        /// </summary>
        /// <param name="min">The minimum of the range.</param>
        /// <param name="max">The maximum of the range.</param>
        public virtual void Calculate(double min, double max)
        {
            if (double.IsNaN(min) || double.IsNegativeInfinity(min) || double.IsPositiveInfinity(min))
            {
                throw new ArgumentException("min");
            }

            if (double.IsNaN(max) || double.IsNegativeInfinity(max) || double.IsPositiveInfinity(max))
            {
                throw new ArgumentException("max");
            }

            min = min.Bounded(double.MinValue, double.MaxValue);
            max = max.Bounded(double.MinValue, double.MaxValue);

            if (min > max)
            {
                throw new ArgumentOutOfRangeException("Max should be greater than min");
            }
        }

        /// <summary>
        /// Copies the currently known major gridlines to the specified array.
        /// </summary>
        /// <param name="majorCopy">The array to copy the major gridlines to.</param>
        /// <param name="majorCount">Returns the actual number of major gridlines.</param>
        public virtual void CopyMajor(float[] majorCopy, ref int majorCount)
        {
            // Copying under the lock gives a consistent array and count even while another thread
            // recalculates.
            if (majorCopy.Length != Major.Length)
            {
                throw new ArgumentOutOfRangeException("The supplied array length must match the size of the Major array");
            }

            lock (sync)
            {
                Major.CopyTo(majorCopy, 0);
                majorCount = majorLinesCount;
            }
        }

        /// <summary>
        /// Copies the currently known minor gridlines to the specified array.
        /// </summary>
        /// <param name="minorCopy">The array to copy the minor gridlines to.</param>
        /// <param name="minorCount">Returns the actual number of minor gridines</param>
        public virtual void CopyMinor(float[] minorCopy, ref int minorCount)
        {
            if (minorCopy.Length != Minor.Length)
            {
                throw new ArgumentOutOfRangeException("The supplied array length must match the size of the Minor array");
            }

            lock (sync)
            {
                Minor.CopyTo(minorCopy, 0);
                minorCount = minorLinesCount;
            }
        }

        /// <summary>
        /// Ensure the range that's being represented (iLimit - oLimit) is larger than a
        /// fraction of the largest value between the two limits.
        /// </summary>
        /// <param name="min">The lower limit of the axis (i.e. the minimum)</param>
        /// <param name="max">The uppoer limit of the axis (i.e. the maximum)</param>
        /// <returns>The minimum range of the axis</returns>
        protected virtual double CalculateMinimumRange(double min, double max)
        {
            // Example: limits 1000 and 1000 give about 1000 * 1.19e-7 = 1.19e-4 as the minimum
            // range.
            double minRange = Math.Max(Math.Abs(min), Math.Abs(max)) * MinRangeFactor;

            return minRange < AbsMinRange ? AbsMinRange : minRange;
        }
    }
}
