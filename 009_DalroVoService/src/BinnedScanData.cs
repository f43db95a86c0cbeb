/*
 * Holds one scan's drift-time data with its retention time, scan number, polarity, energy level,
 * precursor m/z and transport RF, and turns it into the RemoteSideScanData shape returned to
 * callers. The data can be flattened into a single merged row or kept as one row per drift-time
 * bin. Both paths attach the same description built by ScanDescription. CreateMsScan fills every
 * property except TransportRf, which stays 0 unless it is set afterwards.
 */
namespace DalroVoService
{
    using System;
    using System.Linq;
    using Nonlinear.RawDataReader.Interfaces;
    using WcfRawDataReaderService;

    public class BinnedScanData
    {
        public IDriftTimeData DriftTimeData { get; set; }

        public int ScanNumber { get; set; }

        public TimeSpan RetentionTime { get; set; }

        public ProfiledOrCentroided SpectrumScanDataType { get; set; }

        public Polarity Polarity { get; set; }

        public double PrecursorMz { get; set; }

        public EnergyLevel EnergyLevel { get; set; }

        public short TransportRf { get; set; }

        /// <summary>
        /// Scans built here get a PrecursorMz of NaN rather than a number. TransportRf is left at
        /// its default of 0.
        /// </summary>
        public static BinnedScanData CreateMsScan(
            IDriftTimeData driftTimeData,
            ProfiledOrCentroided scantype,
            TimeSpan retentionTime,
            int scanNumber,
            Polarity polarity,
            EnergyLevel energyLevel)
        {
            return new BinnedScanData
            {
                DriftTimeData = driftTimeData,
                ScanNumber = scanNumber,
                RetentionTime = retentionTime,
                SpectrumScanDataType = scantype,
                Polarity = polarity,
                PrecursorMz = double.NaN,
                EnergyLevel = energyLevel
            };
        }

        /// <summary>
        /// The merged measurements are sent as a jagged array with exactly one row, so a receiver
        /// sees a one-bin scan. Masses, Intensities and Saturated are each copied into new arrays
        /// by ToArray.
        /// </summary>
        public RemoteSideScanData ToSingleBinScanData(double percentComplete)
        {
            var mergedBins = this.DriftTimeData.MeasurementsForAllBinsMerged();
            var scanData = new RemoteSideScanData();
            scanData.Masses = new[] { mergedBins.Masses.ToArray() };
            scanData.Intensities = new[] { mergedBins.Intensities.ToArray() };
            scanData.Saturated = new[] { mergedBins.Saturated.ToArray() };
            scanData.RemoteScanDescription = this.ScanDescription(percentComplete);
            return scanData;
        }

        /// <summary>
        /// Builds one row per bin index from 0 to NumberOfBins-1, each filled from Measurements(i),
        /// so row i of Masses, Intensities and Saturated always describes the same bin. For the
        /// single-bin DriftTimeData this gives the same shape as ToSingleBinScanData.
        /// </summary>
        public RemoteSideScanData ToMultiBinScanData(double percentComplete)
        {
            var masses = new float[this.DriftTimeData.NumberOfBins][];
            var intensities = new float[this.DriftTimeData.NumberOfBins][];
            var saturated = new bool[this.DriftTimeData.NumberOfBins][];
            for (int i = 0; i < this.DriftTimeData.NumberOfBins; i++)
            {
                var newMzIntensitySaturatedData = this.DriftTimeData.Measurements(i);
                masses[i] = newMzIntensitySaturatedData.Masses.ToArray();
                intensities[i] = newMzIntensitySaturatedData.Intensities.ToArray();
                saturated[i] = newMzIntensitySaturatedData.Saturated.ToArray();
            }
            
            return new RemoteSideScanData
                {
                    Masses = masses,
                    Intensities = intensities,
                    Saturated = saturated,
                    RemoteScanDescription = this.ScanDescription(percentComplete)
                };
        }

        /// <summary>
        /// PercentComplete is floored before the int cast. For example, 99.7 becomes 99, so 100 is
        /// reported only when the caller passes at least 100.
        /// </summary>
        RemoteSideScanDescription ScanDescription(double percentComplete)
        {
            return new RemoteSideScanDescription
            {
                RetentionTime = RetentionTime, 
                ScanNumber = ScanNumber,
                PercentComplete = (int)Math.Floor(percentComplete),
                PrecursorMz = PrecursorMz,
                IndicatedDataType = SpectrumScanDataType, 
                IonizationPolarity = Polarity,
                TransportRf = TransportRf,
                EnergyLevel = EnergyLevel
            };
        }
    }
}
