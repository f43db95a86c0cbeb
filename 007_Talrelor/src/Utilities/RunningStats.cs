/*
 * Keeps the count, minimum, maximum and mean of a stream of values, plus summed second, third and
 * fourth powers of deviations from the mean, without storing the values, so variance, standard
 * deviation, skewness and kurtosis can be read at any point. Push updates every field for each
 * value. Add merges two accumulators built from separate parts of the data into a new one, giving
 * the moments of the combined data.
 */
namespace Talrelor.Utilities
{
    using System;

    /// <summary>
        /// Accumulates running statistics to be calculated on the fly.
        /// http://www.codeproject.com/Articles/31055/Standard-Deviation-without-Keeping-Dataset.aspx
        /// </summary>
        public class RunningStats
        {
            private long _count;
            /// <summary>
            /// _m1 is the running mean; _m2, _m3 and _m4 are sums of deviations from that mean
            /// raised to the second, third and fourth power, not yet divided by the count.
            /// </summary>
            private double _m1;

            private double _m2;

            private double _m3;

            private double _m4;

            /// <summary>
            /// These extremes act as sentinels so the first pushed value replaces both; Min and Max
            /// return zero instead of them while the count is zero.
            /// </summary>
            private double _min = double.MaxValue;
            private double _max = double.MinValue;

            /// <summary>
            /// Initializes a new instance of the RunningStats class.
            /// </summary>
            public RunningStats()
            {
                // Resets to the same empty state the field initializers give.
                this.Clear();
            }

            /// <summary>
            /// Clears the stats
            /// </summary>
            public void Clear()
            {
                this._count = 0;
                this._m1 = this._m2 = this._m3 = this._m4 = 0.0d;
                this._min = double.MaxValue;
                this._max = double.MinValue;
            }

            /// <summary>
            /// Gets the MinValue.
            /// </summary>
            public double Min
            {
                get
                {
                    if (_count <= 0)
                    {
                        return 0.0d;
                    }
                    return _min;
                }
            }

            /// <summary>
            /// Gets the MaxValue.
            /// </summary>
            public double Max
            {
                get
                {
                    if (_count <= 0)
                    {
                        return 0.0d;
                    }
                    return _max;
                }
            }

            /// <summary>
            /// Push the specified value into the statistics.
            /// </summary>
            public void Push(double x)
            {
                if (x < _min)
                {
                    _min = x;
                }
                if (x > _max)
                {
                    _max = x;
                }

                // n1 holds the count before this value, and delta divided by the new count is the
                // amount the mean moves; every moment update is built from these.
                long n1 = this._count;
                this._count++;
                double delta = x - this._m1;
                double deltaByCount = delta / this._count;
                double deltaByCountSquare = deltaByCount * deltaByCount;
                double tmpFactor = (delta * deltaByCount) * n1;

                this._m1 += deltaByCount;
                // _m4 must be updated before _m3, and _m3 before _m2, because each formula reads
                // the lower sums as they stood before this value. Example: pushing 2 then 4 gives
                // mean 3, _m2 = 2 and _m4 = 2, matching deviations of minus one and plus one.
                this._m4 += tmpFactor * deltaByCountSquare * (this._count * this._count - 3 * this._count + 3) +
                            6 * deltaByCountSquare * this._m2 - 4 * deltaByCount * this._m3;

                this._m3 += tmpFactor * deltaByCount * (this._count - 2) - 3 * deltaByCount * this._m2;

                this._m2 += tmpFactor;
            }

            /// <summary>
            /// Gets the Count.
            /// </summary>
            public long Count
            {
                get { return this._count; }
            }

            /// <summary>
            /// Gets the Mean.
            /// </summary>
            public double Mean
            {
                get
                {
                    return this._m1;
                }
            }

            /// <summary>
            /// Gets the Variance.
            /// </summary>
            public double Variance
            {
                get
                {
                    // Sample variance divides by count minus one; with a single value _m2 is zero,
                    // so this is zero over zero and gives NaN.
                    return this._m2 / (this._count - 1);
                }
            }

            /// <summary>
            /// Gets the StandardDeviation.
            /// </summary>
            public double StandardDeviation
            {
                get
                {
                    return Math.Sqrt(this.Variance);
                }
            }

            /// <summary>
            /// Gets the Skewness.
            /// </summary>
            public double Skewness
            {
                get
                {
                    // Population skewness from the raw sums; it is NaN when every pushed value is
                    // equal, because _m2 is then zero.
                    return (Math.Sqrt(this._count) * this._m3) / Math.Pow(this._m2, 1.5);
                }
            }

            /// <summary>
            /// Gets the Kurtosis.
            /// </summary>
            public double Kurtosis
            {
                get
                {
                    // Subtracting 3 gives excess kurtosis, which is zero for a normal
                    // distribution.
                    return (this._count * this._m4) / (this._m2 * this._m2) - 3;
                }
            }

            /// <summary>
            /// Add the two stats together into one statistics collection.
            /// </summary>
            /// <remarks>
            /// Not intended to be repeatedly performed within a loop, as it gets slower as stats collection grows.
            /// </remarks>
            public RunningStats Add(RunningStats a, RunningStats b)
            {
                // Reads only a and b, not this instance, and returns a new object, leaving both
                // inputs unchanged.
                RunningStats combinedStats = new RunningStats();
                combinedStats._count = a._count + b._count;
                combinedStats._min = Math.Min(a._min, b._min);
                combinedStats._max = Math.Max(a._max, b._max);

                // delta is the gap between the two means; each merged moment is the sum of the
                // parts plus correction terms in powers of delta weighted by both counts.
                double delta = b._m1 - a._m1;
                double delta2 = delta * delta;
                double delta3 = delta * delta2;
                double delta4 = delta2 * delta2;

                // A count-weighted mean of the two means; if both inputs are empty this divides
                // zero by zero and gives NaN.
                combinedStats._m1 = (a._count * a._m1 + b._count * b._m1) / combinedStats._count;
                combinedStats._m2 = a._m2 + b._m2 + delta2 * a._count * b._count / combinedStats._count;

                combinedStats._m3 = a._m3 + b._m3 +
                   delta3 * a._count * b._count * (a._count - b._count) / (combinedStats._count * combinedStats._count);
                combinedStats._m3 += 3.0 * delta * (a._count * b._m2 - b._count * a._m2) / combinedStats._count;

                // The cast makes the cubed total count a double, so that product is computed in
                // floating point rather than in long.
                combinedStats._m4 = a._m4 + b._m4 + delta4 * a._count * b._count *
                    (a._count * a._count - a._count * b._count + b._count * b._count) /
                    ((double)combinedStats._count * combinedStats._count * combinedStats._count);
                combinedStats._m4 += 6.0 * delta2 * (a._count * a._count * b._m2 + b._count * b._count * a._m2) / (combinedStats._count * combinedStats._count) +
                    4.0 * delta * (a._count * b._m3 - b._count * a._m3) / combinedStats._count;

                return combinedStats;
            }
        }
}
