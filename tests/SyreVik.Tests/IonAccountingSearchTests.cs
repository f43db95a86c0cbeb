/*
 * SearchedSample is an xUnit class fixture, built once for IonAccountingSearchTests. It copies the
 * sample raw folder into two run folders and runs background MSe extraction for each into the
 * analysis folder. It then runs one Ion Accounting search over both runs and keeps the results and
 * progress reports. The tests read this shared state: the results, each run's output files through
 * Files, and the same analysis folder through ReadResults. Dispose deletes the temporary root with
 * everything written under it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading;
using MsmsImportExport;
using Nonlinear.Lcms.Search;
using Nonlinear.Rothbury.Core;
using TorneVex.BinaryFormat;
using Xunit;

namespace SyreVik.Tests
{
    /// <summary>
    /// Two runs of the MSe sample given their background processing (Apex3D then Peptide3D into
    /// &lt;analysis&gt;/&lt;run&gt;.msE), then searched against the sample FASTA as PerformSearch
    /// does.
    /// </summary>
    public class SearchedSample : IDisposable
    {
        /// <summary>
        /// Each run name is also the raw folder name ("mse_sample.raw") and the Run value on that
        /// run's peptide results.
        /// </summary>
        public static readonly string[] RunNames = { "mse_sample", "mse_sample_b" };

        public SearchedSample()
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            AnalysisFolder = new DiskDirectoryInfo(Root.CreateSubdirectory("analysis"));
            // Dead-time and lock-mass correction are on, and the MSe workflow uses manual
            // thresholds; every run is extracted with these same settings.
            var processing = new ProcessingParameters(new DeadTimeCorrectionFolderParameters { UserHasRequestedDeadTimeCorrection = true },
                new LockMassCorrectionParameters { DoCorrection = true, ExpectedMz = 785.8421 }, new ApexParameters { PerformMseWorkflow = true, ThresholdParameters = new ApexThresholdParameters { ThresholdMode = ApexThresholdMode.Manual } });
            Runs = RunNames.Select(name =>
            {
                var raw = Root.CreateSubdirectory(name + ".raw");
                // Both runs get copies of the same mse_sample.raw files, so each run is expected
                // to yield the same proteins.
                foreach (var file in Directory.GetFiles(ReaderExportTests.Sample("mse_sample.raw")))
                {
                    File.Copy(file, Path.Combine(raw.FullName, Path.GetFileName(file)));
                }
                // This writes the run's extraction output under AnalysisFolder. RunSearch below
                // needs that output, so extraction runs first for every run.
                MseDataProcessing.Create(name, AnalysisFolder, CancellationToken.None, new MseToolRunnerFactory(new ExecutingAssemblyInfo(), new SystemEnvironment(), new FeatureSwitches()))
                    .BackgroundExtract(processing, new DiskDirectoryInfo(raw), null);
                // The cast makes Select yield IRun[] rather than SampleRun[].
                return (IRun)new SampleRun(name, raw);
            }).ToArray();

            Search = new IonAccountingSearch { AnalysisFolder = AnalysisFolder };
            // Progress.Add collects each SearchProgressDescription that RunSearch reports. The
            // search runs once here, and every test shares its Results.
            Results = Search.RunSearch(Runs, Parameters(ReaderExportTests.Sample("sample.fasta")), Observer.Create<SearchProgressDescription>(Progress.Add), CancellationToken.None);
        }

        public DirectoryInfo Root { get; }
        public IDirectoryInfo AnalysisFolder { get; }
        public IRun[] Runs { get; }
        public IonAccountingSearch Search { get; }
        public ISearchResults Results { get; }
        public List<SearchProgressDescription> Progress { get; } = new List<SearchProgressDescription>();

        /// <summary>
        /// Returns the files MseDataProcessing keeps for one run under the analysis folder, such as
        /// IonAccountingOutput and Peptide3DOutput.
        /// </summary>
        public MseDataProcessingFiles Files(string run)
        {
            return new MseDataProcessingFiles(MseDataProcessing.GetOutputFolder(AnalysisFolder, run), run);
        }

        /// <summary>
        /// The fixture and the failure test both use these parameters: both tolerances are -1 and
        /// there are no modifications.
        /// </summary>
        public static IonAccountingParameters Parameters(string fasta)
        {
            return new IonAccountingParameters
            {
                Database = new FastaDatabase("sample", FastaParsingRules.StandardSpaced, fasta, false),
                DigestReagent = new DigestReagent("Trypsin", "/K-\\P/R-\\P", true),
                MaxMissedCleavages = 1,
                Modifications = Enumerable.Empty<PostTranslationalModification>(),
                MinimumFragmentsPerPeptide = 1,
                MinimumFragmentsPerProtein = 3,
                MinimumPeptidesPerProtein = 1,
                PeptideMassTolerance = -1,
                FragmentIonMassTolerance = -1,
                MaximumProteinMass = 250,
                MaximumProteinMassUnit = MassUnit.KiloDalton,
                FalseDiscoveryRate = 4
            };
        }

        /// <summary>
        /// The recursive delete removes the raw copies, the analysis folder and the "unprocessed"
        /// folder that one test adds.
        /// </summary>
        public void Dispose()
        {
            Root.Delete(true);
        }

        /// <summary>
        /// A run as the host gives it; its reference spectrum index is its retention time in
        /// seconds.
        /// </summary>
        private class SampleRun : IRun
        {
            public SampleRun(string name, DirectoryInfo source)
            {
                Name = name;
                Source = source;
            }

            public string Name { get; }
            public DirectoryInfo Source { get; }

            /// <summary>
            /// The retention time in seconds is used as the index, so 6 minutes gives 360.
            /// </summary>
            public double ToReferenceSpectrumIndex(TimeSpan retentionTime)
            {
                return retentionTime.TotalSeconds;
            }
        }
    }

    public class IonAccountingSearchTests : IClassFixture<SearchedSample>
    {
        /// <summary>
        /// Each of these accessions is expected once per run.
        /// </summary>
        private static readonly string[] SampleProteins = { "Cytochrome", "Myoglobin", "Ubiquitin" };
        private readonly SearchedSample sample;

        public IonAccountingSearchTests(SearchedSample sample)
        {
            this.sample = sample;
        }

        [Fact]
        public void RunSearch_SearchesEachRunForTheSampleProteinsPeptidesAndFragments()
        {
            // There is one progress report per run, in run order, each giving its index and
            // "Searching" followed by the run name.
            Assert.Equal(new[] { "0 Searching mse_sample", "1 Searching mse_sample_b" }, sample.Progress.Select(p => p.RunIndex + " " + p.Description));
            Assert.All(SearchedSample.RunNames, run => Assert.True(sample.Files(run).IonAccountingOutput.Exists));
            // Two runs of the same data give each of the three proteins twice. Sorting both sides
            // makes the comparison independent of result order.
            Assert.Equal(SampleProteins.Concat(SampleProteins).OrderBy(a => a), sample.Results.Proteins.Select(p => p.Accession).OrderBy(a => a));
            Assert.All(sample.Results.Proteins, p => Assert.Equal("sample", p.Database));

            foreach (var run in SearchedSample.RunNames)
            {
                var peptides = sample.Results.Peptides.Where(p => p.Run == run).ToList();
                // Each run needs at least 20 peptides; on failure the message names the run and
                // its count.
                Assert.True(peptides.Count >= 20, run + ": " + peptides.Count + " peptides");
                // Single also fails if MQIFVK appears more than once in a run.
                var ubiquitin = peptides.Single(p => p.Sequence == "MQIFVK");
                Assert.Equal(new[] { "Ubiquitin" }, ubiquitin.ProteinAccessions);
                // The m/z must be within 0.01 of MH+ 765.4327 converted at the peptide's own
                // reported charge, so the check holds for whichever charge was found.
                Assert.InRange(ubiquitin.Mz, MassCharge.FromMHPlus(765.4327, ubiquitin.Charge).MZ - 0.01, MassCharge.FromMHPlus(765.4327, ubiquitin.Charge).MZ + 0.01);
                Assert.InRange(ubiquitin.RetentionTime.TotalMinutes, 5.9, 6.1);
                Assert.All(peptides, p => Assert.NotEmpty(p.Fragments));
                // The fragments must include a Y ion at position 2, charge 1, within 0.01 of m/z
                // 246.1812.
                Assert.Contains(ubiquitin.Fragments, f => f.IonType == "Y" && f.Position == 2 && f.Charge == 1 && Math.Abs(f.Mz - 246.1812) < 0.01);
            }
        }

        [Fact]
        public void RunSearch_ThrowsWhenIonAccountingFailsForARunWithoutPeptide3DOutput()
        {
            // A separate search over a fresh folder leaves the fixture's results untouched.
            var search = new IonAccountingSearch { AnalysisFolder = new DiskDirectoryInfo(sample.Root.CreateSubdirectory("unprocessed")) };
            var run = sample.Runs[0];
            // Only the run's empty output folder is created; nothing has been extracted into it.
            Directory.CreateDirectory(MseDataProcessing.GetOutputFolder(search.AnalysisFolder, run.Name).FullName);
            var progress = new List<SearchProgressDescription>();
            var errors = new ErrorListener();
            // Trace.Listeners is process-wide, so the listener is removed in finally to stop it
            // catching other tests' messages.
            Trace.Listeners.Add(errors);
            try
            {
                Assert.Throws<InvalidOperationException>(() => search.RunSearch(new[] { run },
                    SearchedSample.Parameters(ReaderExportTests.Sample("sample.fasta")), Observer.Create<SearchProgressDescription>(progress.Add), CancellationToken.None));
            }
            finally
            {
                Trace.Listeners.Remove(errors);
            }
            // The run was reported once before the failure ended the search.
            Assert.Single(progress);
            // The exit code reaches the test only through the trace listener; the exception
            // message itself is not checked.
            Assert.Contains("Ion Accounting failed with exit code 255.", errors.Messages);
        }

        /// <summary>
        /// TraceListener's abstract Write and WriteLine must be overridden, but they do nothing
        /// here. Only messages sent through TraceEvent with a message string are collected.
        /// </summary>
        private class ErrorListener : TraceListener
        {
            public readonly List<string> Messages = new List<string>();

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                Messages.Add(message);
            }

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
            }
        }

        [Fact]
        public void ReadResults_ReadsTheHitsOfEveryRunFolder()
        {
            // Results are read back only from the files under the analysis folder path; proteins
            // read this way carry no database name.
            var read = sample.Search.ReadResults(new[] { sample.AnalysisFolder.FullName }, CancellationToken.None);

            Assert.Equal(sample.Results.Proteins.Select(p => p.Accession).OrderBy(a => a), read.Proteins.Select(p => p.Accession).OrderBy(a => a));
            Assert.All(read.Proteins, p => Assert.Null(p.Database));
            // Peptides are compared as sorted strings of run, sequence, charge, m/z, drift and
            // fragment count. Order does not matter, but every listed value must match.
            Assert.Equal(
                sample.Results.Peptides.Select(p => string.Join(" ", p.Run, p.Sequence, p.Charge, p.Mz, p.Drift, p.Fragments.Count)).OrderBy(p => p),
                read.Peptides.Select(p => string.Join(" ", p.Run, p.Sequence, p.Charge, p.Mz, p.Drift, p.Fragments.Count)).OrderBy(p => p));
        }

        [Fact]
        public void MgfExport_ReadsAPrecursorSpectrumForEachPeptideSearchedInTheRun()
        {
            foreach (var run in SearchedSample.RunNames)
            {
                using (var stream = sample.Files(run).Peptide3DOutput.OpenRead())
                {
                    var reader = new BinaryFileReader(stream);
                    // The AMRT reader, the indexed product spectra and the charge clusters are all
                    // read through this one reader over the same stream.
                    var amrtReader = Peptide3DAmrtReader.Initialise(reader);
                    var productSpectra = Peptide3DProductSpectrumReader.ReadAllIndexed(reader);
                    int count;
                    // Precursors are the clusters flagged as precursor that have a non-empty list
                    // of product spectra. count receives the number of all clusters read.
                    var precursors = Peptide3DChargeClusterReader.ReadSequentially(reader, out count)
                        .Where(c => c.AmrtKey.IsPrecursor && productSpectra.ContainsKey(c.AmrtKey.AmrtID) && productSpectra[c.AmrtKey.AmrtID].Length != 0)
                        .ToList();

                    // The filter must drop at least one cluster.
                    Assert.True(count > precursors.Count);
                    foreach (var peptide in sample.Results.Peptides.Where(p => p.Run == run))
                    {
                        // First throws, failing the test, when no precursor lies within 0.01 m/z
                        // and 0.05 min of the peptide.
                        var cluster = precursors.First(c => Math.Abs(MassCharge.FromMHPlus(c.MHPlus, c.Charge).MZ - peptide.Mz) < 0.01 &&
                                                            Math.Abs(c.RetentionTime - peptide.RetentionTime.TotalMinutes) < 0.05);
                        // Each index in the precursor's product list is read through the AMRT
                        // reader to get the product ion.
                        var products = productSpectra[cluster.AmrtKey.AmrtID].Select(index => amrtReader.Read(index, false).Value).ToList();
                        // Every fragment must match a product ion of that precursor within 0.001
                        // m/z, with each product converted at its most intense ion charge.
                        Assert.All(peptide.Fragments, f => Assert.Contains(products, p => Math.Abs(MassCharge.FromMHPlus(p.MHPlus, p.MostIntenseIonCharge).MZ - f.Mz) < 0.001));
                    }
                }
            }
        }
    }
}
