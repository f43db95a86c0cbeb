/*
 * Turns one filtered profile trace into a PeakModelScan. Each point is fed in order to a chain of
 * turning-point searchers, where each LookAtPoint returns the searcher for the next point, and the
 * scan is handed to the first searcher. Masses must not decrease, and the masses and intensities
 * of points after the first must be finite; otherwise InvalidOperationException reports the scan's
 * time in minutes.
 */
using System;
using System.Globalization;

namespace DalroVoService
{
    public sealed class PeakModelTraceBuilderFromProfileData
    {
        /// <summary>
        /// Private constructor: the class is used only through its static method.
        /// </summary>
        private PeakModelTraceBuilderFromProfileData() { }

        public static PeakModelScan FindPeaks(IFilteredTraceData trace) {
            double priorMass = double.MinValue;
            var peakModelScan = new PeakModelScan(trace.RetentionTime);
            // An empty trace yields an empty scan with the trace's retention time.
            if (trace.Count > 0) {
                // Point 0 only seeds the first searcher; the loop handles points from index 1 on.
                ILookForTurningPoint peakFinder = new LookForStartOfPeak(trace.Mass(0), trace.Intensity(0), trace.TurningPointIntensityIntensity(0), peakModelScan);
                for (var k = 1; k < trace.Count; k++) {
                    var mass = trace.Mass(k);
                    var intensity = trace.Intensity(k);
                    var turningPointIntensity = trace.TurningPointIntensityIntensity(k);
                    // Equal consecutive masses pass; only a decrease is rejected.
                    if (mass < priorMass)
                        throw new InvalidOperationException(
                                                            string.Format(CultureInfo.CurrentCulture,
                                                                          "The file contains invalid mass values for the scan at {0:f3} minutes.",
                                                                          trace.RetentionTime.TotalMinutes));
                    Validate(mass, trace);
                    Validate(intensity, trace);
                    priorMass = mass;
                    peakFinder = peakFinder.LookAtPoint(mass, intensity, turningPointIntensity, trace.Mask(k));
                }
                // Called once after the last point so that the final searcher can act on the end
                // of the trace.
                peakFinder.FinishSearch();
            }
            return peakModelScan;
        }

        private static void Validate(double value, IFilteredTraceData trace) {
            if (double.IsInfinity(value) || double.IsNaN(value))
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "The file contains invalid measurements for the scan at {0:f3} minutes.", trace.RetentionTime.TotalMinutes));
        }
    }
}
