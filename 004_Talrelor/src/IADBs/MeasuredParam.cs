using System;
using System.Linq;

namespace Talrelor.IADBs
{
    public class MeasuredParam
    {
        /// <summary>
        /// The number of valid samples, where each has a weight of 1
        /// </summary>
        private Int32 m_count;

        /// <summary>
        /// The sum of the weights of the valid samples
        /// </summary>
        private Double m_weightedCount;

        /// <summary>
        /// The weighted mean of the values
        /// </summary>
        private Double m_mean;

        /// <summary>
        /// The sum of ((x - mean) * (x - prevMean)) for each sample
        /// </summary>
        private Double m_sumVariance;

        /// <summary>
        /// The minimum of the values
        /// </summary>
        private Double m_min;

        /// <summary>
        /// The maximum of the values
        /// </summary>
        private Double m_max;

        /// <summary>
        /// Resets the value
        /// </summary>
        public void Clear()
        {
            m_count = 0;
            m_weightedCount = 0;
            m_mean = 0;
            m_sumVariance = 0;
            // Extreme start values let any first sample replace them. With no samples, Min returns
            // Double.MaxValue and Max returns Double.MinValue, the most negative double.
            m_min = Double.MaxValue;
            m_max = Double.MinValue;
        }

        /// <summary>
        /// Initializes a MeasuredParam object that sets all values to their defaults.
        /// </summary>
        public MeasuredParam()
        {
            // Fields default to 0, so without Clear a positive-only series would report Min as 0.
            Clear();
        }

        /// <summary>
        /// Initializes a MeasuredParam object with values at their defaults, then calls Add(x)
        /// </summary>
        /// <param name="x">The sample value</param>
        public MeasuredParam(Double x)
        {
            Clear();
            Add(x);
        }

        /// <summary>
        /// Initializes a MeasuredParam object with values at their defaults, then calls Add(x, weight)
        /// </summary>
        /// <param name="x">The sample value</param>
        /// <param name="weight">The weight of this sample</param>
        public MeasuredParam(Double x, Double weight)
        {
            Clear();
            Add(x, weight);
        }

        /// <summary>
        /// Adds a sample value to the MeasuredParam's overall stats
        /// </summary>
        /// <param name="x">The sample value</param>
        public void Add(Double x)
        {
            m_count++;
            m_weightedCount++;
            // A NaN sample fails both comparisons, so it never changes Min or Max.
            if (x < m_min)
                m_min = x;
            if (x > m_max)
                m_max = x;
            // The first sample sets the mean directly, with no variance yet.
            if (m_count == 1)
            {
                m_mean = x;
                m_sumVariance = 0;
            }
            else
            {
                // Running mean and variance update: delta1 is taken against the old mean and
                // delta2 against the new one, so swapping the order breaks the sum. Samples 2 then
                // 4: delta1 = 2, mean becomes 3, delta2 = 1, the sum becomes 2 and Variance is 2 /
                // (2 - 1) = 2.
                Double delta1 = x - m_mean;
                m_mean += delta1 / m_weightedCount;
                Double delta2 = x - m_mean;
                m_sumVariance += delta1 * delta2;
            }
        }

        /// <summary>
        /// Adds a sample value to the MeasuredParam's overall stats
        /// </summary>
        /// <param name="x">The sample value</param>
        /// <param name="weight">The sample's weight</param>
        public void Add(Double x, Double weight)
        {
            m_count++;
            // Count always grows by one per sample, while the weighted count grows by the weight.
            m_weightedCount += weight;
            if (x < m_min)
                m_min = x;
            if (x > m_max)
                m_max = x;
            if (m_count == 1)
            {
                // The first sample's weight does not affect the mean here.
                m_mean = x;
                m_sumVariance = 0;
            }
            else
            {
                Double delta1 = weight * (x - m_mean);
                m_mean += delta1 / m_weightedCount;
                Double delta2 = x - m_mean;
                m_sumVariance += delta1 * delta2;
            }
        }

        /// <summary>
        /// Gets the number of samples recorded
        /// </summary>
        public Int32 Count
        {
            get
            {
                return m_count;
            }
        }

        /// <summary>
        /// Gets the mean from all the samples
        /// </summary>
        public Double Mean
        {
            get
            {
                if (m_count <= 0)
                    return 0d;
                return m_mean;
            }
        }
        /// <summary>
        /// Gets the variance from all the samples
        /// </summary>
        public Double Variance
        {
            get
            {
                if (m_count <= 1)
                    return 0;
                // Divides by the total weight less one, so unweighted samples give the sample
                // variance. It is 0 for fewer than two samples.
                return (m_sumVariance / (m_weightedCount - 1));
            }
        }
        /// <summary>
        /// Gets the standard deviation from all the samples
        /// </summary>
        public Double StandardDeviation
        {
            get
            {
                return Math.Sqrt(Variance);
            }
        }

        /// <summary>
        /// Gets the minimum sample value
        /// </summary>
        public Double Min
        {
            get
            {
                return m_min;
            }
        }

        /// <summary>
        /// Gets the maximum sample value
        /// </summary>
        public Double Max
        {
            get
            {
                return m_max;
            }
        }
    }
}
