/*
 * Stores the peak models of one scan at a fixed retention time. On Add, a model is merged into the
 * last stored model instead of being appended when it has the same m/z or when either one
 * Surrounds the other. Only the last stored model is compared. MergeNoneDippingPeaks later fuses
 * neighbouring peaks that overlap without a deep enough dip between them.
 */
using System;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class PeakModelScan : OrderedPeakModelList
    {
        private readonly TimeSpan retentionTime;

        public PeakModelScan(TimeSpan retentionTime) {
            this.retentionTime = retentionTime;
        }

        public PeakModelScan(TimeSpan retentionTime, int capacity)
            : base(capacity)
        {
            this.retentionTime = retentionTime;
        }

        public TimeSpan RetentionTime {
            get { return retentionTime; }
        }

        public override void Add(PeakModel model) {
            if (ShouldMergeWithLast(model))
                MergeWithLast(model);
            else
                base.Add(model);
        }

        private bool ShouldMergeWithLast(PeakModel model) {
            if (Count == 0)
                return false;
            var last = this[Count-1];
            return last.MZ == model.MZ || last.Surrounds(model) || model.Surrounds(last);
        }

        /// <summary>
        /// The m/z bounds are inclusive. Returns null when no peak falls inside them. On equal
        /// intensities the first peak found is kept, because the comparison is strict.
        /// </summary>
        public PeakModel? HighestPeak(double mzStart, double mzEnd) {
            double maximumIntensity = double.MinValue;
            PeakModel? maximumPeakModel = null;
            foreach (var peakModel in this) {
                if (peakModel.MZ >= mzStart && peakModel.MZ <= mzEnd && peakModel.Intensity > maximumIntensity) {
                    maximumIntensity = peakModel.Intensity;
                    maximumPeakModel = peakModel;
                }
            }
            return maximumPeakModel;
        }

        public PeakModel? HighestPeak() {
            // A lower bound of 0 with double.MaxValue as the upper bound admits every non-negative
            // m/z.
            return HighestPeak(0, double.MaxValue);
        }

        /// <summary>
        /// Checks adjacent pairs whose m/z ranges overlap. The intensity at their equal-area
        /// intersection is divided by factor, and if the result reaches either peak's intensity the
        /// dip is too shallow and the pair is merged. For example, with factor 2 and peaks of 150
        /// and 120, an intersection of 80 gives 40 and no merge, while 260 gives 130 ≥ 120 and a
        /// merge.
        /// </summary>
        public void MergeNoneDippingPeaks(double factor) {
            var mergeIndex = 1;
            while (mergeIndex < Count) {
                var firstPeak = this[mergeIndex - 1];
                var secondPeak = this[mergeIndex];
                var shouldMergePeaks = false;
                if (firstPeak.HigherMZ > secondPeak.LowerMZ) {
                    var equalAreaIntersectionPoint = firstPeak.EqualAreaIntersectionPoint(secondPeak);
                    var testIntensity = equalAreaIntersectionPoint.Intensity / factor;
                    if (testIntensity >= firstPeak.Intensity || testIntensity >= secondPeak.Intensity )
                        shouldMergePeaks = true;
                }
                if (shouldMergePeaks) {
                    MergeWith(mergeIndex-1, secondPeak);
                    // The index is not advanced after a merge, so the merged peak is tested next
                    // against the following peak.
                    RemoveAt(mergeIndex);
                } else {
                    mergeIndex++;
                }
            }
        }
    }
}
