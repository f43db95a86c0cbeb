/*
 * Chooses the low and elevated energy threshold pair by running the identification pipeline for
 * candidate pairs and keeping the one with the preferred protein count.
 * RunAutomatedThresholdWorkflow runs Apex3D once, when needed, at the lowest usable thresholds
 * inside a fixed retention window. Each candidate then passes through Select3D, Peptide3D and ion
 * accounting in GetNumberOfProteinsHitsForThresholds, which appends a ThresholdInspectionResult
 * per successful pair. Every tool reads and writes the paths in AutoThresholdProcessingFiles, so
 * one tool's output is the next tool's input. A second, focused round around the first winner is
 * followed by the final choice, which is written into the parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Nonlinear.Atlanta;
using Nonlinear.Atlanta.CsvParse;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    /// <summary>
    /// One scored candidate: the pair tried, the protein line count it produced, and the highest
    /// working set reported while Peptide3D ran.
    /// </summary>
    public class ThresholdInspectionResult
    {
        public ThresholdPair ValuesUsed;
        public int ProteinsFound;
        public long PeakMemoryUsed;
    }
    public class ThresholdAutomationWorkflow : IThresholdAutomationWorkflow
    {
        private readonly IApex3DRunner apex3DRunner;
        private readonly IPeptide3DRunner peptide3DRunner;
        private readonly IIonAccountingRunner ionAccountingRunner;
        private readonly ISelect3DRunner select3DRunner;
        private readonly IIonAccountingParamsFactory ionAccountingParamsFactory;

        private IMseDataProcessingFiles AutoThresholdProcessingFiles { get; }

        public static int FixedRtWindowSizeInMinutes { get; } = 5;

        public ThresholdAutomationWorkflow(ICancellableProcessRunnerFactory processRunner, IMseToolRunnerFactory toolRunnerFactory, 
                                            IIonAccountingParamsFactory ionAccountingParamsFactory, IMseDataProcessingFiles autoThresholdProcessingFiles)
        {
            AutoThresholdProcessingFiles = autoThresholdProcessingFiles;
            // Only the Apex3D runner is wrapped with a flag file in the output folder; each tool
            // gets its own process runner from the factory.
            apex3DRunner = toolRunnerFactory.CreateApex3DRunner(new ProcessWithFlagFileRunner(processRunner.CreateRunner(), AutoThresholdProcessingFiles.OutputFolder, AutoThresholdProcessingFiles.Apex3DFlagFilename));
            peptide3DRunner = toolRunnerFactory.CreatePeptide3DRunner(processRunner.CreateRunner());
            ionAccountingRunner = toolRunnerFactory.CreateIonAccountingRunner(processRunner.CreateRunner());
            select3DRunner = toolRunnerFactory.CreateSelect3DRunner();
            this.ionAccountingParamsFactory = ionAccountingParamsFactory;
        }

        private bool IdentificationProcessing(IFileInfo parametersXmlFile, ApexThresholdParameters parameters)
        {
            IFileInfo proteinOutput = AutoThresholdProcessingFiles.IonAccountingProteinOutput;
            // A protein file left by an earlier pair is removed first, so finding it afterwards
            // proves this run wrote it.
            if (proteinOutput.Exists)
            {
                proteinOutput.Delete();
            }

            var fastaFile = new DiskFileInfo(parameters.FastaFile);

            bool successful = ionAccountingRunner.Run(fastaFile, parametersXmlFile, AutoThresholdProcessingFiles.Peptide3DOutput, AutoThresholdProcessingFiles.OutputFolder);

            // Refresh re-reads the file state, so Exists reflects the run rather than the deletion
            // above.
            proteinOutput.Refresh();

            return successful && proteinOutput.Exists;
        }

        /// <summary>
        /// Returns true if the run was successful
        /// </summary>
        public bool RunAutomatedThresholdWorkflow(IDirectoryInfo rawFolder, ProcessingParameters parameters, IRetentionTimeWindowFinder retentionTimeWindowFinder, IThresholdPairSelector tresholdPairSelector)
        {
            ThresholdPair initialPair = tresholdPairSelector.GetLowestThresholdsThatCouldBeUsed();

            RetentionTimeWindow apexElutionWindow = retentionTimeWindowFinder.FindWindow(FixedRtWindowSizeInMinutes);

            // The user's elution window and thresholds are saved, replaced for the Apex3D run, and
            // put back in the finally block, even when the run fails or throws.
            if (AutoThresholdProcessingFiles.NeedToRunApex3DForThresholdAutomation(initialPair))
            {
                double? elutionStartInMinutes = parameters.ApexParameters.ElutionParameters.ElutionStart;
                double? elutionEndInMinutes = parameters.ApexParameters.ElutionParameters.ElutionEnd;
                int? oldLeThreshold = parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold;
                int? oldElevThreshold = parameters.ApexParameters.ThresholdParameters.ElevatedEnergyThreshold;
                try
                {
                    parameters.ApexParameters.ElutionParameters.ElutionStart = apexElutionWindow.Start;
                    parameters.ApexParameters.ElutionParameters.ElutionEnd = apexElutionWindow.End;
                    parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold = initialPair.LowEnergyThreshold;
                    parameters.ApexParameters.ThresholdParameters.ElevatedEnergyThreshold = initialPair.ElevatedEnergyThreshold;

                    if (!apex3DRunner.Run(parameters, rawFolder, AutoThresholdProcessingFiles.OutputFolder, PlgsCompatibilityMode.Off))
                    {
                        return false;
                    }
                    // The pair is recorded in the flag file only after Apex3D succeeds.
                    AutoThresholdProcessingFiles.UpdateThresholdsInApexFlagFile(initialPair);
                }
                finally
                {
                    // restore user settings so they will be persisted next time we save
                    parameters.ApexParameters.ElutionParameters.ElutionStart = elutionStartInMinutes;
                    parameters.ApexParameters.ElutionParameters.ElutionEnd = elutionEndInMinutes;
                    parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold = oldLeThreshold;
                    parameters.ApexParameters.ThresholdParameters.ElevatedEnergyThreshold = oldElevThreshold;
                }
            }

            // Results from both rounds share this list, so the final choice weighs every pair that
            // completed.
            var inspectionResults = new List<ThresholdInspectionResult>();
            foreach (ThresholdPair pair in tresholdPairSelector.GetInitialThresholdsToTry())
            {
                GetNumberOfProteinsHitsForThresholds(rawFolder, pair, inspectionResults, parameters.ApexParameters.ThresholdParameters);
            }

            // Failed pairs add nothing; if all failed, the method returns false with the user's
            // thresholds unchanged, and FindPreferredThreshold is never given an empty list.
            if (inspectionResults.Count == 0)
            {
                return false;
            }
            ThresholdInspectionResult bestResult = FindPreferredThreshold(inspectionResults);
            foreach (ThresholdPair pair in tresholdPairSelector.GetFocusedThresholdsAround(bestResult.ValuesUsed))
            {
                GetNumberOfProteinsHitsForThresholds(rawFolder, pair, inspectionResults, parameters.ApexParameters.ThresholdParameters);
            }

            bestResult = FindPreferredThreshold(inspectionResults);
            // Unlike the Apex3D overrides above, these assignments are kept: the chosen pair is
            // the workflow's result.
            parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold = bestResult.ValuesUsed.LowEnergyThreshold;
            parameters.ApexParameters.ThresholdParameters.ElevatedEnergyThreshold = bestResult.ValuesUsed.ElevatedEnergyThreshold;

            // Only the per-pair files go; the Apex3D output and flag file stay for later runs.
            CleanupTmpFiles();
            return true;
        }

        /// <summary>
        /// Treats counts within 10 percent (integer division) of the best as equal, then prefers
        /// the highest low energy threshold and, among those, the highest elevated one. With a best
        /// of 57 the buffer is 5, so results finding 52 to 62 proteins qualify. The best result is
        /// always inside its own bounds, so the filtered lists are never empty.
        /// </summary>
        private static ThresholdInspectionResult FindPreferredThreshold(List<ThresholdInspectionResult> inspectionResults)
        {
            ThresholdInspectionResult bestResultByProteinsFound = inspectionResults.MaxElement(r => r.ProteinsFound);
            int proteinsClosenessBuffer = bestResultByProteinsFound.ProteinsFound / 10;

            int lowerBound = bestResultByProteinsFound.ProteinsFound - proteinsClosenessBuffer,
                upperBound = bestResultByProteinsFound.ProteinsFound + proteinsClosenessBuffer;
            var choicesWithinProteinsFoundLimit = new List<ThresholdInspectionResult>();
            choicesWithinProteinsFoundLimit.AddRange(inspectionResults.Where(result => result.ProteinsFound >= lowerBound && result.ProteinsFound <= upperBound));

            int preferredLeThreshold = choicesWithinProteinsFoundLimit.MaxElement(c1 => c1.ValuesUsed.LowEnergyThreshold).ValuesUsed.LowEnergyThreshold;

            ThresholdInspectionResult bestResultAmongClosestHits =
                choicesWithinProteinsFoundLimit
                    .Where(c => c.ValuesUsed.LowEnergyThreshold == preferredLeThreshold)
                    .MaxElement(c => c.ValuesUsed.ElevatedEnergyThreshold);

            return bestResultAmongClosestHits;
        }

        private void GetNumberOfProteinsHitsForThresholds(IDirectoryInfo rawFolder, ThresholdPair thresholdPair, List<ThresholdInspectionResult> inspectionResults, ApexThresholdParameters parameters)
        {
            try
            {
                // Select3D filters the shared Apex3D output for this pair; Peptide3D then reads
                // Select3DOutput.
                select3DRunner.Run(thresholdPair, AutoThresholdProcessingFiles.Apex3DOutput, AutoThresholdProcessingFiles.OutputFolder);
            }
            catch (NullReferenceException)
            {
                // process was probably cancelled; bail out now
                return;
            }

            // The monitor lambda updates these locals by ref about once per updateInterval, giving
            // the peak working set and a call count for the duration.
            long peakWorkingSet = 0;
            int callCount = 0;
            TimeSpan updateInterval = TimeSpan.FromSeconds(1);
            peptide3DRunner.SetProcessMonitor(p =>
            {
                MseDataProcessing.Peptide3DMonitor(AutoThresholdProcessingFiles.OutputFolder, p, thresholdPair, ref peakWorkingSet, ref callCount);
            }, updateInterval);

            if (!peptide3DRunner.Run(rawFolder, AutoThresholdProcessingFiles.Select3DOutput, AutoThresholdProcessingFiles.OutputFolder))
            {
                return;
            }

            // Ion accounting parameters come from the threshold parameters, which also supply the
            // FASTA file used in IdentificationProcessing.
            IIonAccountingParameters iaParams = ionAccountingParamsFactory.CreateIaParamsFromThresholdParams(parameters);
            if (
                !iaParams.ExecuteWithTmpParamsFile(
                    tmpParamsFile => IdentificationProcessing(tmpParamsFile, parameters)))
            {
                return;
            }

            // The protein count is the number of lines in the protein output.
            int proteinsFound = CountLinesInFile(AutoThresholdProcessingFiles.IonAccountingProteinOutput);

            inspectionResults.Add(new ThresholdInspectionResult
            {
                ProteinsFound = proteinsFound,
                ValuesUsed = thresholdPair,
                PeakMemoryUsed = peakWorkingSet
            });

            // Duration is estimated as interval times monitor calls: 42 calls at one second log 42
            // seconds.
            LogAutomationDecisionData(AutoThresholdProcessingFiles.OutputFolder, thresholdPair, peakWorkingSet, TimeSpan.FromSeconds(updateInterval.TotalSeconds * callCount), proteinsFound);
        }

        private static void LogAutomationDecisionData(IDirectoryInfo outputFolder, ThresholdPair thresholdPair,
            long peakWorkingSet, TimeSpan runTime, int proteinsFound)
        {
            try
            {
                // The CSV log sits in the shared output folder and grows by one row per evaluated
                // pair.
                IFileInfo autoLogFile = outputFolder.CreateChildFileInfo("automation_log.csv");
                bool logCreating = !autoLogFile.Exists;

                // The byte order mark only opens a new log, not each appended row.
                using (var autoLog = new StreamWriter(autoLogFile.OpenWrite(), new UTF8Encoding(logCreating)))
                {
                    if (logCreating)
                    {
                        CsvWriting.WriteLine(CultureInfo.InvariantCulture, autoLog,
                            new[] { "Thresholds", "Time", "Duration", "PeakWorkingSet", "ProteinsFound" });
                    }
                    // OpenWrite starts at the beginning of an existing file, so the stream moves
                    // to its end before the row is written.
                    autoLog.BaseStream.Seek(0, SeekOrigin.End); // Append to file
                    // A row reads like "(150:30)", the UTC time in sortable "s" form, whole
                    // seconds, peak working set and protein count.
                    CsvWriting.WriteLine(CultureInfo.InvariantCulture, autoLog, new object[]
                    {
                        string.Format(CultureInfo.InvariantCulture, "({0}:{1})", thresholdPair.LowEnergyThreshold,
                            thresholdPair.ElevatedEnergyThreshold),
                        DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture), (long)runTime.TotalSeconds, peakWorkingSet,
                        proteinsFound,
                    });
                }
            }
            catch (Exception)
            {
                // this is just a diagnostic log; capture any read/write issues that may occur here so the rest of the workflow is unaffected
            }
        }

        private static int CountLinesInFile(IFileInfo ionAccountingOutput)
        {
            using (TextReader reader = ionAccountingOutput.OpenText())
            {
                int lineCount = 0;

                // Each ReadLine that returns text adds one; an empty file gives 0.
                while (reader.ReadLine() != null)
                {
                    lineCount += 1;
                }

                return lineCount;
            }
        }

        /// <summary>
        /// Unlike CleanupTmpFiles, this also removes the Apex3D flag file and output; a missing
        /// output folder means nothing to delete.
        /// </summary>
        public void DeleteBackgroundProcessingData()
        {
            if (!AutoThresholdProcessingFiles.OutputFolder.Exists)
            {
                return;
            }
            AutoThresholdProcessingFiles.OutputFolder.CreateChildFileInfo(AutoThresholdProcessingFiles.Apex3DFlagFilename).Delete();
            AutoThresholdProcessingFiles.Apex3DOutput.Delete();
            CleanupTmpFiles();
        }

        private void CleanupTmpFiles()
        {
            AutoThresholdProcessingFiles.Select3DOutput.Delete();
            AutoThresholdProcessingFiles.Peptide3DOutput.Delete();
            AutoThresholdProcessingFiles.IonAccountingOutput.Delete();
            AutoThresholdProcessingFiles.IonAccountingProteinOutput.Delete();
            AutoThresholdProcessingFiles.IonAccountingPeptideOutput.Delete();
            AutoThresholdProcessingFiles.IonAccountingFragmentOutput.Delete();
        }
    }
}
