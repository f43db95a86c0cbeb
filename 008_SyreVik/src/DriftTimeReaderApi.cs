/*
 * Base class for multi-bin drift-time raw readers. Subclasses provide the identifiers, two filter
 * multipliers and the background-processing behaviour, while this class routes sample selection,
 * stream access and reader creation to TalrelorRawControl. Samples can be chosen from a dialog in
 * ChooseSamples or from folder paths in CreateSamples; either way an MznldFileTagGenerator is
 * built from a fixed reader tag and the drift-time multiplier. CreateReader starts a drift-time
 * reader with both multipliers. When that reader finishes, its conversion details go to the usage
 * recorder, if SetUsageDataRecorder has supplied one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderClient;

namespace SyreVik
{
    public abstract class DriftTimeReaderApi : IMultiBinRawSampleReader2
    {
        /// <summary>
        /// Appended to every generated file tag before hashing, so altering it changes the tag
        /// produced by MznldFileTagGenerator.
        /// </summary>
        private const string readerIdentifierTag = ".readCdt_filteringStrength=0.5_calibratedMz";

        public string Name
        {
            get
            {
                return "Talrelor (.raw)";
            }
        }

        public abstract string MethodIdentifier
        {
            get;
        }

        public abstract string MethodIdentifierOfSingleBinEquivalent
        {
            get;
        }

        protected abstract double CentroidScanFilterStrengthMultiplier
        {
            get;
        }

        protected abstract double DriftTimeScanFilterStrengthMultiplier
        {
            get;
        }

        /// <summary>
        /// Null until SetUsageDataRecorder is called. ChooseSamples passes the value current at the
        /// call, while CreateReader's finish handler reads it when the reader finishes.
        /// </summary>
        protected IRecordPluginUsageData UsageDataRecorder { get; private set; }

        public IEnumerable<ISampleSelectedForImport> ChooseSamples(IWin32Window parent, ImportingProduct importingProduct, Polarity requestedIonizationPolarity)
        {
            var fileTagGenerator = new MznldFileTagGenerator(readerIdentifierTag, DriftTimeScanFilterStrengthMultiplier);
            return TalrelorRawControl.OpenFiles(parent, fileTagGenerator, importingProduct, requestedIonizationPolarity, UsageDataRecorder);
        }

        public ReaderParameters CreateDefaultParameters()
        {
            return new ReaderParameters();
        }

        public IEnumerable<ISampleSelectedForImport> CreateSamples(Polarity polarity, IEnumerable<string> folders, ReaderParameters parameters)
        {
            var wizard = parameters.GetParameters(folders);
            // Select is deferred: folders become imported files only as the result is enumerated,
            // each with its own tag generator.
            return wizard.SelectedFolders.Select(dir => TalrelorRawControl.CreateImportedFile(dir, wizard, new MznldFileTagGenerator(readerIdentifierTag, DriftTimeScanFilterStrengthMultiplier)));
        }

        public IEnumerable<Stream> Streams(string fileName, byte[] parameters)
        {
            return TalrelorRawControl.Streams(fileName);
        }

        public abstract bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters);

        public abstract BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(string fileName, byte[] parameters);

        public abstract void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters, DirectoryInfo analysisFolder, CancellationToken cancellation, Func<TimeSpan> ticPeakFinder, bool force = false);

        public IScanReader<IMultiBinExportedScan> CreateReader(string fileName, byte[] parameters)
        {
            var reader = TalrelorRawControl.StartDrfitTimeReader(CentroidScanFilterStrengthMultiplier, DriftTimeScanFilterStrengthMultiplier, fileName, parameters);
            // Declared as null first so that the lambda can refer to itself and unsubscribe.
            EventHandler readerFinished = null;
            readerFinished = (sender, args) =>
            {
                // Checked at finish time, so a recorder set after CreateReader returns is still
                // used.
                if (UsageDataRecorder != null)
                {
                    // Each XML element of the conversion details becomes one action, named by the
                    // element's local name and carrying its attributes.
                    foreach (var action in reader.ExperienceTrackingConversionDetails.Select(x => new RecordPluginUserAction(x.Name.LocalName, null, x.Attributes())))
                    {
                        UsageDataRecorder.RecordAction(action);
                    }
                }

                // Unsubscribing makes the handler run at most once for this reader.
                reader.ReaderFinished -= readerFinished;
            };
            reader.ReaderFinished += readerFinished;
            return reader;
        }

        public IEnumerable<ISampleMetaData> SampleMeta
        {
            get
            {
                return Enumerable.Empty<ISampleMetaData>();
            }
        }

        public void SetUsageDataRecorder(IRecordPluginUsageData recorder)
        {
            this.UsageDataRecorder = recorder;
        }

        /// <summary>
        /// The reporter is not stored, so this has no effect.
        /// </summary>
        public void SetExceptionReporter(IReportPluginExceptions exceptionReporter)
        {
        }

        public IIonMobilityCalculator CreateIonMobilityCalculator(IEnumerable<XElement> parameters, short pusherFrequency)
        {
            return new IonMobilityCalculator(parameters, pusherFrequency);
        }

        public ISampleSelectedForImport ChooseSample(string fileName, Polarity requestedIonizationPolarity, IEnumerable<KeyValuePair<string, object>> additionalReaderParameters)
        {
            // Builds the parameters in order: defaults, then the requested polarity, then the
            // extra key/value pairs.
            var parameters = this.CreateDefaultParameters();
            parameters.Polarity = requestedIonizationPolarity;
            parameters.PopulateFromKeyValuePairs(additionalReaderParameters);
            var selectedSamples = this.CreateSamples(requestedIonizationPolarity, new[] { fileName }, parameters);
            // First throws InvalidOperationException if CreateSamples yields nothing; otherwise
            // only the first sample is built and returned.
            return selectedSamples.First();
        }
    }
}
