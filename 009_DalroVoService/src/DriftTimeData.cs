/*
 * Wraps a single m/z-intensity data set as drift-time data with exactly one bin. Every bin query
 * returns the same stored measurements whatever the index. Mass calibration builds a new instance
 * with mapped masses and copied intensities and flags, leaving this one unchanged.
 */
namespace DalroVoService
{
    using System;
    using System.Linq;
    using Nonlinear.RawDataReader.Interfaces;
    using WcfRawDataReaderService;

    public class DriftTimeData : IDriftTimeData
    {
        readonly MzIntensityData measurements;
       
        public DriftTimeData(float[] mzValues, float[] intensities, bool[] saturated) : this(new MzIntensityData(mzValues, intensities, saturated))
        {
        }

        public DriftTimeData(MzIntensityData measurements)
        {
            this.measurements = measurements;
        }

        public int NumberOfBins
        {
            get
            {
                return 1;
            }
        }

        public Range<float> MzRange
        {
            get { return measurements.MzRange; }
        }

        /// <summary>
        /// binIndex is not used, so any index, including one outside 0..NumberOfBins-1, returns the
        /// single stored data set.
        /// </summary>
        public MzIntensityData Measurements(int binIndex)
        {
            return measurements;
        }

        /// <summary>
        /// Each mass is passed through massCalibration in order. Intensities and saturation flags
        /// are copied unchanged, so peaks keep their positions.
        /// </summary>
        public IDriftTimeData CalibrateMassValues(Func<float, float> massCalibration)
        {
            return new DriftTimeData(
                measurements.Masses.Select(massCalibration).ToArray(), 
                measurements.Intensities.ToArray(),
                measurements.Saturated.ToArray());
        }

        public MzIntensityData MeasurementsForAllBinsMerged()
        {
            return measurements;
        }
    }
}
