/*
 * Denoises intensities with a five-level à trous wavelet decomposition. Values are square-rooted
 * first, and series shorter than 33 points are mirror-padded up to that length. The noise level is
 * estimated from the data and refined iteratively with the wavelet's multiscale assessment. Each
 * level's coefficients below the threshold are zeroed before the levels are summed. Positive runs
 * of three points or fewer can then be cleared. The wavelet and the noise estimate are instance
 * fields rebuilt on each call, so calls on one instance overwrite each other's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalroVoService
{
    public class SignalNoiseFilter
    {
        /// <summary>
        /// Current noise estimate. Refinement rewrites it, and it is then handed to the wavelet.
        /// </summary>
        private double noiseEstimate;
        private const int waveletLevels = 5;
        private OneDimensionAtrousWavelet atrousWavelet;
        private readonly double sigma;
        private readonly bool removeSingletonPeaks;

        public SignalNoiseFilter ( double sigma, bool removeSingletonPeaks)
        {
            this.sigma = sigma;
            this.removeSingletonPeaks = removeSingletonPeaks;
        }

        public double[] FilterDataSet(IEnumerable<float> inputValues)
        {
            // Negative inputs become NaN. Values returned unfiltered are square-rooted too.
            double[] inputDataArray = inputValues.Select(v=> Math.Sqrt(v)).ToArray();

            int minimumDataLength = MinimumDataLength();
            if (inputDataArray.Length < 3) // data too short to filter
            {
                return inputDataArray;
            }
            double[] filteredTrace;
            if (inputDataArray.Length < minimumDataLength)
            {
                filteredTrace = FilterPaddedData(inputDataArray, minimumDataLength);
            }
            else
            {
                filteredTrace = FilterDataSetUnchecked(inputDataArray);
            }
            if (removeSingletonPeaks)
            {
                RemoveSingletonPeaks(filteredTrace);
            }
            return filteredTrace;
        }

        /// <summary>
        /// 2^5 + 1 = 33 points.
        /// </summary>
        public static int MinimumDataLength()
        {
            return (int)Math.Pow(2, waveletLevels) + 1;
        }

        /// <summary>
        /// Pads by repeating the series and then a reversed copy without its end points, so the
        /// data reflects at each end without duplicating the turning value. [a,b,c,d] becomes
        /// a,b,c,d,c,b,a,b,c,d,… until at least 33 values, possibly more. Only the first
        /// intensities.Count filtered values are returned. At least three points are guaranteed by
        /// FilterDataSet.
        /// </summary>
        private double[] FilterPaddedData(IList<double> intensities, int minimumDataLength)
        {
            var paddedIntensities = new List<double>(minimumDataLength);
            var reversedIntensites = new List<double>(intensities);
            reversedIntensites.Reverse();
            reversedIntensites.RemoveAt(0);
            reversedIntensites.RemoveAt(reversedIntensites.Count - 1);
            while (paddedIntensities.Count < minimumDataLength)
            {
                paddedIntensities.AddRange(intensities);
                if (paddedIntensities.Count < minimumDataLength)
                {
                    paddedIntensities.AddRange(reversedIntensites);
                }
            }
            double[] filteredTrace = FilterDataSetUnchecked(paddedIntensities.ToArray());
            var returnedTrace = new double[intensities.Count];
            Array.Copy(filteredTrace, returnedTrace, intensities.Count);
            return returnedTrace;
        }

        /// <summary>
        /// The decomposition must exist before AutomaticNoiseEstimate, because refinement calls
        /// PerformMultiscaleNoiseAssessment on it. Filter then uses the thresholds this sets.
        /// </summary>
        private double[] FilterDataSetUnchecked(double[] intensities)
        {
            atrousWavelet = new OneDimensionAtrousWavelet(intensities);
            atrousWavelet.CalculateSignalWaveletDecomposition();
            AutomaticNoiseEstimate(intensities);
            return Filter(intensities.Length);
        }

        private static void RemoveSingletonPeaks(double[] filteredTrace)
        {
            int position = 0;
            while (position < filteredTrace.Length && filteredTrace[position] > 0) // skip first peak (we assume it is in the baseline)
            {
                position++;
            }
            filteredTrace[filteredTrace.Length - 1] = 0; // eliminate last peak (we assume it starts the baseline)

            while (position < filteredTrace.Length)
            {
                if (filteredTrace[position] > 0)
                {
                    // The last element is already zero, so this scan always stops inside the
                    // array. peakEnd ends one past the first zero, so the run length is peakEnd -
                    // position - 1. For [0,5,6,0,…] at position 1, peakEnd ends at 4 and the
                    // length is 2, so both points are cleared.
                    int peakEnd = position;
                    while (filteredTrace[peakEnd++] > 0) ;
                    if (peakEnd - position - 1 <= 3)
                    {
                        for (var rangePosition = position;
                             rangePosition < peakEnd - 1;
                             rangePosition++)
                        {
                            filteredTrace[rangePosition] = 0;
                        }
                    }
                    position = peakEnd - 1;
                }
                position++;
            }
        }

        /// <summary>
        /// Sums the thresholded coefficients from Wavelet(level) for each of the five levels into
        /// one array of signal length.
        /// </summary>
        private double[] Filter(int signalLength)
        {
            double[] filtered = new double[signalLength];
            for (int level = 0; level < waveletLevels; level++)
                WaveletVectorArithmetic.AddTo(FilterCoefficients(level), filtered);
            return filtered;
        }

        private double[] FilterCoefficients(int level)
        {
            var coefficients = atrousWavelet.Wavelet(level).ToArray();
            // WaveletNoiseMean is set to 0 after estimation, so the threshold is sigma times that
            // level's noise. With sigma 3 and level noise 2, coefficients below 6 are zeroed,
            // negatives included.
            var threshold = atrousWavelet.WaveletNoiseMean + sigma * atrousWavelet.GetWaveletNoiseEstimate(level);
            for (var i=0; i<coefficients.Length; i++)
            {
                if (coefficients[i] < threshold)
                    coefficients[i] = 0;
            }
            return coefficients;
        }

        /// <summary>
        /// This method sets up the automatic noise estimation. Initially, a noise estimate for
        /// the signal is made under the assumption that the signal wavelet coefficients are predominantly
        /// massive compared to the noise coefficients. An iterative noise estimation method is then
        /// invoked. This iterative method makes revised noise estimates on the basis of the previously assessed
        /// data as signal or noise.
        /// </summary>
        private void AutomaticNoiseEstimate(double[] inputData)
        {
            EstimateDataNoise(inputData);
            atrousWavelet.SetWaveletNoiseEstimate(NoiseEstimate);
            atrousWavelet.WaveletNoiseMean = 0;
        }

        /// <summary>
        /// Noise is measured on the high-frequency remainder, the input minus a blurred copy. That
        /// starting estimate is then refined.
        /// </summary>
        private void EstimateDataNoise(double[] inputData)
        {
            double[] smoothed = WaveletVectorArithmetic.Blur(inputData);
            double[] base_data = WaveletVectorArithmetic.Subtract(inputData, smoothed);
            SetNoiseProperties(CalculateNoiseStdDeviation(base_data));
            RefineNoiseEstimate();
        }

        private void SetNoiseProperties(double signalNoiseEstimate)
        {
            NoiseEstimate = signalNoiseEstimate;
        }

        /// <summary>
        /// This method estimates the overall noise present in a data set
        /// and returns this noise estimate. It assumes that a large
        /// proportion of the data consists of noise (e.g. baseline data
        /// in the case of spectral data).
        /// </summary>
        public static double CalculateNoiseStdDeviation(double[] inputData)
        {
            double total = 0, sumSquared = 0, n = 0;
            for (int i = 0; i < inputData.Length; i++)
            {
                double value = inputData[i];
                total += value;
                sumSquared += value * value;
                n++;
            }
            double mean = total / n;
            // Sample standard deviation from n·Σx² − (Σx)² over n(n−1). For 1, 2, 3: (42 − 36)/6 =
            // 1, so σ = 1. The second pass keeps only values strictly inside mean ± 3σ. With fewer
            // than two counted values the result is NaN.
            double sigma = Math.Sqrt((n * sumSquared - total * total) / (n * (n - 1)));
            double low = mean - 3 * sigma;
            double high = mean + 3 * sigma;
            // now recalculate sigma excluding values outside 3 std devs
            total = 0; sumSquared = 0; n = 0;
            for (int i = 0; i < inputData.Length; i++)
            {
                double value = inputData[i];
                if (value > low && value < high)
                {
                    total += value;
                    sumSquared += value * value;
                    n++;
                }
            }
            sigma = Math.Sqrt((n * sumSquared - total * total) / (n * (n - 1)));
            return sigma;
        }

        /// <summary>
        /// This method iteratively refines an initial a priori noise estimate by, on each
        /// iteration, assessing the current noise  and signal in the data on a multi-scale
        /// basis and using this information to make an improved noise estimation.
        /// </summary>
        private void RefineNoiseEstimate()
        {
            // Bounds are 0.6× and 1× the starting estimate, with at most 30 iterations. Only the
            // first two iterations update the kept estimate. The loop stops below the lower bound,
            // above 1.5× the upper bound, at under 1% relative change, or on an exact two-value
            // cycle. For example, a start of 10 followed by 8 and then 8.05 changes by 0.62% and
            // settles at 8.05.
            double lower_limit = CalculateFixedTolerance();
            double upper_limit = NoiseEstimate;
            double noise_est = upper_limit;
            double est_snapshot = upper_limit;
            atrousWavelet.SetWaveletNoiseEstimate(noise_est);
            // Slot 0 holds the start; each iteration writes its result at snapshot_count + 1.
            double[] est_snapshots = new double[31];
            int snapshot_count = 0;
            est_snapshots[snapshot_count] = noise_est;
            bool keepOn = true;
            while (keepOn & (snapshot_count < 30))
            {
                double old = noise_est;
                noise_est = atrousWavelet.PerformMultiscaleNoiseAssessment();
                if (snapshot_count <= 1)
                {
                    if (noise_est > lower_limit && noise_est < upper_limit)
                    {
                        est_snapshot = noise_est;
                        SetNoiseProperties(est_snapshot);
                    }
                    else if (noise_est > upper_limit)
                    {
                        SetNoiseProperties(est_snapshot);
                    }
                    else
                    {
                        SetNoiseProperties(lower_limit);
                    }
                }
                est_snapshots[snapshot_count + 1] = noise_est;
                if (noise_est < lower_limit)
                {
                    SetNoiseProperties(lower_limit);
                    keepOn = false;
                }
                else if (noise_est > upper_limit * 1.5)
                {
                    SetNoiseProperties(est_snapshot);
                    keepOn = false;
                }
                else if ((Math.Abs(old - noise_est) / noise_est) < .01)
                {
                    SetNoiseProperties(Math.Min(est_snapshot, noise_est));
                    keepOn = false;
                }
                else if ((snapshot_count >= 3) && (est_snapshots[snapshot_count] == est_snapshots[snapshot_count - 2]) && (est_snapshots[snapshot_count - 1] == est_snapshots[snapshot_count - 3]))
                {
                    SetNoiseProperties(Math.Min(est_snapshot, (old + noise_est) / 2));
                    keepOn = false;
                }
                snapshot_count++;
            }
        }

        /// <summary>
        /// Called before refinement changes NoiseEstimate, so this is 60% of the starting estimate.
        /// </summary>
        private double CalculateFixedTolerance()
        {
            return 0.6 * NoiseEstimate;
        }

        /// <summary>
        /// Plain stored value. FilterDataSet recomputes it on each call, so a value set from
        /// outside is overwritten.
        /// </summary>
        public double NoiseEstimate
        {
            get
            {
                return noiseEstimate;
            }
            set
            {
                noiseEstimate = value;
            }
        }
    }
}
