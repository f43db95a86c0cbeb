/*
 * Configures the shared drift-time reader for the LCMS method and adds MSe background extraction.
 * IsBackgroundProcessingRequired and EnsureAnyBackgroundProcessingGetsDone each build an
 * MseDataProcessing for the sample name in the analysis folder. The first asks whether extraction
 * is complete, with checksums verified, and the second runs it using parameters decoded from the
 * byte array. CanBackgroundProcessingBePerformed allows the work only when the raw folder still
 * exists and the Apex threshold parameters are valid, and returns a message for each failure.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using Nonlinear.RawDataReader.Interfaces;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    [Export(typeof(ILcmsMultiBinRawSampleReader2))]
    public class LcmsDriftTimeReaderApi : DriftTimeReaderApi, ILcmsMultiBinRawSampleReader2
    {
        private const string rawDataFolderMovedMessage = "The background processing required for Ion Accounting identification is incomplete, but the raw data folder is missing - Ion Accounting identification will be unavailable until you restore the raw data and re-open the experiment.";
        /// <summary>
        /// Shared by all instances and passed, with the assembly info, into every tool runner
        /// factory.
        /// </summary>
        private static readonly IEnvironment environment = new SystemEnvironment();
        private static readonly IAssemblyInfo executingAssemblyInfo = new ExecutingAssemblyInfo();
        private const string apexParametersNotValidMessage = "Ion Accounting identification has not been configured. Go to the Identify Peptides screen and choose Change Apex3D Parameters to enable this workflow.";

        public override string MethodIdentifier
        {
            get { return "168E463B-777D-48A7-9A7D-A1C446589AD6"; }
        }

        public override string MethodIdentifierOfSingleBinEquivalent
        {
            get { return LcmsSingleBinReaderApi.Identifier; }
        }

        /// <summary>
        /// These multipliers are 1 and 0.25, against 1.5 and 0.125 for CoMet.
        /// </summary>
        protected override double CentroidScanFilterStrengthMultiplier
        {
            get { return 1; }
        }

        protected override double DriftTimeScanFilterStrengthMultiplier
        {
            get { return 0.25; }
        }

        public override bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters)
        {
            // The token is never cancelled, so this check cannot be interrupted. The sample name
            // is the file name without its extension, so "Run1.raw" gives "Run1".
            var processing = MseDataProcessing.Create(Path.GetFileNameWithoutExtension(fileName), new DiskDirectoryInfo(analysisFolder), new CancellationToken(false), new MseToolRunnerFactory(executingAssemblyInfo, environment, new FeatureSwitches()));
            return !processing.IsBackgroundExtractComplete(doCheckSum: true);
        }

        public override BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(string fileName, byte[] parameters)
        {
            // fileName is checked as a directory path: the raw data is a folder.
            var isFolderValid = new DirectoryInfo(fileName).Exists;
            if (!isFolderValid)
            {
                return BackgroundProcessingAvailability.NotAvailable(rawDataFolderMovedMessage);
            }

            var processingParameters = new ProcessingParameters(parameters);
            // Null-conditional access makes a missing Apex or threshold section count as invalid,
            // since a null result is not true.
            if (processingParameters.ApexParameters?.ThresholdParameters?.IsValid != true)
            {
                return BackgroundProcessingAvailability.NotAvailable(apexParametersNotValidMessage);
            }

            return BackgroundProcessingAvailability.Available();
        }

        public override void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters, DirectoryInfo analysisFolder, CancellationToken cancellation, Func<TimeSpan> ticPeakFinder, bool force = false)
        {
            var processing = MseDataProcessing.Create(Path.GetFileNameWithoutExtension(fileName), new DiskDirectoryInfo(analysisFolder), cancellation, new MseToolRunnerFactory(executingAssemblyInfo, environment, new FeatureSwitches()));
            // The TIC peak finder is wrapped to choose a retention-time window, and force is
            // passed on to BackgroundExtract.
            processing.BackgroundExtract(new ProcessingParameters(parameters), new DiskDirectoryInfo(fileName), new RetentionTimeWindowFinder(ticPeakFinder), force);
        }
    }
}
