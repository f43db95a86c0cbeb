/*
 * Builds a lock mass corrector from the calibration function's scans. As a
 * TalrelorIgnoredFunction, the function itself yields no scans. CreateLockMassCorrector opens a
 * fresh TalrelorMSFunction over the same function data with NoLockMassCorrection. For each scan it
 * takes the dead-time corrected peaks and adds them, with the scan's retention time, as one point
 * of a PiecewiseLinearLockMassCorrection. Peak extraction branches on whether the scan is
 * centroided or not.
 */
using System.Collections.Generic;
using System.Linq;
using Nonlinear.RawDataReader;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class TalrelorCalibrationFunction : TalrelorIgnoredFunction
    {
        readonly IDataAccessFunction functionInfo;
        readonly IDeadTimeInstrumentScanInformation instrumentInformation;
        readonly IPolarityParser polarity;

        public TalrelorCalibrationFunction(IDataAccessFunction functionInfo, IDeadTimeInstrumentScanInformation instrumentInformation, IPolarityParser polarity)
            : base(functionInfo, instrumentInformation)
        {
            this.functionInfo = functionInfo;
            this.instrumentInformation = instrumentInformation;
            this.polarity = polarity;
        }

        /// <summary>
        /// Each call makes a new reader that starts at the first scan. It uses
        /// NoLockMassCorrection, so the calibration points are measured on uncalibrated m/z.
        /// </summary>
        TalrelorFunction CalibrationDataReader()
        {
            return new TalrelorMSFunction(functionInfo, new NoLockMassCorrection(), instrumentInformation, polarity);
        }

        public ILockMassCorrection CreateLockMassCorrector(double lockMassCorrectionMz)
        {
            var lockMassCorrection = new PiecewiseLinearLockMassCorrection(lockMassCorrectionMz);
            var scanNumber = 0;
            var calibrationReader = CalibrationDataReader();
            while (calibrationReader.ReadNext())
            {
                // Scan numbers start at 1 because the counter is incremented before the first
                // CurrentScan call.
                var currentScan = calibrationReader.CurrentScan(++scanNumber);
                var deadTimeProcessor = calibrationReader.CreateDeadTimeProcessor(currentScan);
                // PeakPoints is a lazy iterator, so this scan's dead-time processing runs only
                // when the sequence is enumerated, not on this line.
                lockMassCorrection.AddPoint(PeakPoints(currentScan, deadTimeProcessor), currentScan.RetentionTime);
            }
            return lockMassCorrection;
        }

        static IEnumerable<LcmsSample> PeakPoints(BinnedScanData trace, IDeadTimeCorrectionProcessor deadTime)
        {
            // Every scan type other than Centroided goes through peak finding, not just profile
            // data.
            if  (trace.SpectrumScanDataType != ProfiledOrCentroided.Centroided)
                return ProfilePeakPoints(trace, deadTime);

            return CentroidedPeakPoints(trace, deadTime);
        }

        static IEnumerable<LcmsSample> ProfilePeakPoints(BinnedScanData trace, IDeadTimeCorrectionProcessor deadTime)
        {
            // Peaks are found in one spectrum made by merging all drift bins. The value 6 is
            // passed to the turning-point filter, and singleton peaks are removed.
            var spectrum = PeakModelTraceBuilderFromProfileData.FindPeaks(
                new FindTurningPointsUsingFilteredIntensities(
                    trace.DriftTimeData.MeasurementsForAllBinsMerged(), 
                    6,
                    removeSingletonPeaks: true,
                    retentionTime: trace.RetentionTime));
            var masses = new float[spectrum.Count];
            var intensities = new float[spectrum.Count];
            // Left all false, so no peak is flagged as saturated for the dead-time processing.
            var saturated = new bool[spectrum.Count];
            var lower = new float[spectrum.Count];
            var higher = new float[spectrum.Count];
            for (var peakIndex = 0; peakIndex < spectrum.Count; ++peakIndex)
            {
                var peak = spectrum[peakIndex];
                masses[peakIndex] = peak.MZ;
                intensities[peakIndex] = peak.Intensity;
                lower[peakIndex] = peak.LowerArea;
                higher[peakIndex] = peak.HigherArea;
            }

            var corrected = deadTime.ProcessMS(masses, intensities, saturated, 
                                               lower, higher, trace.RetentionTime);
            for (var i = 0; i < corrected.Masses.Length; ++i)
                yield return new LcmsSample(corrected.Masses[i], corrected.LowerAreas[i] + corrected.HigherAreas[i]);
        }

        static IEnumerable<LcmsSample> CentroidedPeakPoints(BinnedScanData trace, IDeadTimeCorrectionProcessor deadTime)
        {
            var flatData = trace.DriftTimeData.MeasurementsForAllBinsMerged();
            // Masses and intensities are widened to double for ProcessMsms. The 1 and 100 passed
            // there are fixed and do not come from the scan.
            var masses = flatData.Masses.Select(m => (double)m).ToArray();
            var intensities = flatData.Intensities.Select(i => (double)i).ToArray();
            var processed = deadTime.ProcessMsms(masses, intensities, trace.RetentionTime, 1, 100);
            // Yields one sample per merged input peak, read by index from the processed arrays.
            for (var i = 0; i < flatData.PeakCount; i++)
                yield return new LcmsSample(processed.Masses[i], processed.Intensities[i]);
        }
    }
}
