/*
 * Drives the reader API's MSe background processing on a sample raw folder. Parameters builds
 * serialized processing parameters for a chosen threshold mode. Ensure checks that processing is
 * available and then runs it into a temporary analysis directory. AssertDone checks the done
 * markers and the spectrum file under mse_sample.msE. Together the tests cover manual thresholds,
 * automatic thresholds driven by thresholds.txt and a FASTA file, cancellation, a failing tool, a
 * repeated call and a deletion marker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nonlinear.RawDataReader.Interfaces;
using Nonlinear.Rothbury.Core;
using Xunit;

namespace SyreVik.Tests
{
    /// <summary>
    /// The MSe background processing as the host asks the reader export for it; the tools run
    /// from beside SyreVik.dll, where the build puts them.
    /// </summary>
    public class BackgroundProcessingTests : IDisposable
    {
        private readonly LcmsDriftTimeReaderApi reader = new LcmsDriftTimeReaderApi();
        /// <summary>
        /// Each instance creates its own GUID-named analysis directory when it is built, and
        /// Dispose removes it recursively.
        /// </summary>
        private readonly DirectoryInfo analysis = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        private readonly string folder = ReaderExportTests.Sample("mse_sample.raw");

        public void Dispose()
        {
            analysis.Delete(true);
        }

        private string Output(string name)
        {
            // Outputs go to a folder named after the sample with the .msE suffix.
            return Path.Combine(analysis.FullName, "mse_sample.msE", name);
        }

        private byte[] Parameters(ApexThresholdMode mode, string fastaFile = null)
        {
            var sample = reader.ChooseSample(folder, Polarity.Positive, new[] { new KeyValuePair<string, object>("LockMassValue", "785.8421") });
            var parameters = new ProcessingParameters(sample.Parameters);
            // The MSe workflow is switched on with an LE threshold of 250 and an HE threshold of
            // 150. FastaFile stays null unless a test passes one.
            parameters.ApexParameters.PerformMseWorkflow = true;
            parameters.ApexParameters.ThresholdParameters = new ApexThresholdParameters
            {
                ThresholdMode = mode,
                LowEnergyThreshold = 250,
                ElevatedEnergyThreshold = 150,
                FastaFile = fastaFile,
                FastaParsingRules = FastaParsingRules.StandardSpaced
            };
            return parameters.Serialize();
        }

        private void Ensure(byte[] parameters, CancellationToken cancellation = default(CancellationToken))
        {
            // Availability is asserted before the run, so a parameter set that cannot be processed
            // fails here rather than inside the processing.
            Assert.True(reader.CanBackgroundProcessingBePerformed(folder, parameters).IsAvailable);
            reader.EnsureAnyBackgroundProcessingGetsDone(folder, parameters, analysis, cancellation, () => TimeSpan.FromMinutes(2));
        }

        private void AssertDone(byte[] parameters)
        {
            Assert.False(reader.IsBackgroundProcessingRequired(folder, analysis, parameters));
            Assert.True(File.Exists(Output("Apex3D.done")));
            Assert.True(File.Exists(Output("Peptide3D.done")));
            Assert.True(new FileInfo(Output("mse_sample_Pep3D_Spectrum.bin")).Length > 0);
            // The intermediate Apex3D results file must not be left behind, even though both done
            // markers remain.
            Assert.False(File.Exists(Output("mse_sample_Apex3D.bin")));
        }

        [Fact]
        public void FixedThresholds_RunApex3DThenPeptide3D()
        {
            var parameters = Parameters(ApexThresholdMode.Manual);
            // Processing is required before the first run.
            Assert.True(reader.IsBackgroundProcessingRequired(folder, analysis, parameters));

            Ensure(parameters);

            AssertDone(parameters);
            // Manual thresholds must not create the .ta automation folder.
            Assert.False(Directory.Exists(Path.Combine(analysis.FullName, "mse_sample.ta")));
            var log = File.ReadAllLines(Path.Combine(analysis.FullName, "MSe_timer.log"));
            Assert.Equal("Starting MSe processing on mse_sample.raw", log[0]);
            Assert.StartsWith("MSe processing took (minutes): ", log[1]);
        }

        [Fact]
        public void AutomaticThresholds_TryEachPairOfTheThresholdsTextThroughTheSearch()
        {
            // The blank middle line has to be skipped, leaving the single pair 250 and 75.
            File.WriteAllText(Path.Combine(analysis.FullName, "thresholds.txt"), string.Join(Environment.NewLine, "250", "", "75"));
            // Automatic mode without a FASTA file must be reported as not available.
            Assert.False(reader.CanBackgroundProcessingBePerformed(folder, Parameters(ApexThresholdMode.Automatic)).IsAvailable);
            var parameters = Parameters(ApexThresholdMode.Automatic, ReaderExportTests.Sample("sample.fasta"));

            Ensure(parameters);

            AssertDone(parameters);
            var automation = Path.Combine(analysis.FullName, "mse_sample.ta");
            // The automation folder's Apex3D.done must hold the two thresholds that were used.
            Assert.Equal(new[] { "250", "75" }, File.ReadAllLines(Path.Combine(automation, "Apex3D.done")));
            var log = File.ReadAllLines(Path.Combine(automation, "automation_log.csv"));
            Assert.Equal(2, log.Length);
            // The header and the three proteins of the sample.
            Assert.Matches(@"^\(250:75\),[-0-9T:]+,\d+,\d+,4$", log[1]);
            // The final protein CSV must not be kept in the automation folder.
            Assert.False(File.Exists(Path.Combine(automation, "mse_sample_IA_final_protein.csv")));
            Assert.Contains("Threshold automation took (minutes): ", File.ReadAllText(Path.Combine(analysis.FullName, "MSe_timer.log")));
        }

        [Fact]
        public void Cancellation_EndsTheRunningToolAndLeavesTheWorkUndone()
        {
            var parameters = Parameters(ApexThresholdMode.Manual);

            using (var cancellation = new CancellationTokenSource())
            {
                // LongRunning gives the processing its own thread while this test polls for the
                // working folder.
                var processing = Task.Factory.StartNew(() => Ensure(parameters, cancellation.Token), TaskCreationOptions.LongRunning);
                // The runner makes the working folder just before it starts Apex3D.
                while (!Directory.Exists(Path.Combine(analysis.FullName, "mse_sample.msE")) && !processing.IsCompleted)
                {
                    // The loop also stops once the task has finished, so the test cannot wait
                    // forever if the folder never appears.
                    Thread.Sleep(10);
                }
                cancellation.Cancel();
                // Wait would rethrow any exception from Ensure, so the cancelled run has to end
                // without throwing.
                processing.Wait();
            }

            Assert.True(reader.IsBackgroundProcessingRequired(folder, analysis, parameters));
            // After cancellation the working folder must hold no files and processing must still
            // be required.
            Assert.Equal(new string[0], Directory.GetFiles(Path.Combine(analysis.FullName, "mse_sample.msE")));
        }

        [Fact]
        public void AFailingTool_StopsTheProcessingWithItsMessage()
        {
            var parameters = Parameters(ApexThresholdMode.Manual);
            // An empty raw folder has to make Apex3D exit with code 2.
            var empty = analysis.CreateSubdirectory("empty.raw");
            var messages = new StringWriter();
            var listener = new TextWriterTraceListener(messages);
            // The failure message is expected through Trace, so a listener collects it. The
            // listener is removed in finally because Trace.Listeners is shared by the whole
            // process.
            Trace.Listeners.Add(listener);
            try
            {
                // The reader is called directly rather than through Ensure, so no availability
                // assertion is made for the empty folder.
                reader.EnsureAnyBackgroundProcessingGetsDone(empty.FullName, parameters, analysis, CancellationToken.None, () => TimeSpan.Zero);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("Apex3D failed with exit code 2.", messages.ToString());
            Assert.True(reader.IsBackgroundProcessingRequired(empty.FullName, analysis, parameters));
            Assert.Equal(new string[0], Directory.GetFiles(Path.Combine(analysis.FullName, "empty.msE")));
        }

        [Fact]
        public void CalledAgain_FindsTheWorkDone()
        {
            var parameters = Parameters(ApexThresholdMode.Manual);
            Ensure(parameters);
            // The first write time is kept to show that a second call does not rewrite the
            // spectrum.
            var written = File.GetLastWriteTimeUtc(Output("mse_sample_Pep3D_Spectrum.bin"));

            Ensure(parameters);

            AssertDone(parameters);
            Assert.Equal(written, File.GetLastWriteTimeUtc(Output("mse_sample_Pep3D_Spectrum.bin")));
        }

        [Fact]
        public void DeletionMarker_MakesTheNextCallRedoTheWork()
        {
            var parameters = Parameters(ApexThresholdMode.Manual);
            Ensure(parameters);
            var written = File.GetLastWriteTimeUtc(Output("mse_sample_Pep3D_Spectrum.bin"));
            // A separate MseDataProcessing for the same sample and directory marks the results for
            // deletion. This has to make processing required again.
            MseDataProcessing.Create("mse_sample", new DiskDirectoryInfo(analysis), CancellationToken.None,
                                     new MseToolRunnerFactory(new ExecutingAssemblyInfo(), new SystemEnvironment(), new FeatureSwitches()))
                             .MarkBackgroundProcessingDataForDeletion();
            Assert.True(reader.IsBackgroundProcessingRequired(folder, analysis, parameters));

            Ensure(parameters);

            AssertDone(parameters);
            // After the rerun, the ProcessingDataDeletionPending file must be gone and the
            // spectrum must be newer than before.
            Assert.False(File.Exists(Output("ProcessingDataDeletionPending")));
            Assert.True(File.GetLastWriteTimeUtc(Output("mse_sample_Pep3D_Spectrum.bin")) > written);
        }
    }
}
