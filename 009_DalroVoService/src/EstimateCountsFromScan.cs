/*
 * Estimates the ion counts under a peak by summing the scan's merged measurements over an m/z
 * window around it, for any scan type other than centroided. For centroided scans it returns the
 * given areas' sum or the intensity directly. One overload derives the window from peak areas and
 * height, the other from the resolution. A cursor persists across calls, so each search starts
 * near where the last one stopped.
 */
namespace DalroVoService
{
    public class EstimateCountsFromScan : IEstimateCounts
    {
        readonly BinnedScanData scan;
        readonly MzIntensityData measurements;
        /// <summary>
        /// Position in measurements kept between calls. It is the starting point for the next
        /// window search.
        /// </summary>
        int index;

        public EstimateCountsFromScan(BinnedScanData scan)
        {
            this.scan = scan;
            this.measurements = scan.DriftTimeData.MeasurementsForAllBinsMerged();
        }

        public float EstimateCounts(float mz, float lowArea, float highArea, float intensity)
        {
            if(scan.SpectrumScanDataType != Nonlinear.RawDataReader.Interfaces.ProfiledOrCentroided.Centroided)
            {
                return TotalCountsOverRangeFromArea(mz, lowArea, highArea, intensity);
            }
            return lowArea + highArea;
        }

        public float EstimateCounts(double mz, double intensity, float fullWidthAtHalfMaximumResolution)
        {
            if (scan.SpectrumScanDataType != Nonlinear.RawDataReader.Interfaces.ProfiledOrCentroided.Centroided)
            {
                return TotalCountsOverRangeFromResolution(mz, fullWidthAtHalfMaximumResolution);
            }
            return (float)intensity;
        }

        /// <summary>
        /// Half-width is mz/R on each side. For example, mz 500 and R 20000 give a window from
        /// 499.975 to 500.025.
        /// </summary>
        float TotalCountsOverRangeFromResolution(double mz, float fullWidthAtHalfMaximumResolution)
        {
            var m = (float)mz;

            var w = m / fullWidthAtHalfMaximumResolution;

            var minMz = m - w;
            var maxMz = m + w;

            return this.TotalCountsOverRange(minMz, maxMz);
        }

        /// <summary>
        /// Twice an area over the height gives that side's width. For example, a low area of 10
        /// with intensity 40 starts the window 0.5 below mz.
        /// </summary>
        float TotalCountsOverRangeFromArea(float mz, float lowArea, float highArea, float intensity)
        {
            float minMz = mz - (2 * lowArea / intensity);
            float maxMz = mz + (2 * highArea / intensity);

            return this.TotalCountsOverRange(minMz, maxMz);
        }

        float TotalCountsOverRange(float minMz, float maxMz)
        {
            // Steps back until at or before minMz. Index 0 is never tested, and an index past the
            // end always steps back.
            while (index > 0 && (index >= this.measurements.PeakCount || this.measurements.GetPeakAt(index).Mz > minMz))
            {
                index--;
            }

            // Sums intensities of points with minMz <= Mz < maxMz, and leaves index at the first
            // point at or beyond maxMz for the next call.
            var counts = 0f;

            // Moves forward to the first point at or above minMz, undoing any step back past it.
            while (index < this.measurements.PeakCount && this.measurements.GetPeakAt(index).Mz < minMz)
            {
                index++;
            }

            while (index < this.measurements.PeakCount && this.measurements.GetPeakAt(index).Mz < maxMz)
            {
                counts += this.measurements.GetPeakAt(index).Intensity;
                index++;
            }

            return counts;
        }
    }
}
