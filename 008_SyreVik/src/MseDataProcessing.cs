/*
 * Runs MSe background extraction for one sample: an optional automated-threshold workflow, then
 * Apex3D, then Peptide3D, after which the Apex3D intermediate output is deleted.
 * IdentificationProcessing then runs ion accounting on the Peptide3D output, so it depends on an
 * earlier extraction. All stages share one MseDataProcessingFiles rooted at the sample's ".msE"
 * folder. A deletion marker file links the calls: MarkBackgroundProcessingDataForDeletion creates
 * it, IsBackgroundExtractComplete reports false while it exists, and the next BackgroundExtract
 * wipes the old results before processing.
 */
namespace SyreVik {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Nonlinear.Atlanta;
    using Nonlinear.Atlanta.CsvParse;
    using Nonlinear.Atlanta.Extensions;
    using Nonlinear.Rothbury.Core;

    public class LockMassCorrectionParameters
    {
        public bool DoCorrection { get; set; }
        public double ExpectedMz { get; set; }
    }

    public class MseDataProcessing {
        private readonly IApex3DRunner apex3DRunner;
        private readonly IPeptide3DRunner peptide3DRunner;
        private readonly IIonAccountingRunner ionAccountingRunner;
        private readonly IThresholdAutomationWorkflow thresholdAutomationWorkflow;

        public IMseDataProcessingFiles MseDataProcessingFiles { get; }

        /// <summary>
        /// If sampleName is null or empty, GetOutputFolder returns null and that null folder is
        /// passed on to MseDataProcessingFiles as is.
        /// </summary>
        public MseDataProcessing(string sampleName, IDirectoryInfo analysisFolder, IMseToolRunnerFactory toolRunnerFactory, ICancellableProcessRunnerFactory runnerFactory) {
            var folder = GetOutputFolder(analysisFolder, sampleName);
            MseDataProcessingFiles = new MseDataProcessingFiles(folder, sampleName);

            // Apex3D and Peptide3D each get their own runner wrapped with a flag filename in the
            // output folder. Ion accounting gets a bare runner, and the threshold workflow
            // receives the factory itself so it can create its own runners.
            apex3DRunner = toolRunnerFactory.CreateApex3DRunner(
                new ProcessWithFlagFileRunner(runnerFactory.CreateRunner(), MseDataProcessingFiles.OutputFolder, MseDataProcessingFiles.Apex3DFlagFilename));
            peptide3DRunner = toolRunnerFactory.CreatePeptide3DRunner(
                new ProcessWithFlagFileRunner(runnerFactory.CreateRunner(), MseDataProcessingFiles.OutputFolder, MseDataProcessingFiles.Peptide3DFlagFilename));

            ionAccountingRunner = toolRunnerFactory.CreateIonAccountingRunner(runnerFactory.CreateRunner());
            thresholdAutomationWorkflow = toolRunnerFactory.CreateThresholdAutomationWorkflow(runnerFactory, sampleName, analysisFolder);
        }

        /// <summary>
        /// For sample "S1" this yields the child folder "S1.msE". For a null or empty name it
        /// returns null without touching directoryInfo.
        /// </summary>
        public static IDirectoryInfo GetOutputFolder(IDirectoryInfo directoryInfo, string sampleName) {
            return sampleName.IsNullOrEmpty() ? null : directoryInfo.CreateChildDirectoryInfo(sampleName + ".msE");
        }

        /// <summary>
        /// The token goes into the one CancellableProcessRunnerFactory from which every runner of
        /// this instance is created.
        /// </summary>
        public static MseDataProcessing Create(
            string sampleName, IDirectoryInfo analysisFolder, System.Threading.CancellationToken cancellation, MseToolRunnerFactory toolRunnerFactory) {
            return new MseDataProcessing(
                sampleName, analysisFolder, toolRunnerFactory, new CancellableProcessRunnerFactory(cancellation));
        }

        /// <summary>
        /// Complete means not marked for deletion and Peptide3D output present; with withCleanup,
        /// the intermediate Apex3D output must also be gone. No lock-mass record or checksum is
        /// kept with the output, so includeLockMassChecks and doCheckSum change nothing.
        /// </summary>
        public bool IsBackgroundExtractComplete(bool withCleanup = false, bool includeLockMassChecks = true, bool doCheckSum = false) {
            // The marker check comes first, so results marked for deletion count as incomplete
            // even when the Peptide3D output is present.
            return !ExistingResultsAreMarkedForDeletion() &&
                !MseDataProcessingFiles.NeedToRunPeptide3DForMseProcessing() &&
                (!withCleanup || !NeedToCleanUpAfterApex3D());
        }

        private bool NeedToCleanUpAfterApex3D() {
            // Apex3D output counts as leftover only once Peptide3D no longer needs to run, because
            // Peptide3D reads that output as its input.
            return !MseDataProcessingFiles.NeedToRunPeptide3DForMseProcessing() && MseDataProcessingFiles.Apex3DOutput.Exists;
        }

