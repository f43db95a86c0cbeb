/*
 * Represents drift-time bins whose points are given as indexes into a shared m/z axis.
 * Measurements rebuilds one bin's spectrum, padding each stored point with zero-intensity axis
 * neighbours. MeasurementsForAllBinsMerged returns the full axis, with intensities summed and
 * saturation flags ORed per axis index over all bins. Calibration maps only the shared axis and
 * keeps the same bin objects.
 */
namespace DalroVoService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DtCorrectWrap;
    using WcfRawDataReaderService;

    public class DriftTimeDataFromIndexes : IDriftTimeData
    {
        readonly float[] mzAxis;
        readonly List<IIndexedDriftTimeBin> bins;

        public DriftTimeDataFromIndexes(float[] mzAxis, IEnumerable<IIndexedDriftTimeBin> bins)
        {
            this.mzAxis = mzAxis;
            this.bins = bins.ToList();
        }

        public int NumberOfBins
        {
            get
            {
                return this.bins.Count;
            }
        }

        public Range<float> MzRange
        {
            // Indexes the first element, so the axis must not be empty. The range is taken from
            // the first and last axis values.
            get { return new Range<float>(mzAxis[0], mzAxis.Last()); }
        }

        /// <summary>
        /// Emits each stored index with its intensity and flag, plus zero points at index-1 and
        /// index+1 when those positions are neither stored nor already emitted. Trace for indexes
        /// 5, 6 and 10 on a long axis: the output is 4(0), 5, 6, 7(0), 9(0), 10, 11(0). For indexes
        /// 5 and 7, the point 6 is added only once.
        /// </summary>
        public MzIntensityData Measurements(int binIndex)
        {
            var count = this.bins[binIndex].Intensities.Length;

            if (count == 0)
            {
                return new MzIntensityData(0);
            }

            // Capacity count*3 covers the worst case: every stored point plus both of its
            // neighbours.
            var data = new MzIntensityData(count * 3);
            // Starting curr at -2 makes prev+1 equal -1 for the first point, so left padding is
            // added unless that point is at axis index 0.
            var curr = -2;
            var next = bins[binIndex].MzAxisIndexes[0];

            for (int i = 0; i < count - 1; i++)
            {
                var prev = curr;
                curr = next;
                next = bins[binIndex].MzAxisIndexes[i + 1];

                if (curr - 1 > prev + 1)
                {
                    data.AddPeak(new MzIntensityPair(mzAxis[curr - 1], 0, false));
                }

                data.AddPeak(
                    new MzIntensityPair(
                        mzAxis[curr], 
                        this.bins[binIndex].Intensities[i],
                        ScanFlags.IsSaturated(this.bins[binIndex].Flags[i])));
                if (curr + 1 < next)
                {
                    data.AddPeak(new MzIntensityPair(mzAxis[curr + 1], 0, false));
                }
            }
            // The last stored point, handled outside the loop, gets left padding only when that
            // position was not already added as the previous point's right neighbour. With a
            // single stored point the loop never runs and curr is still -2.
            if (next - 1 > curr + 1)
            {
                data.AddPeak(new MzIntensityPair(mzAxis[next - 1], 0, false));
            }
            data.AddPeak(new MzIntensityPair(
                            mzAxis[next], 
                            this.bins[binIndex].Intensities[count - 1],
                            ScanFlags.IsSaturated(this.bins[binIndex].Flags[count - 1])));
            // Right padding is added only while it stays inside the axis.
            if (next + 1 < mzAxis.Length)
            {
                data.AddPeak(new MzIntensityPair(mzAxis[next + 1], 0, false));
            }

            return data;
        }

        public IDriftTimeData CalibrateMassValues(Func<float, float> massCalibration)
        {
            // The new instance shares the same bin list contents. Only the axis is recomputed.
            return new DriftTimeDataFromIndexes(this.mzAxis.Select(massCalibration).ToArray(), this.bins);
        }

        public MzIntensityData MeasurementsForAllBinsMerged()
        {
            return new MzIntensityData(this.mzAxis, this.IntensitesMergedAcrossDriftTimes(), this.SaturatedMergedAcrossAllDriftBins());
        }

        /// <summary>
        /// The result is as long as the axis, and axis points found in no bin stay 0. An index
        /// present in several bins adds up; for example, 2.0 in one bin and 3.0 in another gives
        /// 5.0.
        /// </summary>
        float[] IntensitesMergedAcrossDriftTimes()
        {
            var mergedIntensities = new float[this.mzAxis.Length];

            foreach (var bin in bins)
            {
                var intensity = bin.Intensities;
                var indexes = bin.MzAxisIndexes;
                for (int i = 0; i < indexes.Length; i++)
                {
                    mergedIntensities[indexes[i]] += intensity[i];
                }
            }

            return mergedIntensities;
        }

        /// <summary>
        /// A merged point is saturated if any bin flags it as saturated at that axis index.
        /// </summary>
        bool[] SaturatedMergedAcrossAllDriftBins()
        {
            var mergedSaturated = new bool[this.mzAxis.Length];

            foreach (var bin in bins)
            {
                var flags = bin.Flags;
                var indexes = bin.MzAxisIndexes;
                for (int i = 0; i < indexes.Length; i++)
                {
                    mergedSaturated[indexes[i]] |= ScanFlags.IsSaturated(flags[i]);
                }
            }

            return mergedSaturated;
        }
    }
}
