/*
 * Runs the Select3D program in-process through its assembly entry point, using small Apex3D files
 * written by ApexFile as input. Each test then reads back run_ApexFilter.bin and the text or CSV
 * outputs to see which low-energy (L) and elevated-energy (H) peaks survive each filter mode.
 * Every test instance gets its own temporary directory, which holds the input, out and user
 * folders and is deleted in Dispose. Tests that use the precursor/product set write their input
 * into the shared sample folder instead. Parallel test runs are turned off for the assembly
 * because some tests change the current directory and Console.Error, which belong to the whole
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BinaryFormat;
using Talrelor.Schema;
using Xunit;
using static Select3D.Tests.ApexFile;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Select3D.Tests
{
    public class Select3DProgramTests : IDisposable
    {
        /// <summary>
        /// The precursor/product sample input stays here after the run, for the README commands.
        /// </summary>
        private static readonly string SampleDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID keeps the files of every test
        /// apart.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Select3D.Tests", Guid.NewGuid().ToString("N"));
        private readonly string _outDir;
        private readonly string _userDir;

        public Select3DProgramTests()
        {
            Directory.CreateDirectory(_dir);
            Directory.CreateDirectory(SampleDir);
            // Neither folder is created here, so the program run has to produce them.
            _outDir = Path.Combine(_dir, "out");
            _userDir = Path.Combine(_dir, "user");
        }

        public void Dispose()
        {
            // The recursive delete clears the input, out and user folders. SampleDir lies outside
            // _dir and is kept.
            Directory.Delete(_dir, true);
        }

        private static int Run(params string[] args)
        {
            // Main is found through the assembly that defines InputParams and is invoked by
            // reflection. Its int result is the exit code the tests check: 0 on success and -1 for
            // bad arguments.
            var main = typeof(Talrelor.Select3D.InputParams).Assembly.EntryPoint;
            return (int)main.Invoke(null, new object[] { args });
        }

        private int Run(string input, params string[] options)
        {
            // The output and user folders always point at this instance's directories, and the
            // test's options are appended after them.
            return Run(new[] { "-inputFileName", input, "-outputDirName", _outDir, "-outputUserDirName", _userDir }.Concat(options).ToArray());
        }

        private List<Peak> OutputPeaks()
        {
            return new BinaryFileReader(Path.Combine(_outDir, "run_ApexFilter.bin")).ReadTable<Peak>().ToList();
        }

        private static string Ids(IEnumerable<Peak> peaks)
        {
            // Each peak is shown as L or H plus its PeakID, in output order, for example "L1 H1".
            // A comparison therefore checks both which peaks are kept and their order.
            return string.Join(" ", peaks.Select(p => (p.isLE ? "L" : "H") + p.PeakID));
        }

        /// <summary>
        /// Precursor 500.27 (z=2, three isotopes) with two products at the drift offset of -2.5,
        /// and one lone LE ion.
        /// </summary>
        private static List<Peak> PrecursorProductPeaks()
        {
            // The three 20-minute LE ions are 0.5 m/z apart, one C13 spacing at charge 2. The
            // products sit at drift 97.5, which is 2.5 below the precursor's 100. L4 and H4 lie at
            // other times.
            return new List<Peak>
            {
                Ion(1, true, 500.27, 20f, 100, 55000), Ion(2, true, 500.77, 20f, 100, 30000),
                Ion(3, true, 501.27, 20f, 100, 11000), Ion(4, true, 700.0, 30f, 120, 9000),
                Ion(1, false, 300.15, 20f, 97.5, 8500), Ion(2, false, 301.15, 20f, 97.5, 1400),
                Ion(3, false, 400.20, 20f, 97.5, 5000), Ion(4, false, 650.0, 35f, 60, 7000)
            };
        }

        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void ScreeningWritesOnlyTheKeptPeaks(string removeLeakies)
        {
            // Traced against the options: L1 is kept. L2 (40 min, past 30) is dropped, L3
            // (response 50, below 100) is dropped, and L4 (1500, above 1000) is dropped. H1 is
            // kept. The twelve added LE ions at m/z 800 and 6 to 17 minutes pass every range yet
            // must not appear under either removeLeakies value.
            var peaks = new List<Peak>
            {
                Ion(1, true, 500.0, 10f, 50, 1000), Ion(2, true, 600.0, 40f, 50, 1000), Ion(3, true, 650.0, 10f, 50, 50),
                Ion(4, true, 1500.0, 10f, 50, 1000), Ion(1, false, 300.0, 10f, 40, 500), Ion(2, false, 310.0, 10f, 40, 500)
            };
            // H2 gets filterReason 1 and must be missing from the output.
            peaks[5].filterReason = 1;
            for (int i = 0; i < 12; i++)
            {
                peaks.Add(Ion(5 + i, true, 800.0, 6f + i, 60, 1000));
            }
            var input = Write(_dir, peaks);

            var result = Run(input, "-startingRTMin", "5", "-endingRTMin", "30", "-endingMassAMU", "1000",
                             "-leThresholdCounts", "100", "-removeLeakies", removeLeakies);

            Assert.Equal(0, result);
            Assert.Equal("L1 H1", Ids(OutputPeaks()));
            var reader = new BinaryFileReader(Path.Combine(_outDir, "run_ApexFilter.bin"));
            // The PeakEx rows follow the kept peaks L1 and H1, so both ids are 1.
            Assert.Equal(new[] { 1, 1 }, reader.ReadTable<PeakEx>().Select(p => p.PeakID));
            Assert.Equal("Apex3D", reader.ReadTable<ProcessingProgram>().First().program);
            // The input's Apex3D row stays first and the run adds a second program row.
            Assert.Equal(2, reader.ReadTable<ProcessingProgram>().Count());
            Assert.Equal("test sample", reader.GetRecords<AcquistionParameters>().Single().sampleDescription);
            Assert.True(File.Exists(Path.Combine(_userDir, "run_ApexFilter_Log.txt")));
        }

        /// <summary>
        /// ADC responses become counts as response * sqrt(m/z) / (2 * sqrt(400)) before the 3D
        /// threshold or the 4D center-sum threshold applies: L2 (300 at m/z 450) has 159 counts.
        /// </summary>
        [Theory]
        [InlineData(false, "-leThresholdCounts")]
        [InlineData(true, "-minLESumCenterCounts")]
        public void LowEnergyThresholdsCompareAdcCounts(bool hasIMS, string option)
        {
            // Counts are response * sqrt(m/z) / 40. L1 gives 1000 * 20 / 40 = 500, which passes
            // 200. L2 gives 300 * 21.21 / 40 ≈ 159, which fails. H1 stays because only the LE
            // threshold is set.
            var input = Write(_dir, new List<Peak>
            {
                Ion(1, true, 400.0, 10f, 50, 1000), Ion(2, true, 450.0, 10f, 50, 300), Ion(1, false, 400.0, 10f, 50, 100)
            }, hasIMS, true);

            Assert.Equal(0, Run(input, option, "200"));

            Assert.Equal("L1 H1", Ids(OutputPeaks()));
        }

        [Fact]
        public void MatchMassPairsKeepsPairedPeaksOfTheChosenFunction()
        {
            // 557.02146 - 500.0 is exactly the 57.02146 delta, so L1 and L2 form a pair and L3 has
            // no partner. H1 belongs to function 2 and passes untouched.
            var input = Write(_dir, new List<Peak>
            {
                Ion(1, true, 500.0, 10f, 50, 1000), Ion(2, true, 557.02146, 10f, 50, 1000),
                Ion(3, true, 650.0, 10f, 50, 1000), Ion(1, false, 300.0, 10f, 50, 1000)
            });

            Assert.Equal(0, Run(input, "-matchMassPairs", "-matchMass1", "57.02146", "-function", "1"));

            Assert.Equal("L1 L2 H1", Ids(OutputPeaks()));
        }

        [Fact]
        public void MatchMassPairsDividesOnlyTheDeltaByTheCharge()
        {
            // L3 - L2 = 28.51073 = 57.02146 / 2, which pairs them at charge 2. L1 equals (500 +
            // 57.02146) / 2, which would only match if the whole shifted m/z were divided by the
            // charge, so it must be dropped.
            var input = Write(_dir, new List<Peak>
            {
                Ion(1, true, 278.51073, 10f, 50, 1000), Ion(2, true, 500.0, 10f, 50, 1000),
                Ion(3, true, 528.51073, 10f, 50, 1000), Ion(1, false, 300.0, 10f, 50, 1000)
            });

            Assert.Equal(0, Run(input, "-matchMassPairs", "-matchMass1", "57.02146", "-function", "1"));

            Assert.Equal("L2 L3 H1", Ids(OutputPeaks()));
        }

        [Fact]
        public void OverrideFileValuesSurviveBlankLinesAndTrailingSpaces()
        {
            var input = Write(_dir, new List<Peak>
            {
                Ion(1, true, 500.0, 10f, 50, 1000), Ion(2, true, 1500.0, 10f, 50, 1000), Ion(1, false, 300.0, 10f, 50, 1000)
            });
            var programName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // The override file has a trailing space and two blank lines. Its -endingMassAMU 1000
            // has to drop L2 at m/z 1500.
            File.WriteAllText(Path.Combine(_dir, programName + "_params.txt"), "-endingMassAMU 1000 " + Environment.NewLine + Environment.NewLine);
            var oldDir = Environment.CurrentDirectory;
            // The file is placed in _dir and _dir becomes the working directory for the run. The
            // old directory is put back in finally because the setting belongs to the whole
            // process.
            Environment.CurrentDirectory = _dir;
            try
            {
                Assert.Equal(0, Run(input));
            }
            finally
            {
                Environment.CurrentDirectory = oldDir;
            }

            Assert.Equal("L1 H1", Ids(OutputPeaks()));
        }

        [Fact]
        public void MatchIsotopesKeepsClustersAtTheGivenCharge()
        {
            // Written into SampleDir so the input stays after the test.
            var input = Write(SampleDir, PrecursorProductPeaks());

            Assert.Equal(0, Run(input, "-matchIsotopes", "-matchIsotopesZ", "2", "-function", "1"));

            // At charge 2, the 0.5-spaced ions L1 to L3 form a cluster and L4 is dropped. All four
            // HE ions stay because -function 1 only filters low-energy peaks.
            Assert.Equal("L1 L2 L3 H1 H2 H3 H4", Ids(OutputPeaks()));
        }

        [Fact]
        public void MatchPrecProdWritesSpectraOfTheBinnedProducts()
        {
            var input = Write(SampleDir, PrecursorProductPeaks());

            Assert.Equal(0, Run(input, "-matchPrecProd", "-outputPKL", "-outputMGF"));

            // The precursor cluster L1 to L3 and the products H1 to H3 share 20 minutes and the
            // drift offset. L4 and H4 (35 minutes, drift 60) are dropped.
            Assert.Equal("L1 L2 L3 H1 H2 H3", Ids(OutputPeaks()));
            var pkl = File.ReadAllLines(Path.Combine(_outDir, "run_ApexFilter.pkl"));
            // 96000 = 55000 + 30000 + 11000, the sum of the precursor's isotopes, at charge 2. The
            // first product line, 9900, is 8500 plus its 301.15 isotope's 1400. The 400.20 product
            // stands alone at 5000.
            Assert.Equal(new[] { "500.2700 96000 2", "300.1500 9900", "400.2000 5000", "" }, pkl);
            var mgf = File.ReadAllText(Path.Combine(_outDir, "run_ApexFilter.mgf"));
            // RTINSECONDS is 20 minutes times 60. The expected newlines are converted to the
            // platform's own.
            Assert.Contains("PEPMASS=500.2700 96000\r\nCHARGE=2+\r\nRTINSECONDS=1200.0\r\n300.1500 9900\r\n400.2000 5000\r\nEND IONS".Replace("\r\n", Environment.NewLine), mgf);
        }

        [Fact]
        public void UserDirectoryGetsTheIonAndChargeClusterCsvFiles()
        {
            var input = Write(SampleDir, PrecursorProductPeaks());

            Assert.Equal(0, Run(input, "-matchPrecProd", "-outputIonsCSV", "-outputPrecProdCSV", "-outputAllIonsCSV"));

            var ions = File.ReadAllLines(Path.Combine(_userDir, "run_ApexFilterIons.csv"));
            Assert.StartsWith("Function,ApexID,m_z", ions[0]);
            Assert.EndsWith(",NumMatches,Excluded,IsLeaky", ions[0]);
            Assert.Equal(9, ions.Length);
            Assert.StartsWith("1,4,700.0000,", ions[4]);
            Assert.EndsWith(",0,1,0", ions[4]);
            var clusters = File.ReadAllLines(Path.Combine(_userDir, "run_ApexFilterChargeClusters.csv"));
            Assert.StartsWith("prec.ID,prec.Counts,cluster.ID", clusters[0]);
            // A header plus six cluster rows.
            Assert.Equal(1 + 3 + 2 + 1, clusters.Length);
        }

        [Theory]
        [InlineData("-help", "", "Usage:")]
        [InlineData("-bogus", "1", "Unrecognized command arguments")]
        [InlineData("-matchIsotopes", "1", "only one function may be set")]
        [InlineData("-inputFileName", "run.txt", "Invalid input file extension")]
        public void BadArgumentsGiveTheBannerTheErrorsAndTheUsage(string option, string value, string expected)
        {
            // Each case starts from valid arguments and appends its option. An empty value is left
            // out, so -help stands alone. A second -inputFileName ending in .txt has to raise the
            // extension error, and -matchIsotopes next to -matchPrecProd has to raise the
            // one-function error.
            var input = Write(SampleDir, PrecursorProductPeaks());
            var args = new List<string> { "-inputFileName", input, "-outputDirName", _outDir, "-outputUserDirName", _userDir, "-matchPrecProd" };
            args.AddRange(new[] { option, value }.Where(x => x.Length > 0));
            var stdErr = new StringWriter();
            var oldErr = Console.Error;
            // Console.Error is captured in a StringWriter and restored in finally, since it
            // belongs to the whole process.
            Console.SetError(stdErr);
            try
            {
                Assert.Equal(-1, Run(args.ToArray()));
            }
            finally
            {
                Console.SetError(oldErr);
            }

            var text = stdErr.ToString();
            Assert.Contains(" version: ", text);
            Assert.Contains(expected, text);
            Assert.Contains("Usage:", text);
            // A rejected command line must not write a filter file.
            Assert.False(File.Exists(Path.Combine(_outDir, "run_ApexFilter.bin")));
        }
    }
}
