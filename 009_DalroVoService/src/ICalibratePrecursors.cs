using System.Collections.Generic;

namespace DalroVoService
{
    public interface ICalibratePrecursors
    {
        double Calibrate(double uncalibratedPrecursorMz, double scanRetentionTimeInMinutes);

        /// <summary>
        /// How often each named calibration was used.
        /// </summary>
        Dictionary<string, int> CalibratorUsage { get; }
    }
}
