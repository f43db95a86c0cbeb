/*
 * Calls the reader exports on the sample raw folders and checks what they return. That covers
 * folder previews, per-sample processing parameters, scans from the single-bin and drift-time
 * readers, the ion mobility calibration, and the error for a folder that is not a raw folder.
 * Sample locates the samples folder, and ScanCount counts the scans listed in a raw folder's
 * function text files. Peaks builds a processed scan to pass back through PostProcessMs.
 * Corrections is the key-value input shared by three tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nonlinear.RawDataReader.Interfaces;
using Xunit;

namespace SyreVik.Tests
{
    /// <summary>
    /// The reader exports as the host calls them; each starts DalroVoService.exe, which the build
    /// puts beside SyreVik.dll.
    /// </summary>
    public class ReaderExportTests
    {
        /// <summary>
        /// Some values are given as their own types and some as strings (true against "true", and
        /// the lock mass as text). CreateSamples_GivesEachFolderItsProcessingParameters checks they
        /// are read back as flags and numbers.
        /// </summary>
        private static readonly KeyValuePair<string, object>[] Corrections =
        {
            new KeyValuePair<string, object>("UseLockMassCalibration", true),
            new KeyValuePair<string, object>("LockMassValue", "785.8421"),
            new KeyValuePair<string, object>("ApplyDeadTimeCorrection", "true"),
            new KeyValuePair<string, object>("EffectiveTubeLength", 1800),
            new KeyValuePair<string, object>("EffectiveVoltage", 7200),
            new KeyValuePair<string, object>("Resolution", 20000)
        };

        /// <summary>
        /// Walks up from the test output folder to the first ancestor that contains "samples", and
        /// returns the named path inside it whether or not that path exists.
        /// </summary>
        internal static string Sample(string name)
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "samples")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "samples", name);
        }

        private static int ScanCount(string folder, int function)
        {
            // The format pads the function number to three digits, so function 1 reads
            // "_func001.txt". Lines starting with "#" or "Type" are not counted as scans.
            return File.ReadAllLines(Path.Combine(folder, string.Format("_func{0:000}.txt", function)))
                       .Count(line => !line.StartsWith("#") && !line.StartsWith("Type"));
        }

        /// <summary>
        /// Builds a processed scan from the given peaks. Both areas use the same formula: m/z 500
        /// at intensity 80 gives 80 × 500 / 40000 = 1. The saturation and bin arrays are
        /// zero-filled to the same length, and the retention time comes from the scan description.
        /// </summary>
        private static ProcessedMsScan Peaks(IScanDescription description, float[] masses, float[] intensities)
        {
            return new ProcessedMsScan
            {
                Masses = masses,
                Intensities = intensities,
                Saturated = new bool[masses.Length],
                LowerAreas = masses.Select((mz, i) => intensities[i] * mz / 40000).ToArray(),
                HigherAreas = masses.Select((mz, i) => intensities[i] * mz / 40000).ToArray(),
                LowestBin = new int[masses.Length],
                HighestBin = new int[masses.Length],
                RetentionTime = description.RetentionTime
            };
        }

        [Fact]
        public void Preview_ExaminesEachFolderInTheService()
        {
            var previews = new List<TalrelorFolderPreviewInformation>();
            var options = new AvailableProcessingOptions();
            // ExaminedFolder is raised once per folder, so previews holds one entry for each
            // folder examined.
            options.ExaminedFolder += (sender, e) => previews.Add(e.Information);

            options.ExamineFolders(new[] { new DirectoryInfo(Sample("mse_sample.raw")), new DirectoryInfo(Sample("hdmse_sample.raw")) });

            Assert.Equal(2, previews.Count);
            Assert.All(previews, preview =>
            {
                Assert.True(preview.HasLockMassFunction);
                Assert.False(preview.LockMassCalibrationAlreadyApplied);
                Assert.Equal(1800, preview.DeadTimeParameters.Lteff.Value);
                Assert.Equal(20000, preview.DeadTimeParameters.Resolution.Value);
                Assert.Equal("Sample QTOF", preview.InstrumentString);
            });
            // Only the second folder, hdmse_sample.raw, is HD data.
            Assert.False(previews[0].PrecursorCalibrationDiagnosticInfo.Value.IsDataHD);
            Assert.True(previews[1].PrecursorCalibrationDiagnosticInfo.Value.IsDataHD);
            Assert.True(options.IsMseData);
            // These properties summarise all the folders: every folder can be lock-mass corrected,
            // and none is missing Veff.
            Assert.Equal(Coverage.All, options.CanFolderBeLockMassCorrected);
            Assert.Equal(Coverage.None, options.AreFoldersMissingVeff);
        }

        [Fact]
        public void CreateSamples_GivesEachFolderItsProcessingParameters()
        {
            var reader = new LcmsDriftTimeReaderApi();
            var parameters = reader.CreateDefaultParameters();
            // The defaults come first, and the Corrections pairs then override them.
            parameters.PopulateFromKeyValuePairs(Corrections);

            var samples = reader.CreateSamples(Polarity.Positive, new[] { Sample("mse_sample.raw"), Sample("hdmse_sample.raw") }, parameters).ToList();

            Assert.Equal(new[] { "mse_sample", "hdmse_sample" }, samples.Select(sample => sample.Name));
            // The HD sample is binned and the MSe sample is not.
            Assert.Equal(new[] { false, true }, samples.Select(sample => sample.IsDataBinned));
            Assert.All(samples, sample =>
            {
                Assert.True(sample.IsMseData);
                // Each sample's Parameters are bytes the ProcessingParameters constructor can
                // read. The lock mass, the dead-time flag and Veff come from Corrections.
                var processing = new ProcessingParameters(sample.Parameters);
                Assert.True(processing.LockMassCorrection.DoCorrection);
                Assert.Equal(785.8421, processing.LockMassCorrection.ExpectedMz);
                Assert.True(processing.DeadTimeCorrection.DoDeadTimeCorrection);
                Assert.Equal(7200, processing.DeadTimeCorrection.Veff.Value);
            });
            // The two samples must get distinct file name tags.
            Assert.NotEqual(samples[0].FileNameTag, samples[1].FileNameTag);
        }

        [Fact]
        public void SingleBinReader_ReadsEveryMseScanAndCorrectsTheDeadTime()
        {
            var sample = new LcmsDriftTimeReaderApi().ChooseSample(Sample("mse_sample.raw"), Polarity.Positive, Corrections);
            var scans = 0;
            var energies = new HashSet<EnergyLevel>();
            var corrected = 0;

            using (var reader = new LcmsSingleBinReaderApi().CreateReader(sample.FileName, sample.Parameters))
            {
                while (reader.MoveNext())
                {
                    var scan = reader.Current;
                    energies.Add(scan.ScanDescription.EnergyLevel);
                    var peaks = Peaks(scan.ScanDescription, scan.Masses, scan.Intensities);
                    // The intensity is summed before PostProcessMs, to compare with the processed
                    // sum.
                    var sum = peaks.Intensities.Sum();
                    var processed = reader.PostProcessMs(peaks);
                    Assert.Equal(scan.Masses.Length, processed.Masses.Length);
                    // A scan counts as corrected when post-processing raises its total intensity.
                    corrected += processed.Intensities.Sum() > sum ? 1 : 0;
                    scans++;
                }
                Assert.Contains(reader.ConversionInformation, message => message.StartsWith("Lock mass calibrated"));
                Assert.Contains("Dead time corrected", reader.ConversionInformation);
                Assert.Empty(reader.ConversionErrors);
            }

            // The reader must yield exactly as many scans as ScanCount finds in the function 1 and
            // function 2 text files together.
            Assert.Equal(ScanCount(sample.FileName, 1) + ScanCount(sample.FileName, 2), scans);
            Assert.Equal(2, energies.Count);
            // More than half of the scans must have gained intensity.
            Assert.True(corrected > scans / 2);
        }

        [Fact]
        public void DriftTimeReader_ReadsTheDriftBinsAndGivesTheCrossSectionCalibration()
        {
            var api = new LcmsDriftTimeReaderApi();
            // Only a lock mass value is passed here, as a number rather than a string.
            var sample = api.ChooseSample(Sample("hdmse_sample.raw"), Polarity.Positive, new[] { new KeyValuePair<string, object>("LockMassValue", 785.8421) });
            var scans = 0;
            short pusherFrequency = 0;

            using (var reader = api.CreateReader(sample.FileName, sample.Parameters))
            {
                while (reader.MoveNext())
                {
                    var scan = reader.Current;
                    Assert.Equal(100, scan.Masses.Length);
                    // The last scan's TransportRf is kept and used as the pusher frequency for the
                    // calculator below.
                    pusherFrequency = scan.ScanDescription.TransportRf;
                    var peaks = Peaks(scan.ScanDescription, new float[0], new float[0]);
                    // For drift scans, PostProcessMs returns the very instance it was given.
                    Assert.Same(peaks, reader.PostProcessMs(peaks));
                    scans++;
                }

                Assert.Equal(ScanCount(sample.FileName, 1) + ScanCount(sample.FileName, 2), scans);
                var calculator = api.CreateIonMobilityCalculator(reader.ExtraProcessingParameters, pusherFrequency);
                Assert.True(calculator.HasCalibration);
                // mob_cal.csv gives 724.82 at 2 ms; the calculator divides by the charge over the
                // square root of the reduced mass.
                var bin = calculator.ConvertDriftTimeToBin(2.0);
                // The reduced mass of 1000 and 28.01 is 28010 / 1028.01 ≈ 27.25.
                var reducedMass = 1000 * 28.01 / (1000 + 28.01);
                // Converting 2 ms to a bin and back must give 2.0 to three decimal places.
                Assert.Equal(2.0, calculator.ConvertBinToDriftTime(bin), 3);
                // Multiplying by √27.25 and dividing by 2 undoes the calculator's division, so the
                // result must fall between 710 and 740.
                Assert.InRange(calculator.ConvertBinToCalibratedValue(bin, 500, 2, TimeSpan.Zero) * Math.Sqrt(reducedMass) / 2, 710, 740);
            }
        }

        [Fact]
        public void AFolderThatIsNoRawFolder_FailsInTheService()
        {
            // An empty folder is not a raw folder; it is deleted in finally.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            try
            {
                var e = Assert.Throws<InvalidOperationException>(() => new LcmsDriftTimeReaderApi().ChooseSample(folder.FullName, Polarity.Positive, Corrections));

                // The service's own exception type is passed through in the
                // InvalidOperationException message.
                Assert.Contains("PreviewFile failed in the reading service: System.NullReferenceException", e.Message);
            }
            finally
            {
                folder.Delete();
            }
        }
    }
}
