/*
 * Holds a run as a list of scans, each with its own retention time and peak models, and answers
 * tile queries over it. ClosestIndex assumes the scans are in rising retention time.
 * MaximumPeakInArea, TotalArea and PeakCount combine each scan's HighestPeak, TotalArea and Count,
 * either over a range of scans or over all of them. As a tile the run spans the whole list:
 * StartTraceIndex is 0 and EndTraceIndex is Count, exclusive.
 */
using System;
using System.Collections.Generic;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class PeakModelRun : List<PeakModelScan>, IPeakModelTile
    {
        public PeakModelRun() {}

        public PeakModelRun(int capacity) : base(capacity) { }

        public IEnumerable<TimeSpan> RetentionTimes {
            get {
                foreach (var peakModelScan in this)
                    yield return peakModelScan.RetentionTime;
            }
        }
        
        /// <summary>
        /// Walks forward while the distance to the target keeps shrinking and returns the index
        /// just before the first increase, so scans must be in ascending time. For scans at 1, 2
        /// and 3 s and a target of 2.4 s, the differences are 1.4, 0.4 and 0.6, so it returns 1.
        /// Equal distances keep the walk going because the test is strict. An empty run returns -1.
        /// </summary>
        public int ClosestIndex(TimeSpan retentionTime) {
            double minimumTimeDifferenceInSeconds = double.MaxValue;
            for (var i = 0; i < Count; i++) {
                var timeDifferenceInSeconds = Math.Abs(retentionTime.TotalSeconds - this[i].RetentionTime.TotalSeconds);
                if (timeDifferenceInSeconds > minimumTimeDifferenceInSeconds)
                    return i - 1;
                minimumTimeDifferenceInSeconds = timeDifferenceInSeconds;
            }
            return Count - 1;
        }

        /// <summary>
        /// traceIndexEnd is exclusive. The result stays double.MinValue when no scan in the range
        /// has a peak inside the m/z bounds.
        /// </summary>
        public double MaximumPeakInArea(double mzStart, double mzEnd, int traceIndexStart, int traceIndexEnd) {
            double maximumIntensity = double.MinValue;
            for (var traceIndex = traceIndexStart; traceIndex < traceIndexEnd; traceIndex++) {
                var maximumPeakModel = this[traceIndex].HighestPeak(mzStart, mzEnd);
                if (maximumPeakModel != null && maximumPeakModel.Value.Intensity > maximumIntensity)
                    maximumIntensity = maximumPeakModel.Value.Intensity;
            }
            return maximumIntensity;
        }

        public double TotalArea() {
            double area = 0;
            foreach (var peakModelScan in this)
                area += peakModelScan.TotalArea();
            return area;
        }

        #region IPeakModelTile implementation

        public int StartTraceIndex {
            get { return 0; }
        }

        public int EndTraceIndex {
            get { return Count; }
        }

        /// <summary>
        /// Indexes Count-1, so on an empty run the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public PeakModelScan LastTrace {
            get { return this[Count-1]; }
        }

        public IEnumerable<PeakModel> Spectrum(int traceIndex) {
            return this[traceIndex];
        }

        public int PeakCount() {
            int peakCount = 0;
            foreach (var peakModelScan in this)
                peakCount += peakModelScan.Count;
            return peakCount;
        }

        #endregion
    }
}
