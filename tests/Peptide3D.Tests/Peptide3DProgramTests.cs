/*
 * Runs Peptide3D in-process by invoking its assembly entry point with the plug-in's command line,
 * feeds it apex files built from the synthetic peptides in PeptideIons, and checks the binary,
 * XML, PKL, MGF, CSV and log outputs. Each test gets a fresh GUID directory under the temp path,
 * which Dispose deletes. SampleDir is the exception and is kept. Test parallelization is disabled
 * for the whole assembly because one test redirects Console.Error, which is process-wide, and
 * concurrent runs would mix their console output into its capture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BinaryFormat;
using Talrelor.Schema;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peptide3D.Tests
{
    public class Peptide3DProgramTests : IDisposable
    {
        /// <summary>
        /// The peptide input stays here after the run, for the README commands.
        /// </summary>
        private static readonly string SampleDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes into its own directory
        /// and cannot see another test's outputs.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Peptide3D.Tests", Guid.NewGuid().ToString("N"));
        private readonly string _outDir;

        public Peptide3DProgramTests()
        {
            // SampleDir is created but never deleted, so the apex file written there by the first
            // test outlives the run.
            Directory.CreateDirectory(SampleDir);
            _outDir = Path.Combine(_dir, "out");
            Directory.CreateDirectory(_outDir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the out, filter and user subdirectories and the
            // generated input files.
            Directory.Delete(_dir, true);
        }

        private static int Run(Type inAssembly, params string[] args)
        {
            // The argument array is wrapped in an object array so that the whole string[] reaches
            // Main as its single parameter. The cast requires Main to return int. An exception
            // thrown by Main arrives wrapped in a TargetInvocationException.
            return (int)inAssembly.Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        private static int Run(params string[] args)
        {
            return Run(typeof(Talrelor.Schema.ChargeCluster), args);
        }

        /// <summary>
        /// The command line the plug-in starts Peptide3D with.
        /// </summary>
        private string[] PluginArgs(string input, params string[] more)
        {
            // Extra arguments are appended after these defaults, so a test passing "-WriteXML",
            // "1" relies on the later value overriding the "0" given here.
            return new[] { "-inputFileName", input, "-outputDirName", _outDir, "-WriteBinary", "1", "-WriteXML", "0",
                           "-clusMzFwhmFraction", "0.1428", "-amrtMzFwhmFraction", "0.219", "-amrtChFWHMFraction", "0.25" }
                .Concat(more).ToArray();
        }

        private static string Input(string dir, bool hasIMS)
        {
            return Select3D.Tests.ApexFile.Write(dir, PeptideIons.Peaks(hasIMS), hasIMS);
        }

        private static double[] Precursors()
        {
            // Follows the order of Peptides, whose retention times rise from 12 to 18 to 24
            // minutes. That order matches the precursors sorted by rt in AssertSpectrumTables.
            return PeptideIons.Peptides.Select(p => PeptideIons.MHPlus(p.Item1)).ToArray();
        }

        /// <summary>
        /// Each peptide is one precursor AMRT (MH+ within 5 ppm) holding one charge cluster per
        /// charge it was given, and its product spectrum holds its b and y fragments.
        /// </summary>
        private static void AssertSpectrumTables(string spectrumFile)
        {
            var reader = new BinaryFileReader(spectrumFile);
            var amrts = reader.GetRecords<AMRT>().ToList();
            var precursors = amrts.Where(a => a.isPrecursor).OrderBy(a => a.rt).ToList();
            Assert.Equal(3, precursors.Count);
            // Example: ESTLHLVLR has MH+ of about 1067.6208, so the 5 ppm limit allows an error of
            // about 0.0053 Da.
            Assert.All(precursors.Zip(Precursors(), (a, mh) => Math.Abs(a.mhPlus - mh) / mh * 1e6), ppm => Assert.True(ppm < 5));

            var clusters = reader.GetRecords<ChargeCluster>().Where(c => c.isPrecursor).ToList();
            // Charges with a zero share are never written, so TLSDYNIQK gets only charges 1 and 2,
            // and TITLEVEPSDTIENVK gets only charges 2 and 3.
            Assert.Equal(new[] { "1,2,3", "1,2", "2,3" },
                         precursors.Select(a => string.Join(",", clusters.Where(c => c.amrtID == a.amrtID).Select(c => c.charge).OrderBy(z => z))));
            var ions = clusters.SelectMany(c => c.isotopeIDs).ToList();
            // No isotope peak may be claimed by two charge clusters.
            Assert.Equal(ions.Count, ions.Distinct().Count());

            var spectra = reader.GetRecords<ProductSpectrum>().ToDictionary(s => s.precursorAmrtID, s => s.productIDs);
            for (int i = 0; i < 3; i++)
            {
                string sequence = PeptideIons.Peptides[i].Item1;
                var products = amrts.Where(a => !a.isPrecursor && spectra[precursors[i].amrtID].Contains(a.amrtID)).ToList();
                // Cut points run from 2 to Length-2, which gives Length-3 cuts, each yielding one
                // b and one y ion. ESTLHLVLR therefore expects 12 products, and each fragment's
                // two isotope peaks must form a single AMRT.
                Assert.Equal(2 * (sequence.Length - 3), products.Count);
                Assert.All(products, p => Assert.Equal(PeptideIons.Peptides[i].Item2, p.rt, 3));
            }

            var schema = reader.GetRecordSchema("AMRT");
            Assert.Equal(FieldType.ftINTEGER, schema.Columns["FidCharge"].columnFieldType);
            Assert.Equal(FieldType.ftDOUBLE, schema.Columns["FidDrift"].columnFieldType);
            Assert.Equal(FieldType.ftTINYINT, reader.GetRecordSchema("ChargeCluster").Columns["Charge"].columnFieldType);
        }

        [Fact]
        public void PluginCommandLineOnApex3DWritesTheSpectrumTables()
        {
            // Writing the input to SampleDir keeps it after the test finishes.
            var input = Input(SampleDir, true);

            Assert.Equal(0, Run(PluginArgs(input)));

            AssertSpectrumTables(Path.Combine(_outDir, "run_Pep3D_Spectrum.bin"));
            Assert.False(File.Exists(Path.Combine(_outDir, "run_Pep3D_Spectrum.xml")));
        }

        [Fact]
        public void PluginCommandLineOnSelect3DOutputWritesTheSpectrumTables()
        {
            var filterDir = Path.Combine(_dir, "filter");
            Directory.CreateDirectory(filterDir);
            // Select3D runs first with count thresholds of 100 and writes run_ApexFilter.bin.
            // Peptide3D then reads that filtered file instead of the raw apex file.
            Assert.Equal(0, Run(typeof(Talrelor.Select3D.InputParams), "-inputFileName", Input(_dir, true), "-outputDirName", filterDir,
                                "-outputIonsCSV", "0", "-leThresholdCounts", "100", "-heThresholdCounts", "100", "-outputUserDirName", filterDir));

            Assert.Equal(0, Run(PluginArgs(Path.Combine(filterDir, "run_ApexFilter.bin"))));

            AssertSpectrumTables(Path.Combine(_outDir, "run_Pep3D_Spectrum.bin"));
        }

        /// <summary>
        /// A peptide whose monoisotopic ion lies outside the isotope tolerance but inside its m/z
        /// width, and peaks just before the cluster, still gets its monoisotopic mass.
        /// </summary>
        [Fact]
        public void MonoisotopeJustBeforeTheClusterKeepsTheMonoisotopicMass()
        {
            const string sequence = "EGIPPDQQRLIYAGKQLEDGR";
            double mh = PeptideIons.MHPlus(sequence);
            double[] isotopes = PeptideIons.Isotopes(mh, 4);
            var peaks = new List<Peak>();
            for (int k = 0; k < isotopes.Length; k++)
            {
                // The charge-3 isotope m/z is (MH+ minus proton plus k times C13) divided by 3,
                // plus a proton. Only the monoisotope is shifted by 20 ppm and given an apex 0.01
                // min earlier.
                double mz = ((mh - PeptideIons.Proton + k * PeptideIons.C13) / 3 + PeptideIons.Proton) * (k == 0 ? 1 + 20e-6 : 1);
                peaks.Add(Select3D.Tests.ApexFile.Ion(k + 1, true, mz, k == 0 ? 23.99f : 24f, 60, (float)(200000 * isotopes[k])));
            }

            Assert.Equal(0, Run(PluginArgs(Select3D.Tests.ApexFile.Write(_dir, peaks))));

            var precursor = new BinaryFileReader(Path.Combine(_outDir, "run_Pep3D_Spectrum.bin")).GetRecords<AMRT>().Single(a => a.isPrecursor);
            // If the monoisotope were dropped, the reported mass would shift by about one C13
            // spacing (1.003 Da), far beyond this two-decimal tolerance.
            Assert.Equal(mh, precursor.mhPlus, 2);
        }

        /// <summary>
        /// The fields, rows and bins the IADBs spectrum reader takes from the XML.
        /// </summary>
        [Fact]
        public void WriteXmlWritesTheSpectrumXml()
        {
            Assert.Equal(0, Run(PluginArgs(Input(_dir, true), "-WriteXML", "1")));

            var xml = XDocument.Load(Path.Combine(_outDir, "run_Pep3D_Spectrum.xml"));
            // Fragmentation level 0 selects the precursor format. Names are upper-cased, so the
            // comparison ignores case.
            var fields = xml.Descendants("FORMAT").First(f => (string)f.Attribute("FRAGMENTATION_LEVEL") == "0")
                            .Elements("FIELD").Select(f => ((string)f.Attribute("NAME")).ToUpper()).ToList();
            Assert.Subset(new HashSet<string>(fields), new HashSet<string> { "MASS", "INTENSITY", "MASSSD", "INTENSITYSD", "LE_ID", "AVERAGECHARGE", "Z", "RT", "RTSD" });
            // Blank and whitespace-only lines are dropped, so only one data row per precursor is
            // counted.
            var rows = xml.Descendants("DATA").Single().Value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                          .Where(l => l.Trim().Length > 0).ToList();
            Assert.Equal(3, rows.Count);
            var bins = xml.Descendants("PRECURSOR_BIN").ToList();
            Assert.Equal(3, bins.Count);
            // Expects the first bin to hold the 12 fragment IDs of ESTLHLVLR.
            Assert.Equal(2 * ("ESTLHLVLR".Length - 3), ((string)bins[0].Attribute("HE_ID")).Split(',').Length);
        }

        /// <summary>
        /// Without ion mobility the bins are collapsed to the AMRT: one PKL and one MGF block per
        /// precursor, the precursor as MH+ at charge 1.
        /// </summary>
        [Fact]
        public void PklAndMgfOutputWriteOneBlockPerPrecursor()
        {
            // Passing false puts every drift at 0, and turning off the binary output leaves only
            // the PKL and MGF files.
            Assert.Equal(0, Run(PluginArgs(Input(_dir, false), "-WriteBinary", "0", "-bPKLOutput", "1", "-bMGFOutput", "1")));

            // Blocks are split on a blank line, with either line ending accepted.
            var pkl = File.ReadAllText(Path.Combine(_outDir, "run_Pep3DAMRT.pkl")).Split(new[] { "\n\n", "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, pkl.Length);
            // The first token of each block is the precursor mass, compared with the expected MH+
            // at two decimals.
            Assert.Equal(Precursors().Select(mh => mh.ToString("F2")), pkl.Select(b => double.Parse(b.Split(' ')[0]).ToString("F2")));
            var mgf = File.ReadAllLines(Path.Combine(_outDir, "run_Pep3DAMRT.mgf"));
            Assert.Equal(3, mgf.Count(l => l == "BEGIN IONS"));
            Assert.Equal(3, mgf.Count(l => l == "CHARGE=1+"));
            // Each block is one header line plus the 12 fragment lines of ESTLHLVLR.
            Assert.Equal(1 + 2 * ("ESTLHLVLR".Length - 3), pkl[0].Trim().Split('\n').Length);
        }

        [Fact]
        public void UserDirectoryGetsTheCsvBinsAndLog()
        {
            var userDir = Path.Combine(_dir, "user");
            Assert.Equal(0, Run(PluginArgs(Input(_dir, true), "-outputUserDirName", userDir, "-WriteBinningFile", "1")));

            var csv = File.ReadAllLines(Path.Combine(userDir, "run_Pep3DAMRT.csv"));
            // The input has 28 low-energy peaks (12 + 8 + 8 isotopes) and 100 elevated-energy
            // peaks (25 cuts times 2 fragments times 2 isotopes). The log's 50 HE AMRTs are those
            // 25 cuts times b and y.
            Assert.Equal(28 + 100, csv.Count(l => l.StartsWith("1,") || l.StartsWith("2,")));
            Assert.True(File.ReadAllLines(Path.Combine(userDir, "run_Pep3D_bins.csv")).Length > 3);
            Assert.Contains("Found 3 LE Amrts, 50 HE Amrts", File.ReadAllText(Path.Combine(userDir, "run_Pep3DLog.txt")));
        }

        [Theory]
        [InlineData("-help")]
        [InlineData("-bogus", "1")]
        [InlineData("-inputFileName")]
        [InlineData("-WriteBinary", "0", "-WriteXML", "0", "-bPKLOutput", "0", "-bMGFOutput", "0")]
        public void HelpAndBadArgumentsPrintTheUsageAndFail(params string[] args)
        {
            var error = new StringWriter();
            var stdErr = Console.Error;
            // The usage text goes to stderr, so it is captured here. The finally block restores
            // the real stream even if Run throws.
            Console.SetError(error);
            try
            {
                var input = Input(_dir, true);
                // Only the case that disables every output gets a valid input and output
                // directory, so its failure comes from having nothing to write.
                var all = args[0] == "-WriteBinary" ? new[] { "-inputFileName", input, "-outputDirName", _outDir }.Concat(args).ToArray() : args;
                Assert.NotEqual(0, Run(all));
            }
            finally
            {
                Console.SetError(stdErr);
            }
            Assert.Contains("Usage:", error.ToString());
            // A failed run must not leave a binary spectrum file behind.
            Assert.False(File.Exists(Path.Combine(_outDir, "run_Pep3D_Spectrum.bin")));
        }
    }
}
