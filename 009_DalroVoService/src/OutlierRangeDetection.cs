/*
 * Keeps a band of mean ± multiplier × standard deviation over the samples seen and flags values
 * outside it. The initial bounds hold until minimumSampleSize samples arrive; after that, every
 * AddSample recomputes both bounds from running decimal sums.
 */
using System;

namespace DalroVoService
{
	public class OutlierRangeDetection
	{
		private readonly int minimumSampleSize;
		private readonly int standardDeviationMultipler;

		private decimal sumOfLockMassMz;
		private decimal sumOfLockMassMzSquared;
		private int sampleCount;
		
		public OutlierRangeDetection(
			double initialMinimum,
			double initialMaximum,
			int minimumSampleSize,
			int standardDeviationMultipler)
		{
			this.minimumSampleSize = minimumSampleSize;
			this.standardDeviationMultipler = standardDeviationMultipler;
			this.Minimum = initialMinimum;
			this.Maximum = initialMaximum;
		}

		public double Maximum { get; private set; }

		public double Minimum { get; private set; }

		public void AddSample(double sample)
		{
			this.sumOfLockMassMz += (decimal)sample;
			this.sumOfLockMassMzSquared += (decimal)(sample * sample);
			this.sampleCount++;
			if (this.sampleCount >= this.minimumSampleSize)
			{
				// With samples 1, 2, 3 and multiplier 2: the sums are 6 and 14 and the variance is
				// (14 − 12) / 2 = 1, so the band is 2 ± 2, from 0 to 4.
				var standardDeviation = Math.Sqrt((double)((this.sumOfLockMassMzSquared - ((this.sumOfLockMassMz * this.sumOfLockMassMz) / this.sampleCount)) / (this.sampleCount - 1))) * this.standardDeviationMultipler;
				var average = (double)(this.sumOfLockMassMz / this.sampleCount);

				this.Maximum = average + standardDeviation;
				this.Minimum = average - standardDeviation;
			}
		}

		public bool IsOutlier(double value)
		{
			// Values equal to either bound are not outliers.
			return value > this.Maximum || value < this.Minimum;
		}
	}
}
