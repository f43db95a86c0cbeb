/*
 * Abstract reader for ".raw" samples behind ISingleBinRawSampleReader2. Sample selection, stream
 * listing and scan-reader creation are delegated to TalrelorRawControl. Background processing is
 * never required, sample metadata is empty, and no ion-mobility calculator is provided.
 * SetUsageDataRecorder stores the recorder that ChooseSamples later passes on, so calls before it
 * pass null. Subclasses supply only MethodIdentifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;

namespace SyreVik
{
    public abstract class SingleBinReaderApi : ISingleBinRawSampleReader2
    {
        public abstract string MethodIdentifier { get; }

        /// <summary>
        /// Null until SetUsageDataRecorder is called.
        /// </summary>
        protected IRecordPluginUsageData UsageDataRecorder { get; private set; }

        /// <summary>
        /// The tag generator is given an empty prefix and 1. Sample selection and any usage
        /// recording are delegated to TalrelorRawControl.
        /// </summary>
        public IEnumerable<ISampleSelectedForImport> ChooseSamples(IWin32Window parent, ImportingProduct importingProduct, Polarity requestedIonizationPolarity)
        {
            var mznldTagGenerator = new MznldFileTagGenerator(string.Empty, 1);
            return TalrelorRawControl.OpenFiles(parent, mznldTagGenerator, importingProduct, requestedIonizationPolarity, UsageDataRecorder);
        }

        public string Name => "Talrelor (.raw)";

        /// <summary>
        /// The parameters argument is not used; streams depend only on the file name.
        /// </summary>
        public IEnumerable<Stream> Streams(string fileName, byte[] parameters)
        {
            return TalrelorRawControl.Streams(fileName);
        }

        /// <summary>
        /// The parameter bytes go to TalrelorRawControl unchanged.
        /// </summary>
        public IScanReader<ISingleBinExportedScan> CreateReader(string fileName, byte[] parameters)
        {
            return TalrelorRawControl.StartSingleBinReader(fileName, parameters);
        }

        public IEnumerable<ISampleMetaData> SampleMeta => Enumerable.Empty<ISampleMetaData>();

        /// <summary>
        /// Always false, so the two background-processing methods below are expected to do nothing.
        /// </summary>
        public bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters)
        {
            return false;
        }

        public BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(string fileName, byte[] parameters)
        {
            // Reached only if a caller ignores the false result of IsBackgroundProcessingRequired.
            throw new InvalidOperationException("Should never get here if IsBackgroundProcessingRequired returns false");
        }

        public void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters, DirectoryInfo analysisFolder, CancellationToken cancellation, Func<TimeSpan> ticPeakFinder, bool force = false)
        {
        }

        public void SetUsageDataRecorder(IRecordPluginUsageData recorder)
        {
            UsageDataRecorder = recorder;
        }

        /// <summary>
        /// The reporter is discarded.
        /// </summary>
        public void SetExceptionReporter(IReportPluginExceptions exceptionReporter)
        {
        }

        public IIonMobilityCalculator CreateIonMobilityCalculator(IEnumerable<XElement> parameters, short pusherFrequency)
        {
            // Null signals that no ion-mobility calculation is offered.
            return null;
        }

        public ISampleSelectedForImport ChooseSample(string fileName, Polarity requestedIonizationPolarity, IEnumerable<KeyValuePair<string, object>> additionalReaderParameters)
        {
            // Choosing a single sample by file name is unsupported; selection goes through
            // ChooseSamples.
            throw new NotSupportedException();
        }
    }
}
