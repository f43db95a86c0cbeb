/*
 * Runs the DebugingRun modes through TalrelorDataReaderProgram.Start, with a DacServerRun for each
 * function, and checks the printed lines. The modes covered are preview, reader on the plain and
 * mobility samples, and snapshot. The last test checks how short or wrong arguments are handled.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace DalroVoService.Tests
{
    /// <summary>
    /// The debugging runs, started as Program.Main starts them; they write to the console, so they
    /// stay in this one class and run one after the other.
    /// </summary>
    public class DebugingRunTests
    {
        /// <summary>
        /// Console.Out is put back in finally even when Start throws, so later tests do not write
        /// into this run's buffer.
        /// </summary>
        private static string[] Run(params string[] args)
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                TalrelorDataReaderProgram.Start(args, f => new DacServerRun(f));
            }
            finally
            {
                Console.SetOut(original);
            }
            // Empty entries are dropped, so a run that prints nothing yields an empty array, which
            // the argument test relies on.
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void PreviewPrintsTheLockMassDeadTimeAndAdcFactsOfTheFolder()
        {
            var lines = Run("DebugingRun", "preview", Samples.Folder("mse_sample.raw"));

            Assert.Equal(new[]
            {
                "Has lock mass function: True",
                "Has lock mass already applied: False",
                "Lteff: set True, value 1800",
                "Veff: set True, value 7200",
                "Resolution: set True, value 20000",
                "Is ADC False"
            }, lines);
        }

        [Fact]
        public void ReaderPrintsOneLinePerMseScanWithLockMassAndDeadTimeCorrection()
        {
            var folder = Samples.Folder("mse_sample.raw");

            // The last three numbers equal the Lteff, Veff and resolution that preview prints for
            // this folder.
            var lines = Run("DebugingRun", "reader", folder, "true", "785.8421", "true", "1800", "7200", "20000");

            // The lock-mass scans are read for the correction only.
            Assert.Equal(Samples.ScanCount(folder, 1) + Samples.ScanCount(folder, 2), lines.Length);
            Assert.StartsWith("Done 0%, Scan number 1, peakCount ", lines[0]);
            Assert.StartsWith("Done 100%, ", lines.Last());
            // Each line ends in a peak count, and at least one scan must report more than 50
            // peaks.
            Assert.Contains(lines, l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1)) > 50);
        }

        [Fact]
        public void ReaderMergesTheDriftBinsOfTheMobilitySample()
        {
            var folder = Samples.Folder("hdmse_sample.raw");

            // Dead-time correction is off here, so no instrument values follow.
            var lines = Run("DebugingRun", "reader", folder, "true", "785.8421", "false");

            // Each scan is the whole m/z axis of the .cdt file, the drift bins summed on it.
            Assert.Equal(Samples.ScanCount(folder, 1) + Samples.ScanCount(folder, 2), lines.Length);
            // Every scan reports the same 95249 peaks.
            Assert.All(lines, l => Assert.EndsWith(", peakCount 95249", l));
        }

        [Fact]
        public void SnapshotWritesTheDriftBinsOfTheScanAtTheTimeGivenAsATiff()
        {
            var file = Path.Combine(Path.GetTempPath(), "DalroVoService.Tests.snapshot.tif");
            // Deleting first means the bitmap opened below can only come from this run;
            // File.Delete does not throw when the file is absent.
            File.Delete(file);

            var lines = Run("DebugingRun", "snapshot", Samples.Folder("hdmse_sample.raw"), "1.75", file);

            Assert.Empty(lines);
            using (var image = new Bitmap(file))
            {
                Assert.Equal(10000, image.Width);
                Assert.Equal(100, image.Height);
                var darkRows = Enumerable.Range(0, image.Height)
                    .Count(y => Enumerable.Range(0, image.Width).Any(x => image.GetPixel(x, y).R < 128));
                // Some rows but not all must hold a pixel with red below 128, so the image is
                // neither blank nor uniformly dark.
                Assert.InRange(darkRows, 1, 99);
            }
            File.Delete(file);
        }

        [Fact]
        public void TooFewArgumentsDoNothingAndAFolderThatIsNoRawFolderFails()
        {
            Assert.Empty(Run("DebugingRun"));
            Assert.Empty(Run("DebugingRun", "preview"));
            // The reader mode given only two values after the folder prints nothing.
            Assert.Empty(Run("DebugingRun", "reader", Samples.Folder("mse_sample.raw"), "true", "785.8421"));

            // RawFolder needs the _FUNCTNS.INF of a raw folder.
            Assert.Throws<NullReferenceException>(() => Run("DebugingRun", "preview", Samples.Folder("")));
        }
    }
}
