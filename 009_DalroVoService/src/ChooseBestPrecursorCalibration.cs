/*
 * Picks, for each precursor, whichever of several named m/z calibrations lands on the most intense
 * signal. Each call builds an intensity lookup for the scan's retention time and calibrates the
 * m/z with every calibrator. It looks up the intensity at each result and returns the winner's
 * m/z. It also counts how often each name wins.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalroVoService
{
    public class ChooseBestPrecursorCalibration : ICalibratePrecursors
    {
        readonly IIntensityLookupFactory factory;
        readonly System.Tuple<string, IMassLynxMzCalibration>[] underlyingCalibrators;

        /// <summary>
        /// Holds a count for each calibrator name, seeded with zero in the constructor so the
        /// increment in Calibrate never meets a missing key. Calibrators that share a name share
        /// one count.
        /// </summary>
        readonly Dictionary<string, int> calibratorUsage = new Dictionary<string, int>();

        public ChooseBestPrecursorCalibration(IIntensityLookupFactory factory, params System.Tuple<string, IMassLynxMzCalibration>[] underlyingCalibrators)
        {
            this.factory = factory;
            this.underlyingCalibrators = underlyingCalibrators;
            foreach (var calibrator in underlyingCalibrators)
            {
                calibratorUsage[calibrator.Item1] = 0;
            }
        }

        public Dictionary<string, int> CalibratorUsage
        {
            get { return calibratorUsage; }
        }

        public double Calibrate(double uncalibratedPrecursorMz, double scanRetentionTimeInMinutes)
        {
            var intensityLookup = factory.Create(scanRetentionTimeInMinutes);
            var best = underlyingCalibrators.Select(x =>
                                                        {
                                                            var calibratedMz = x.Item2.Calibrate(uncalibratedPrecursorMz);
                                                            var intensity = intensityLookup.Intensity(calibratedMz);
                                                            return new CalibratedMzIntensity(calibratedMz, intensity, x.Item1);
                                                        })
                .Aggregate((a, x) => x.Intensity > a.Intensity ? x : a);

            calibratorUsage[best.CalibratorUsed]++;

            return best.CalibratedMz;
        }

        /// <summary>
        /// Carries a candidate's calibrated m/z, its looked-up intensity and the calibrator name
        /// through the selection.
        /// </summary>
        struct CalibratedMzIntensity
        {
            readonly double calibratedMz;
            readonly double intensity;
            readonly string calibratorUsed;

            public CalibratedMzIntensity(double calibratedMz, double intensity, string calibratorUsed)
            {
                this.calibratedMz = calibratedMz;
                this.intensity = intensity;
                this.calibratorUsed = calibratorUsed;
            }

            public double CalibratedMz
            {
                get { return calibratedMz; }
            }

            public double Intensity
            {
                get { return intensity; }
            }

            public string CalibratorUsed
            {
                get { return calibratorUsed; }
            }
        }
    }
}
