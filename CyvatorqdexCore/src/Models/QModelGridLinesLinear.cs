/*
 * Computes evenly spaced linear grid lines for an axis range, filling the base class's Major and
 * Minor arrays and their counts under the shared lock that CopyMajor and CopyMinor also take.
 * Calculate validates the range and widens it if it is too narrow. It then calls
 * ComputeNumGridSteps twice: once on the range to get the major step, and once on that major step
 * to get the minor step. Finally it snaps the first and last major lines to multiples of the step
 * within a small tolerance of the range and lays out the minor lines around each major line.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelGridLinesLinear : QModelGridLines
    {
        public QModelGridLinesLinear(IQModelAxis axis)
            : base(axis)
        {}

        /// <summary>
        /// Calculate the grid-lines for the specified axis using a min and a max range.
        /// </summary>
        /// <param name="min">The minimum of the range.</param>
        /// <param name="max">The maximum of the range.</param>
        public override void Calculate(double min, double max)
        {
            base.Calculate(min, max);

            lock (sync)
            {
                int iNumMajorTicks = 0;
                int iNumMinorTicks = 0;

                // Make sure the range is larger than a fraction of the largest value
                double range = max - min;
                // Cope with the very weird case where min and max are both FLT_MAX
                range = range.Bounded(0.0, float.MaxValue);
                // A range narrower than about 2^-23 of the larger magnitude (never below 1e-30) is
                // widened around its center. For example, min = max = 5 becomes a range of about
                // 5.96e-7 centered on 5.
                double minRange = CalculateMinimumRange(min, max);
                if (range < minRange)
                {
                    range = minRange;
                    double center = (min + max) / 2.0;
                    min = center - range / 2.0;
                    max = center + range / 2.0;
                }

                double startPos = 0.0;

                // Calculate dMajorStep to be a multiple of one significant decimal digit of range
                double exponent;
                double majorStepSize;
                iNumMajorTicks = ComputeNumGridSteps(range, out exponent, out majorStepSize);

                // Minor grid-lines
                double exponent2;
                double minorStepSize;
                // Running the same step search on the major step divides each major interval into
                // iNumMinorTicks parts. For a major step of 10, the exponent is 1, the factor is
                // 1.0, table index 1 gives 5, and the minor step is 2.
                iNumMinorTicks = ComputeNumGridSteps(majorStepSize, out exponent2, out minorStepSize);
                if (iNumMajorTicks > 0)
                {
                    // Worked example with min 3 and max 40: the range is 37 and the major step is
                    // 10 with 4 ticks, so first = 0 and last = 40. The first loop moves first to
                    // 10 and the tick count to 3. The count then becomes 5 lines: 10, 20, 30, 40,
                    // 50.
                    double first = Math.Floor((min - startPos) / majorStepSize) * majorStepSize;
                    double last = first + majorStepSize * iNumMajorTicks;
                    // The tolerance scales with the decade of the range (0.0005 × 10^exponent), so
                    // values within rounding noise of min or max count as inside.
                    double tolerance = AccuracyFactor * Math.Pow(10, exponent);

                    if (last < max - startPos - tolerance)
                    {
                        last += majorStepSize;
                        ++iNumMajorTicks;
                    }

                    int n = 0;
                    while (first < min - startPos - tolerance)
                    {
                        first += majorStepSize;
                        --iNumMajorTicks;
                        // Each loop is guarded and throws QException after a dozen passes rather
                        // than spinning.
                        if (n++ > 10)
                        {
                            throw new QException("Too many iterations! This can happen if the range is at the maximum possible value for a double.");
                        }
                    }

                    n = 0;
                    while (last > max - startPos + tolerance)
                    {
                        last -= majorStepSize;
                        --iNumMajorTicks;
                        if (n++ > 10)
                        {
                            throw new QException("Too many iterations! This can happen if the range is at the maximum possible value for a double.");
                        }
                    }

                    // Add one to both sides to avoid "end of world" problems.
                    majorLinesCount = iNumMajorTicks + 2;
                    // Each major line owns iNumMinorTicks - 1 minor lines.
                    minorLinesCount = majorLinesCount * (iNumMinorTicks - 1);

                    // Add an extra grid-line at each end to avoid "ends of the world issues"
                    for (int i = 0; i < majorLinesCount; ++i)
                    {
                        double major = majorStepSize * i + first;
                        Major[i] = (float)major;
                        for (int j = 1; j < iNumMinorTicks; ++j)
                        {
                            // Minor slots are shifted by one group: the minors of major i start at
                            // slot (i+1)·(iNumMinorTicks-1). Slot group 0 is left for the lines
                            // below Major[0].
                            Minor[(i + 1) * (iNumMinorTicks - 1) + (j - 1)] = (float)(minorStepSize * j + major);
                        }
                    }

                    if (majorLinesCount > 0)
                    {
                        for (var minorLineIndex = 1; minorLineIndex < iNumMinorTicks; ++minorLineIndex)
                        {
                            // Fills the first group in ascending order. With a minor step of 2 and
                            // 5 ticks, slots 0 to 3 get Major[0]-8, -6, -4 and -2.
                            Minor[iNumMinorTicks - minorLineIndex - 1] = Major[0] - (float)(minorStepSize * minorLineIndex);
                        }
                    }
                }
            }
        }

        private int ComputeNumGridSteps(double range, out double exponent, out double stepSize)
        {
            int numGridSteps = 0;

            // Splits the range into a decade and a leading factor in [1,10). For example, range 37
            // gives exponent 1 and factor 3.7. Ceiling(3.7 - 0.0005) = 4, table index 4 gives 4
            // steps, and the step size is 4/4 × 10 = 10.
            exponent = Math.Floor(Math.Log(range) / Log10);
            double stepSizeFactor = range * Math.Pow(10, -exponent);
            if (stepSizeFactor > 1.0 &&
                    stepSizeFactor <= 1.6 + 1.0 / 20000) {
                // treat 1.0 < step <= 1.6 with special care
                stepSizeFactor = Math.Ceiling((stepSizeFactor - 1.0 / 20000) * 5) / 5.0;
                int step = (int)Math.Round((stepSizeFactor * 10 - 10) / 2.0);
                numGridSteps = specialGridStepTable[step];
            }
            else {
                // Subtracting AccuracyFactor keeps a factor like 4.0002 from rounding up to 5.
                stepSizeFactor = Math.Ceiling(stepSizeFactor - AccuracyFactor);
                int step = (int)Math.Round(stepSizeFactor);
                numGridSteps = gridStepTable[step];
            }
            stepSize = stepSizeFactor / numGridSteps * Math.Pow(10, exponent);

            return numGridSteps;
        }

        //                   0, 1, 2, 3, 4, 5, 6, 7, 8, 9,10
        private static readonly int[] gridStepTable = new int[] {4, 5, 4, 6, 4, 5, 6, 7, 4, 3, 5 };
        private static readonly int[] specialGridStepTable = new int[] { 5, 6, 7, 8, 6 }; // 1.0 ... 1.6
    }
}
