// Stand-in for the host's Nonlinear.RawDataReader.Interfaces library, which is not here: the reader
// contracts that the plug-in (008) implements and the service (009) uses, with only the members called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Nonlinear.RawDataReader.Interfaces
{
    public enum Polarity
    {
        Unknown,
        Positive,
        Negative
    }

    public enum ProfiledOrCentroided
    {
        Profiled,
        Centroided
    }

    public enum EnergyLevel
    {
        Low,
        Elevated
    }

    public enum ImportingProduct
    {
        ApexQe,
        PeakList,
        QuantitativeIonPathways
    }

    public interface IRecordPluginUserAction
    {
        string Name { get; }
        TimeSpan? TimeTaken { get; }
        IEnumerable<XAttribute> Attributes { get; }
    }

    public interface IRecordPluginUsageData
    {
        void RecordAction(IRecordPluginUserAction action);
    }

    public interface IReportPluginExceptions
    {
    }

    public interface ISampleMetaData
    {
    }

    public interface ISampleSelectedForImport
    {
        string Name { get; }
        string FileName { get; }
        string FileNameTag { get; }
        byte[] Parameters { get; }
        bool IsMseData { get; }
        bool IsDataBinned { get; }
        bool AreBinsQuadTime { get; }
    }

    public interface IScanDescription
    {
        TimeSpan RetentionTime { get; }
        int ScanNumber { get; }
        int PercentComplete { get; }
        double PrecursorMz { get; }
        ProfiledOrCentroided IndicatedDataType { get; }
        EnergyLevel EnergyLevel { get; }
        short TransportRf { get; }
    }

    public interface ISingleBinExportedScan
    {
        IScanDescription ScanDescription { get; }
        float[] Masses { get; }
        float[] Intensities { get; }
        bool[] Saturated { get; }
    }

    public interface IMultiBinExportedScan
    {
        IScanDescription ScanDescription { get; }
        float[][] Masses { get; }
        float[][] Intensities { get; }
        bool[][] Saturated { get; }
        double FilterStrengthMultiplier { get; set; }
    }

    public interface IProcessedMsScan
    {
        float[] Masses { get; }
        float[] Intensities { get; }
        bool[] Saturated { get; }
        float[] LowerAreas { get; }
        float[] HigherAreas { get; }
        int[] LowestBin { get; }
        int[] HighestBin { get; }
        TimeSpan RetentionTime { get; }
    }

    public interface IProcessedMsmsScan
    {
        double[] Masses { get; }
        double[] Intensities { get; }
        TimeSpan RetentionTime { get; }
        int ScanNumber { get; }
        double PrecursorMz { get; }
    }

    /// <summary>
    /// A scan after the host's peak detection: one entry a peak, each peak spanning the drift bins
    /// from LowestBin to HighestBin.
    /// </summary>
    public class ProcessedMsScan : IProcessedMsScan
    {
        public float[] Masses { get; set; }
        public float[] Intensities { get; set; }
        public bool[] Saturated { get; set; }
        public float[] LowerAreas { get; set; }
        public float[] HigherAreas { get; set; }
        public int[] LowestBin { get; set; }
        public int[] HighestBin { get; set; }
        public TimeSpan RetentionTime { get; set; }
    }

    public class ProcessedMsmsScan : IProcessedMsmsScan
    {
        public double[] Masses { get; set; }
        public double[] Intensities { get; set; }
        public TimeSpan RetentionTime { get; set; }
        public int ScanNumber { get; set; }
        public double PrecursorMz { get; set; }
    }

    /// <summary>
    /// Reads the scans of one sample. The reader also hands on what its conversion reported (the
    /// errors, warnings and information for the user) and the extra processing parameter sets,
    /// such as a calibration, that CreateIonMobilityCalculator takes.
    /// </summary>
    public interface IScanReader<out T> : IDisposable
    {
        bool MoveNext();
        T Current { get; }
        IProcessedMsScan PostProcessMs(IProcessedMsScan scan);
        IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan);
        IEnumerable<string> ConversionErrors { get; }
        IEnumerable<string> ConversionWarnings { get; }
        IEnumerable<string> ConversionInformation { get; }
        IEnumerable<XElement> ExtraProcessingParameters { get; }
    }

    public interface IIonMobilityCalculator
    {
        bool HasCalibration { get; }
        double ConvertBinToDriftTime(int bin);
        double ConvertBinToAlignedDriftTime(int bin, double mz);
        double ConvertBinToCalibratedValue(int bin, double mz, int charge, TimeSpan retentionTime);
        int ConvertDriftTimeToBin(double driftTime);
    }

    public class BackgroundProcessingAvailability
    {
        private BackgroundProcessingAvailability(bool isAvailable, string reason)
        {
            IsAvailable = isAvailable;
            Reason = reason;
        }

        public bool IsAvailable { get; }
        public string Reason { get; }

        public static BackgroundProcessingAvailability Available()
        {
            return new BackgroundProcessingAvailability(true, null);
        }

        public static BackgroundProcessingAvailability NotAvailable(string reason)
        {
            return new BackgroundProcessingAvailability(false, reason);
        }
    }

    public interface IRawSampleReader
    {
        string Name { get; }
        string MethodIdentifier { get; }
        IEnumerable<ISampleSelectedForImport> ChooseSamples(IWin32Window parent, ImportingProduct importingProduct, Polarity requestedIonizationPolarity);
        ISampleSelectedForImport ChooseSample(string fileName, Polarity requestedIonizationPolarity, IEnumerable<KeyValuePair<string, object>> additionalReaderParameters);
        IEnumerable<Stream> Streams(string fileName, byte[] parameters);
        IEnumerable<ISampleMetaData> SampleMeta { get; }
        bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters);
        BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(string fileName, byte[] parameters);
        void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters, DirectoryInfo analysisFolder, CancellationToken cancellation, Func<TimeSpan> ticPeakFinder, bool force = false);
        void SetUsageDataRecorder(IRecordPluginUsageData recorder);
        void SetExceptionReporter(IReportPluginExceptions exceptionReporter);
        IIonMobilityCalculator CreateIonMobilityCalculator(IEnumerable<XElement> parameters, short pusherFrequency);
    }

    public interface ISingleBinRawSampleReader2 : IRawSampleReader
    {
        IScanReader<ISingleBinExportedScan> CreateReader(string fileName, byte[] parameters);
    }

    public interface IMultiBinRawSampleReader2 : IRawSampleReader
    {
        string MethodIdentifierOfSingleBinEquivalent { get; }
        IScanReader<IMultiBinExportedScan> CreateReader(string fileName, byte[] parameters);
    }

    public interface ILcmsSingleBinRawSampleReader2 : ISingleBinRawSampleReader2
    {
    }

    public interface ICoMetSingleBinRawSampleReader2 : ISingleBinRawSampleReader2
    {
    }

    public interface ILcmsMultiBinRawSampleReader2 : IMultiBinRawSampleReader2
    {
    }

    public interface ICoMetMultiBinRawSampleReader2 : IMultiBinRawSampleReader2
    {
    }

    public interface ILcmsDataReader
    {
    }

    public interface IMetabolomicsDataReader
    {
    }
}
