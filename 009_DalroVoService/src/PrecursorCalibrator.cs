/*
 * Adapts one fixed m/z calibration to the precursor-calibration interface. The retention time is
 * ignored, and each m/z goes straight to the wrapped calibration.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace DalroVoService
{
    public class PrecursorCalibrator : ICalibratePrecursors
    {
        private readonly IMassLynxMzCalibration underlyingCalibrator;

        public PrecursorCalibrator([NotNull] IMassLynxMzCalibration underlyingCalibrator)
        {
            this.underlyingCalibrator = underlyingCalibrator;
        }

        public double Calibrate( double uncalibratedPrecursorMz, double scanRetentionTimeInMinutes)
        {
            return underlyingCalibrator.Calibrate(uncalibratedPrecursorMz);
        }

        /// <summary>
        /// Returns a new empty dictionary on each read, so no usage is ever counted.
        /// </summary>
        public Dictionary<string, int> CalibratorUsage { get { return new Dictionary<string, int>(); } }
    }
}
