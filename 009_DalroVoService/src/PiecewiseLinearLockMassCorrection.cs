/*
 * Builds a retention-time-dependent m/z calibration from a lock-mass reference peak. For each
 * lock-mass scan, AddPoint picks a peak within 0.3 of the expected lock mass and skips
 * non-positive or outlying values. It then stores a knot at that time holding the rolling mean of
 * the last six accepted values. MzCalibrationFunction finds the calibrant m/z at a requested time
 * from the knots and returns a scaling that moves that observed value onto the expected lock mass.
 * Knots are appended in call order and searched as if sorted by time, so AddPoint calls need
 * rising retention times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class PiecewiseLinearLockMassCorrection : ILockMassCorrection
    {
        private readonly List<Knot> knots = new List<Knot>();
        private readonly double lockMassCorrectionMz;
        private readonly OutlierRangeDetection lockMassOutlierDetection;
        private readonly RollingAverageCalculator averageLockMassCalculator;

        /// <summary>
        /// Half-width of the m/z window around the lock mass. It bounds both the peak search and
        /// the outlier detector's range.
        /// </summary>
        private const double maximumMzRange = 0.3;

        public PiecewiseLinearLockMassCorrection(double lockMassCorrectionMz) {
            this.lockMassCorrectionMz = lockMassCorrectionMz;
            lockMassOutlierDetection = new OutlierRangeDetection(
                lockMassCorrectionMz - maximumMzRange,
                lockMassCorrectionMz + maximumMzRange,
                6, 4);
            averageLockMassCalculator = new RollingAverageCalculator(6);
        }

        /// <summary>
        /// Scales by expected/observed lock mass. For example, a lock mass of 556.2771 with a
        /// calibrant of 556.30 gives a factor of about 0.9999588, so 1000.0 maps to about 999.9588.
        /// </summary>
        public Func<float, float> MzCalibrationFunction(TimeSpan retentionTime)
        {
            var calibrantMz = CalibrantMz(retentionTime);
            var factor = lockMassCorrectionMz / calibrantMz;
            return uncalibrated => (float) (factor*uncalibrated);
        }
        
        /// <summary>
        /// With no knots this returns the lock mass itself, which gives a factor of 1. Times before
        /// the first knot or after the last take that knot's value. Otherwise the first knot whose
        /// time is not earlier than retentionTime and the knot before it are passed to
        /// LinearInterpolator in minutes.
        /// </summary>
        private double CalibrantMz(TimeSpan retentionTime)
        {
            if (knots.Count == 0)
                return lockMassCorrectionMz;
            var knotIndex = 0;
            while (knotIndex < knots.Count && knots[knotIndex].Time < retentionTime)
                ++knotIndex;
            if (knotIndex == 0)
                return knots[0].CalibrantMz;
            if (knotIndex >= knots.Count)
                return knots[knots.Count-1].CalibrantMz;
            var earlierKnot = knots[knotIndex-1];
            var laterKnot = knots[knotIndex];
            var interpolator = new LinearInterpolator(earlierKnot.Time.TotalMinutes, earlierKnot.CalibrantMz, laterKnot.Time.TotalMinutes, laterKnot.CalibrantMz);
            return interpolator.Intensity(retentionTime.TotalMinutes);
        }

        public string LockMassDescription {
            get {
                var conversionDetailsMessageBuilder = new ConversionDetailsMessageBuilder();
                conversionDetailsMessageBuilder.Add(0, "Lock mass calibrated");
                conversionDetailsMessageBuilder.AddFormat(1, "Lock mass m/z: {0}", lockMassCorrectionMz);
                return conversionDetailsMessageBuilder.ToString();
            }
        }

        public void AddPoint(IEnumerable<LcmsSample> samples, TimeSpan retentionTime) {
            var knotValue = FindPeakMz(lockMassCorrectionMz, samples);
            // FindPeakMz leaves MZ at double.MinValue when no sample qualifies, so this test skips
            // scans without a lock-mass peak.
            if (knotValue.MZ <= 0)
                return;
            // Rejected values are checked before AddSample, so they never reach the detector or
            // the rolling average.
            if (lockMassOutlierDetection.IsOutlier(knotValue.MZ))
                return;
            lockMassOutlierDetection.AddSample(knotValue.MZ);
            averageLockMassCalculator.AddSample(knotValue.MZ);
            var averageCalibrantMz = averageLockMassCalculator.Average;
            knots.Add(new Knot {
                Time = retentionTime,
                CalibrantMz = averageCalibrantMz
            });
        }

        /// <summary>
        /// Makes two passes over the samples within ±0.3 of the lock mass. The first finds the
        /// highest intensity. The second keeps, among samples above 10% of that intensity, the one
        /// closest to the lock mass. For a lock mass of 556.28, samples at 556.27 (intensity 1000)
        /// and 556.10 (intensity 5000) both pass the 500 cut, and 556.27 wins. The candidates query
        /// is deferred, so the samples are enumerated twice.
        /// </summary>
        private static LcmsSample FindPeakMz(double lockMassCorrectionMz, IEnumerable<LcmsSample> samples) {
            var highestIntensityCandidate = new LcmsSample(double.MinValue, double.MinValue);
            IEnumerable<LcmsSample> candidates = samples.Where(s => Math.Abs(s.MZ- lockMassCorrectionMz) < maximumMzRange);
            foreach (var s in candidates) {
                if (s.Intensity > highestIntensityCandidate.Intensity)
                    highestIntensityCandidate = s;
            }
            var result = new LcmsSample(double.MinValue, double.MinValue);
            foreach (var s in candidates) {
                if (s.Intensity > highestIntensityCandidate.Intensity*0.1 &&  Math.Abs(s.MZ - lockMassCorrectionMz) < Math.Abs( result.MZ - lockMassCorrectionMz))
                    result = s;
            }
            return result;
        }

        private struct Knot
        {
            public TimeSpan Time { get; set; }
            public double CalibrantMz { get; set; }
        }
    }
}