        private void CleanUpAfterApex3D() {
            // A failed delete is ignored, so the file stays and this cleanup is reported as still
            // due. IsBackgroundExtractComplete(withCleanup: true) then stays false until a later
            // run removes the file.
            try {
                MseDataProcessingFiles.Apex3DOutput.Delete();
            } catch (IOException) {
                // ignore
            }
        }

        public bool IdentificationProcessing(IFileInfo proteinDatabaseFile, IFileInfo parametersXmlFile) {
            var ionAccountingFile = MseDataProcessingFiles.IonAccountingOutput;
            // Removing the previous output first keeps a stale file from making a failed run look
            // successful.
            if (ionAccountingFile.Exists) {
                ionAccountingFile.Delete();
            }

            var success = ionAccountingRunner.Run(proteinDatabaseFile, parametersXmlFile, MseDataProcessingFiles.Peptide3DOutput, MseDataProcessingFiles.OutputFolder);

            // Refresh reloads the file state so that Exists reflects what the runner just wrote.
            // The result is true only when the runner reports success and the output file exists.
            ionAccountingFile.Refresh();
            return success && ionAccountingFile.Exists;
        }

        public void DeleteBackgroundProcessingData() {
            // Without an output folder there is nothing to delete, and the marker file cannot
            // exist either.
            if (!MseDataProcessingFiles.OutputFolder.Exists) {
                return;
            }

            MseDataProcessingFiles.OutputFolder.CreateChildFileInfo(MseDataProcessingFiles.Peptide3DFlagFilename).Delete();
            MseDataProcessingFiles.OutputFolder.CreateChildFileInfo(MseDataProcessingFiles.Apex3DFlagFilename).Delete();
            MseDataProcessingFiles.Apex3DOutput.Delete();
            MseDataProcessingFiles.Peptide3DOutput.Delete();

            thresholdAutomationWorkflow.DeleteBackgroundProcessingData();

            // The marker is deleted last, so it is still present if any earlier step throws.
            MseDataProcessingFiles.DeletionMarkerFile.Delete();
        }

        private bool ShouldRunMseWorkflow(ProcessingParameters parameters, bool force) {
            // Null parameters always run. Otherwise force inverts the flag: PerformMseWorkflow
            // true runs only without force, and false runs only with force.
            if (parameters == null) {
                return true;
            }

            return force ? !parameters.ApexParameters.PerformMseWorkflow : parameters.ApexParameters.PerformMseWorkflow;
        }

        public void BackgroundExtract(ProcessingParameters parameters, IDirectoryInfo rawFolder, IRetentionTimeWindowFinder retentionTimeWindowFinder, bool force = false) {
            if (!ShouldRunMseWorkflow(parameters, force)) {
                return;
            }

            // Marked results are removed before processing starts, so every stage below sees
            // missing outputs and runs again.
            if (ExistingResultsAreMarkedForDeletion()) {
                DeleteBackgroundProcessingData();
            }

            StreamWriter timeLog = null;
            try {
                // The time log sits in the parent of the output folder and is appended to. If
                // opening it fails, timeLog stays null and all timing lines are skipped.
                timeLog = File.AppendText(MseDataProcessingFiles.OutputFolder.Parent.CreateChildFileInfo("MSe_timer.log").FullName);
            } catch (Exception) {
                // ignore
            }

            try {
                try {
                    if (timeLog != null) {
                        timeLog.WriteLine(string.Format(CultureInfo.InvariantCulture, "Starting MSe processing on {0}", rawFolder.Name));
                    }
                } catch (Exception) {
                    // ignore
                }

                // The stopwatch first times the threshold stage and is then restarted, so the
                // final line covers only the Apex3D and Peptide3D stages.
                var stopwatch = Stopwatch.StartNew();

                if (ShouldUseAutomaticThresholds(parameters)) {
                    // An optional thresholds.txt beside the output folder seeds the selector with
                    // its text. Without that file, the selector's default constructor is used.
                    var thresholdFile = MseDataProcessingFiles.OutputFolder.Parent.CreateChildFileInfo("thresholds.txt");
                    var thresholdSelector = thresholdFile.Exists
                                      ? new ThresholdPairSelector(File.ReadAllText(thresholdFile.FullName))
                                      : new ThresholdPairSelector();

                    var runSucceeded = thresholdAutomationWorkflow.RunAutomatedThresholdWorkflow(rawFolder, parameters, retentionTimeWindowFinder, thresholdSelector);
                    if (!runSucceeded) {
                        // Returning here skips Apex3D and Peptide3D. The finally block below still
                        // closes the log.
                        return;
                    }

                    stopwatch.Stop();

                    try {
                        if (timeLog != null) {
                            timeLog.WriteLine(string.Format(CultureInfo.InvariantCulture, "Threshold automation took (minutes): {0}", stopwatch.Elapsed.TotalMinutes));
                        }
                    } catch (Exception) {
                        // ignore
                    }
                    stopwatch.Restart();
                }

                // Apex3D runs only when its output is needed. A failed run stops the method before
                // Peptide3D.
                if (MseDataProcessingFiles.NeedToRunApex3DForMseProcessing() && !apex3DRunner.Run(parameters, rawFolder, MseDataProcessingFiles.OutputFolder, PlgsCompatibilityMode.On)) {
                    return;
                }

                if (MseDataProcessingFiles.NeedToRunPeptide3DForMseProcessing()) {
                    var peptide3DThresholds = parameters.ApexParameters.ThresholdParameters;
                    // Missing thresholds become 0. The pair is used only to label the rows of the
                    // memory log.
                    var thresholds = new ThresholdPair {
                        LowEnergyThreshold = peptide3DThresholds.LowEnergyThreshold ?? 0,
                        ElevatedEnergyThreshold = peptide3DThresholds.ElevatedEnergyThreshold ?? 0
                    };

                    // The lambda captures these locals, so each monitor call, made every 30
                    // seconds, updates the same two variables.
                    var peakWorkingSet = 0L;
                    var callCount = 0;
                    peptide3DRunner.SetProcessMonitor(p => Peptide3DMonitor(MseDataProcessingFiles.OutputFolder, p, thresholds, ref peakWorkingSet, ref callCount), TimeSpan.FromSeconds(30));

                    var peptide3DSucceeded = peptide3DRunner.Run(rawFolder, MseDataProcessingFiles.Apex3DOutput, MseDataProcessingFiles.OutputFolder);
                    // The output is compressed only after a successful run.
                    if (peptide3DSucceeded) {
                        MseDataProcessingFiles.Peptide3DOutput.FileSystemCompress();
                    }
                }

                // After a failed Peptide3D run this check is false, so the Apex3D output is kept
                // for a retry.
                if (NeedToCleanUpAfterApex3D()) {
                    CleanUpAfterApex3D();
                }

                stopwatch.Stop();

                try {
                    if (timeLog != null) {
                        timeLog.WriteLine(string.Format(CultureInfo.InvariantCulture, "MSe processing took (minutes): {0}", stopwatch.Elapsed.TotalMinutes));
                    }
                } catch (Exception) {
                    // ignore
                }
            } finally {
                // The finally block closes the log on every exit path, including both early
                // returns above.
                if (timeLog != null) {
                    timeLog.Close();
                }
            }
        }

