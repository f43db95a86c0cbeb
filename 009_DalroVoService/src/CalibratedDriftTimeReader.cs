/*
 * Wraps an uncalibrated drift-time reader. It converts the m/z axis through the given calibration
 * once, at construction, and passes every other call straight through, so scan and bin data stay
 * uncalibrated.
 */
using System.Linq;
using DtCorrectWrap;

namespace DalroVoService
{
    public class CalibratedDriftTimeReader
    {
        readonly IUncalibratedDriftTimeReader uncalibrated;
        readonly float[] calibratedMzAxis;

        public CalibratedDriftTimeReader(IMassLynxMzCalibration calibration, IUncalibratedDriftTimeReader uncalibrated)
        {
            this.uncalibrated = uncalibrated;
            var uncalibratedMzAxis = uncalibrated.UncalibratedMzAxis;
            // The axis is calibrated eagerly, one call per point, so CalibratedMzAxis returns the
            // same cached array on every read.
            calibratedMzAxis = uncalibratedMzAxis.Select(m => (float)calibration.Calibrate(m)).ToArray();
        }

        public float[] CalibratedMzAxis
        {
            get { return calibratedMzAxis; }
        }

        public int DriftTimeBinCount
        {
            get { return uncalibrated.DriftTimeBinCount; }
        }

        public int ScanCount
        {
            get { return uncalibrated.ScanCount; }
        }

        public IIndexedDriftTimeBin ReadSpectrum(int scanIndex, int driftTimeBinIndex)
        {
            return uncalibrated.ReadSpectrum(scanIndex, driftTimeBinIndex);
        }

        public double RetentionTimeInMinutes(int scanIndex)
        {
            return uncalibrated.RetentionTimeInMinutes(scanIndex);
        }
    }
}
