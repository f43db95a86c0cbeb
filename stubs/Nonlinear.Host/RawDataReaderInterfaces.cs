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
        ProfiledOrCentroided IndicatedDataType { get; }
        EnergyLevel EnergyLevel { get; }
    }

    public interface ISingleBinExportedScan
    {
    }

    public interface IMultiBinExportedScan
    {
        IScanDescription ScanDescription { get; }
        float[][] Masses { get; }
        double FilterStrengthMultiplier { get; set; }
    }

    public interface IProcessedMsScan
    {
        int[] LowestBin { get; }
        int[] HighestBin { get; }
    }

    public interface IProcessedMsmsScan
    {
    }

    public interface IScanReader<out T> : IDisposable
    {
        bool MoveNext();
        T Current { get; }
        IProcessedMsScan PostProcessMs(IProcessedMsScan scan);
        IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan);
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