        private static bool ShouldUseAutomaticThresholds(ProcessingParameters parameters) {
            // Null parameters never select automatic thresholds.
            return parameters != null && parameters.ApexParameters.ThresholdParameters.ThresholdMode == ApexThresholdMode.Automatic;
        }

        public static void Peptide3DMonitor(IDirectoryInfo outputFolder, IProcessFacade process, ThresholdPair thresholdPair, ref long peakWorkingSet, ref int callCount) {
            try {
                // An exited process has no counters to sample, so nothing is logged.
                if (process.HasExited) {
                    return;
                }

                // Refresh reloads the process counters before they are read below.
                process.Refresh();
                peakWorkingSet = process.PeakWorkingSet64;
                callCount++;

                // Each process name gets its own log in the output folder; a process named X
                // writes to "X_memlog.csv".
                var logFile = outputFolder.CreateChildFileInfo(process.ProcessName + "_memlog.csv");
                var addHeader = !logFile.Exists;

                // The header is written before seeking to the end so it only lands in a new file;
                // OpenWrite starts at offset 0, so without the seek each sample would overwrite
                // the start of an existing log instead of appending.
                // The byte order mark only opens a new log, not each appended row.
                using (var writer = new StreamWriter(logFile.OpenWrite(), new UTF8Encoding(addHeader))) {
                    if (addHeader) {
                        CsvWriting.WriteLine(CultureInfo.InvariantCulture, writer, (IEnumerable<object>)new[] { "Thresholds", "TimeStamp", "VirtualMemorySize", "PeakVirtualMemorySize", "WorkingSet", "PeakWorkingSet" });
                    }

                    writer.BaseStream.Seek(0, SeekOrigin.End);

                    // The first column joins the pair, so thresholds of 150 and 30 are written as
                    // "(150:30)". The timestamp uses the sortable "s" format in UTC.
                    CsvWriting.WriteLine(CultureInfo.InvariantCulture, writer, (IEnumerable<object>)new object[] {
                        string.Format(CultureInfo.InvariantCulture, "({0}:{1})", thresholdPair.LowEnergyThreshold, thresholdPair.ElevatedEnergyThreshold),
                        DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture),
                        process.VirtualMemorySize64,
                        process.PeakVirtualMemorySize64,
                        process.WorkingSet64,
                        process.PeakWorkingSet64 });
                }
            } catch (Exception) {
                // ignored exception
            }
        }

        public void MarkBackgroundProcessingDataForDeletion() {
            // The stream is disposed at once and leaves an empty marker file. The data itself is
            // deleted by the next BackgroundExtract.
            using (MseDataProcessingFiles.DeletionMarkerFile.Create()) {}
        }

        private bool ExistingResultsAreMarkedForDeletion() {
            return MseDataProcessingFiles.DeletionMarkerFile.Exists;
        }
    }
}
