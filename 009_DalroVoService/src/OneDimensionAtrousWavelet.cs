/*
 * Splits a signal into five detail planes plus a final smoothed signal and estimates its noise
 * level from them. CalculateSignalWaveletDecomposition must run before
 * PerformMultiscaleNoiseAssessment, which reads the smoothed signal left in meanSignal. Each level
 * smooths the previous level's output with a five-tap kernel whose taps are 2^j points apart, and
 * stores the difference as plane j. The assessment drops points that stand out on any plane
 * against thresholds scaled from the current noise estimate. It then measures the spread of the
 * remaining residuals and stores that as the new estimate.
 */
namespace DalroVoService
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal class OneDimensionAtrousWavelet
	{
		private const int numberOfWaveletLevels = 5;

		private double[] meanSignal;
		private readonly double[] sourceSignal;
		private readonly double[][] waveletSignals = new double[numberOfWaveletLevels][];
		private readonly double[] waveletPlaneGaussianNoiseFactors = new double[numberOfWaveletLevels];
		private readonly double[] waveletPlaneGaussianNoiseStdDeviation = new double[numberOfWaveletLevels];
		private double waveletPlaneGaussianNoiseMean;

		public OneDimensionAtrousWavelet(IEnumerable<double> inputData)
		{
			this.sourceSignal = inputData.ToArray();

			for (var count = 0; count < numberOfWaveletLevels; count++)
			{
				this.waveletSignals[count] = new double[this.sourceSignal.Length];
			}

			// Starts with a noise estimate of 0, so every plane threshold is 0 until an estimate
			// is set.
			this.SetWaveletPlaneGaussianNoiseFactorsAndInitialiseWaveletNoise();
		}

		private void SetWaveletPlaneGaussianNoiseFactorsAndInitialiseWaveletNoise()
		{
			this.waveletPlaneGaussianNoiseFactors[0] = 0.72343;
			this.waveletPlaneGaussianNoiseFactors[1] = 0.28540;
			this.waveletPlaneGaussianNoiseFactors[2] = 0.177874;
			this.waveletPlaneGaussianNoiseFactors[3] = 0.122226;
			this.waveletPlaneGaussianNoiseFactors[4] = 0.085829;
			
			this.SetWaveletNoiseEstimate(0.0);
			this.WaveletNoiseMean = 0.0;
		}

		public void CalculateSignalWaveletDecomposition()
		{
			this.meanSignal = new double[this.sourceSignal.Length];
			Array.Copy(this.sourceSignal, this.meanSignal, this.sourceSignal.Length);
			for (var j = 0; j < numberOfWaveletLevels; j++)
			{
				// Level j uses a tap spacing of 1 << j: 1, 2, 4, 8, 16.
				var smoothed = OneDimensionAtrousWavelet.ConvolveVector(1 << j, this.meanSignal);
				this.waveletSignals[j] = WaveletVectorArithmetic.Subtract(this.meanSignal, smoothed);
				this.meanSignal = smoothed;
			}
		}

		private static double[] ConvolveVector(int multiplier, double[] input)
		{
			var offsetMinus2 = multiplier * -2;
			var offsetMinus1 = multiplier * -1;
			var offsetPlus1 = multiplier;
			var offsetPlus2 = multiplier * 2;
			// Each side is padded by two tap spacings so the outer taps never index outside
			// workArray; for multiplier 4 the taps sit at -8, -4, 0, +4, +8.
			var padding = 2 * multiplier;

			var workArray = new double[input.Length + (2 * padding)];
			WaveletVectorArithmetic.ReverseCopy(input, padding, padding, workArray, 0);
			Array.Copy(input, 0, workArray, padding, input.Length);
			WaveletVectorArithmetic.ReverseCopy(input, input.Length - 2, padding, workArray, input.Length + padding);

			var output = new double[input.Length];
			for (var index = 0; index < input.Length; index++)
			{
				var paddedIndex = index + padding;
				// The weights 1/16, 1/4, 3/8, 1/4, 1/16 sum to 1, so a constant stretch away from
				// the ends keeps its value.
				output[index] = (workArray[paddedIndex + offsetMinus2] * 0.06250) +
				                (workArray[paddedIndex + offsetMinus1] * 0.25000) +
				                (workArray[paddedIndex] * 0.37500) +
				                (workArray[paddedIndex + offsetPlus1] * 0.25000) +
				                (workArray[paddedIndex + offsetPlus2] * 0.06250);
			}

			return output;
		}

		public double PerformMultiscaleNoiseAssessment()
		{
			var excludedPoints = new int[this.sourceSignal.Length];
			for (var k = 0; k < numberOfWaveletLevels; k++)
			{
				// A point once excluded stays excluded; it is dropped if its coefficient lies
				// outside ±3 times that plane's deviation on any of the five planes.
				for (var i = 0; i < excludedPoints.Length; i++)
				{
					var d = this.waveletSignals[k][i];
					if (excludedPoints[i] == 0)
					{
						if ((d < -3.0 * this.waveletPlaneGaussianNoiseStdDeviation[k])
							|| (d > 3.0 * this.waveletPlaneGaussianNoiseStdDeviation[k]))
						{
							excludedPoints[i] = 1;
						}
					}
				}
			}

			var sumResidual = 0.0;
			var sumSquaredResidual = 0.0;
			var keptPointCount = 0.0;
			for (var index = 0; index < excludedPoints.Length; index++)
			{
				if (excludedPoints[index] == 0)
				{
					sumResidual += this.sourceSignal[index] - this.meanSignal[index];
					sumSquaredResidual += (this.sourceSignal[index] - this.meanSignal[index]) * (this.sourceSignal[index] - this.meanSignal[index]);
					keptPointCount++;
				}
			}

			double noiseEstimate;
			if (keptPointCount <= 1.0)
			{
				// With one kept point or none, the estimate is reported as -1.
				noiseEstimate = -1.0;
			}
			else
			{
				// Sample standard deviation of the residuals: for residuals 1 and 3, n = 2 with
				// sums 4 and 10, giving sqrt((20 − 16) / 2) ≈ 1.414.
				noiseEstimate = Math.Sqrt(((keptPointCount * sumSquaredResidual) - (sumResidual * sumResidual)) / (keptPointCount * (keptPointCount - 1.0)));
			}

			this.SetWaveletNoiseEstimate(noiseEstimate);
			this.WaveletNoiseMean = sumResidual / keptPointCount;
			return noiseEstimate;
		}

		public void SetWaveletNoiseEstimate(double noiseEstimate)
		{
			if (noiseEstimate == 0.0)
			{
				for (var i = 0; i < numberOfWaveletLevels; i++)
				{
					this.waveletPlaneGaussianNoiseStdDeviation[i] = 0.0;
				}
			}
			else
			{
				for (var i = 0; i < numberOfWaveletLevels; i++)
				{
					// Each plane's deviation is the overall estimate scaled by that plane's fixed
					// factor.
					this.waveletPlaneGaussianNoiseStdDeviation[i] = noiseEstimate * this.waveletPlaneGaussianNoiseFactors[i];
				}
			}
		}

		public double GetWaveletNoiseEstimate(int level)
		{
			return this.waveletPlaneGaussianNoiseStdDeviation[level];
		}

		public double WaveletNoiseMean
		{
			get { return this.waveletPlaneGaussianNoiseMean; }
			set { this.waveletPlaneGaussianNoiseMean = value; }
		}

		public double[] Wavelet(int index)
		{
			return this.waveletSignals[index];
		}
	}
}
