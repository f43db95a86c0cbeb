/*
 * Applies dead-time correction to a peak list. Each peak's ion count is estimated, the whole set
 * is passed to the correction, and the ratio of corrected to estimated counts then scales that
 * peak's intensity (and, for MS, its areas). ProcessMS works on float arrays with lower and higher
 * areas and rebuilds intensity from the scaled area and the resolution. ProcessMsms works on
 * double masses and intensities and scales the intensities directly. Both write into their input
 * arrays and sort by mass afterwards when masses are not in ascending order.
 */
namespace DalroVoService
{
    using System;
    using System.Linq;
    using DtCorrectWrap;
    using Nonlinear.RawDataReader.Interfaces;
    using WcfRawDataReaderService;

    public class DoDeadTimeCorrection : IDeadTimeCorrectionProcessor
    {
        readonly IDeadTimeCorrection correction;
        readonly IEstimateCounts countsEstimator;
        /// <summary>
        /// Resolution R, used as mass divided by peak width: ProcessMS divides area by the width
        /// mz/R to get a height, and the estimator uses it to size the counting window.
        /// </summary>
        readonly float fullWidthAtHalfMaximumResolution;

        public DoDeadTimeCorrection(IDeadTimeCorrection correction, IEstimateCounts countsEstimator, float fullWidthAtHalfMaximumResolution)
        {
            this.correction = correction;
            this.countsEstimator = countsEstimator;
            this.fullWidthAtHalfMaximumResolution = fullWidthAtHalfMaximumResolution;
        }

        /// <summary>
        /// lowerAreas and higherAreas must have the same length, or an InvalidOperationException is
        /// thrown. masses and intensities must be at least that long because they are indexed by
        /// the same i.
        /// </summary>
        public RemoteSideProcessedMSScan ProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas, float[] higherAreas, TimeSpan retentionTime)
        {
            // codes starts as null and is passed by ref to CorrectPeaks. Nothing here reads it
            // afterwards.
            bool[] codes = null;

            if (lowerAreas.Length != higherAreas.Length)
            {
                throw new InvalidOperationException("upper and lower areas do not match");
            }

            var totalCounts = new float[lowerAreas.Length];
            var originalCounts = new float[lowerAreas.Length];

            // Each estimate is stored twice. totalCounts is the array passed to CorrectPeaks,
            // while originalCounts is the unchanged reference the per-peak ratio is taken against.
            for (int i = 0; i < lowerAreas.Length; i++)
            {
                var estimatedCounts = this.countsEstimator.EstimateCounts(masses[i], lowerAreas[i], higherAreas[i], intensities[i]);
                totalCounts[i] = estimatedCounts;
                originalCounts[i] = estimatedCounts;
            }

            this.correction.CorrectPeaks(masses, totalCounts, ref codes);

            for (int i = 0; i < lowerAreas.Length; i++)
            {
                // A peak whose estimate is zero or negative keeps multiplier 1, avoiding a
                // division by zero. Example: an estimate of 100 corrected to 125 gives 1.25, so
                // areas of 40 and 40 become a total of 100.
                var multiplier = originalCounts[i] > 0 ? totalCounts[i] / originalCounts[i] : 1;

                var newArea = (lowerAreas[i] + higherAreas[i]) * multiplier;

                // Height is the area over the width mz/R. For example, area 100, R 20000 and mz
                // 500 give a width of 0.025 and an intensity of 4000.
                intensities[i] = newArea * this.fullWidthAtHalfMaximumResolution / masses[i];
                // The new area is split evenly, so the low and high halves are always equal after
                // this step, whatever their ratio before.
                lowerAreas[i] = newArea / 2;
                higherAreas[i] = newArea / 2;
            }

            // Order is checked only after correction. When a sort is needed, it reorders all five
            // arrays together so each index still describes one peak.
            if (MassesAreOutOfOrder(masses))
            {
                PeakDataSorter.SortMsPeakData(ref masses, ref intensities, ref saturated, ref lowerAreas, ref higherAreas);
            }

            return new RemoteSideProcessedMSScan
            {
                Masses = masses, 
                Intensities = intensities, 
                Saturated = saturated, 
                HigherAreas = higherAreas, 
                LowerAreas = lowerAreas, 
                RetentionTime = retentionTime
            };
        }

        /// <summary>
        /// Here totalCounts is the array handed to CorrectPeaks, so it holds the corrected
        /// values, and originalCounts keeps the uncorrected estimate.
        /// </summary>
        public RemoteSideProcessedMsmsScan ProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber, double precursorMZ)
        {
            // As in ProcessMS, codes is only an out slot for CorrectPeaks.
            bool[] codes = null;

            var totalCounts = new float[intensities.Length];
            var originalCounts = new float[intensities.Length];
            // CorrectPeaks and the sorter take float masses, so a float copy is made. The masses
            // returned are converted back from this copy and carry only float precision.
            var tempMasses = new float[intensities.Length];

            for (int i = 0; i < intensities.Length; i++)
            {
                tempMasses[i] = (float)masses[i];
                // This overload takes the resolution instead of areas. For profile data, the
                // estimator uses only mass and resolution; for centroided data, it returns the
                // intensity itself.
                var estimatedCounts = this.countsEstimator.EstimateCounts(masses[i], intensities[i], this.fullWidthAtHalfMaximumResolution);
                totalCounts[i] = estimatedCounts;
                originalCounts[i] = estimatedCounts;
            }
            
            this.correction.CorrectPeaks(tempMasses, totalCounts, ref codes);
            
            for (int i = 0; i < intensities.Length; i++)
            {
                // Same guard as in ProcessMS. For example, an estimate of 80 corrected to 100
                // raises the intensity by 1.25 times.
                var multiplier = originalCounts[i] > 0 ? totalCounts[i] / originalCounts[i] : 1;
                intensities[i] = intensities[i] * multiplier;
            }

            // Only tempMasses and intensities are reordered together. The double masses argument
            // is left as passed in and is not read again.
            if (MassesAreOutOfOrder(tempMasses))
            {
                PeakDataSorter.SortMsmsPeakData(ref tempMasses, ref intensities);
            }
            
            return new RemoteSideProcessedMsmsScan
            {
                Masses = tempMasses.Select(v => (double)v).ToArray(),
                Intensities = intensities,
                RetentionTime = retentionTime,
                ScanNumber = scanNumber,
                PrecursorMz = precursorMZ
            };
        }
        /// <summary>
        /// Returns true at the first position holding a smaller value than the one before it. Equal
        /// neighbours count as ordered, and arrays of length 0 or 1 are never out of order.
        /// </summary>
        static bool MassesAreOutOfOrder(float[] masses)
        {
            for (int mzInd = 1; mzInd < masses.Length; mzInd++)
            {
                if (masses[mzInd] < masses[mzInd - 1])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
