namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Grid lines for a log axis: major lines lie on powers of ten spaced by a step in exponents.
    /// </summary>
    public class QModelGridLinesLogarithmic : QModelGridLines
    {
        /// <summary>
        /// The maximum positive factor for the steps of the logarithmic grid based on the stability requirements
        /// of LONG datatype. If type was in the double format, this value could have been much higher.
        /// </summary>
        private const int MaxExpFactor = 8;

        /// <summary>
        /// Number of minor gridsteps that show up between integer exponents (including start and end point) when the
        /// difference in exponent differences is around 8 and the grid lines are distributed on the integers;
        /// </summary>
        private const int NumMinorGridSteps = 5;

        /// <summary>
        /// Ratio of the minor step to the major step for log scales. 0.2 -> 5 divisions
        /// </summary>
        private const double MinorStepSize = 0.2;

        private double stepSize;

        public QModelGridLinesLogarithmic(IQModelAxis axis)
            : base(axis)
        {}

        public override void Invalidate()
        {
            base.Invalidate();
            // Clearing the stored step makes the next Calculate choose a fresh one.
            stepSize = 0;
        }

        public override void Calculate(double min, double max)
        {
            base.Calculate(min, max);

            lock (sync)
            {
                // Make sure the range is larger than a fraction of the largest value
                double range = max - min;
                // Cope with the very weird case where min and max are both FLT_MAX
                range = range.Bounded(0.0, float.MaxValue);
                double minRange = CalculateMinimumRange(min, max);
                if (range < minRange)
                {
                    range = minRange;
                    double center = (min + max) / 2.0;
                    min = center - range / 2.0;
                    max = center + range / 2.0;
                }

                // Non-positive limits give NaN or negative infinity here; an infinite result is
                // replaced by exponent 0 or 1 below.
                double minExp = System.Math.Log10(min);
                double maxExp = System.Math.Log10(max);

                // Snap the extents to the appropriately bounding integer exponents of 10
                // Use floor so that decimals resolve to the previous integer exponent of 10.
                double loExp = System.Math.Floor(minExp);
                double hiExp = System.Math.Ceiling(maxExp);

                // See if we have gotten an infinite value
                if (double.IsInfinity(loExp))
                {
                    loExp = 0;
                }
                if (double.IsInfinity(hiExp))
                {
                    hiExp = 1;
                }

                // Now we calculate the steps based on the difference in integer exponents of the axis extents.
                double expDiff = (hiExp - loExp);
                int majorGridSteps = 0;

                // If no step size is stored, or the stored one yields no lines or more than Major holds
                // with the two extra end lines, compute a new step size.
                if (stepSize == 0.0)
                {
                    majorGridSteps = ComputeNumGridSteps(loExp, hiExp, out stepSize);
                }
                else
                {
                    majorGridSteps = (int)(expDiff / stepSize);
                    if (majorGridSteps > MaximumMajorLines - 2 || majorGridSteps < 1)
                    {
                        majorGridSteps = ComputeNumGridSteps(loExp, hiExp, out stepSize);
                    }
                }

                if (majorGridSteps > 0)
                {
                    majorLinesCount = majorGridSteps + 2;
                    minorLinesCount = majorLinesCount * (NumMinorGridSteps - 1);
                    double iExp = System.Math.Floor(loExp / stepSize) * stepSize;
                    double curMajor = System.Math.Pow(10, iExp);
                    for (int n = 0; n < majorLinesCount; ++n)
                    {
                        Major[n] = (float)curMajor;
                        curMajor = System.Math.Pow(10, iExp + (n + 1) * stepSize);

                        for (int m = 1; m < NumMinorGridSteps; ++m)
                        {
                            int index = n * (NumMinorGridSteps - 1) + (m - 1);
                            // Below one decade per step the minor lines are spread evenly between
                            // neighbouring majors; otherwise they are fractions 0.2..0.8 of the
                            // next major.
                            if (System.Math.Abs(stepSize) < 1)
                            {
                                Minor[index] = Major[n] + (float)(m * MinorStepSize * (curMajor - Major[n]));
                            }
                            else
                            {
                                Minor[index] = (float)(m * MinorStepSize * curMajor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Up to 8 decades, the decade count indexes the table directly; e.g. 4 decades give 4
        /// steps of 1. Wider spans are rounded up to a multiple of a small prime factor.
        /// </summary>
        private static int ComputeNumGridSteps(double minExp, double maxExp, out double stepSize)
        {
            double dExp = maxExp - minExp;

            double dAbsExp = System.Math.Abs(dExp);
            int gridStepTableIndex = 0;

            if (dAbsExp <= MaxExpFactor)
            {
                gridStepTableIndex = (int)dAbsExp;
            }
            else
            {
                double dExpGranularity = 0;
                int prime = (int)GetLargestPrimeFactor((long)dAbsExp, MaxExpFactor);
                while (prime > MaxExpFactor)
                {
                    prime = (int)GetLargestPrimeFactor(prime + 1, MaxExpFactor);
                }
                dExpGranularity = prime;
                dAbsExp = (int)System.Math.Ceiling(dAbsExp / dExpGranularity) * dExpGranularity;
                gridStepTableIndex = prime;
            }

            int numSteps = gridStepTable[gridStepTableIndex];

            stepSize = dAbsExp / numSteps;

            return (numSteps);
        }

        /// <summary>
        /// Returns the largest prime factor, testing odd divisors only up to max; an input of 1
        /// returns -1.
        /// </summary>
        private static long GetLargestPrimeFactor(long n, long max = long.MaxValue)
        {
            long lf = -1;

            // Remove the even factors
            while (n % 2 == 0)
            {
                lf = 2;
                n >>= 1;
            }

            // Now test all odd numbers up to the square root of whatever remains
            for (int j = 3; (j <= max) && (j <= System.Math.Sqrt(n)); j += 2)
            {
                while (n % j == 0)
                {
                    lf = j;
                    n /= j;
                }
            }

            // If no odd factors then return the original number which must itself be prime
            if (n > 2)
            {
                lf = n;
            }

            return (lf);
        }

        //                    0, 1, 2, 3, 4, 5, 6, 7, 8, 9,10
        private static readonly int[] gridStepTable = new int[] { 4, 5, 4, 6, 4, 5, 6, 7, 8, 3, 5 };
        private static readonly int[] specialGridStepTable = new int[] { 5, 4, 8, 6, 8 };
    }
}
