/*
 * Opens function 1 of the mobility sample through DriftTimeWrap. The test checks the scan count
 * against the function text file, the 100 drift bins and that retention time rises. It then sums
 * every drift bin near m/z 383.22 to find the peptide signal.
 */
using System;
using System.IO;
using System.Linq;
using DtCorrectWrap;
using Xunit;

namespace DtCorrectWrap.Tests
{
    public class DriftTimeWrapTests
    {
        /// <summary>
        /// Searches upward for a samples folder in the same way as the Samples helper of the
        /// service tests.
        /// </summary>
        private static string SampleFolder()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "samples")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "samples", "hdmse_sample.raw");
        }

        [Fact]
        public void DriftBinsOfTheSampleHoldTheLowEnergyPeptideIons()
        {
            var folder = SampleFolder();
            using (var reader = new DriftTimeWrap(folder, 1))
            {
                var scanLines = File.ReadAllLines(Path.Combine(folder, "_func001.txt")).Count(l => !l.StartsWith("#") && !l.StartsWith("Type"));
                Assert.Equal(scanLines, reader.ScanCount);
                Assert.Equal(100, reader.DriftTimeBinCount);
                Assert.True(reader.RetentionTimeInMinutes(1) > reader.RetentionTimeInMinutes(0));

                // MQIFVK [M+2H]2+ at m/z 383.2200 (+6 to +10 ppm of drift), eluting at 1.75 minutes.
                var scan = Enumerable.Range(0, reader.ScanCount).First(s => reader.RetentionTimeInMinutes(s) >= 1.75);
                var axis = reader.UncalibratedMzAxis;
                var best = Enumerable.Range(0, reader.DriftTimeBinCount)
                    .Select(bin => reader.ReadSpectrum(scan, bin))
                    .SelectMany(b => b.MzAxisIndexes.Zip(b.Intensities, (i, v) => new { Mz = axis[i], Intensity = v }))
                    .Where(p => Math.Abs(p.Mz - 383.2229) < 0.03)
                    .Sum(p => p.Intensity);
                Assert.True(best > 100);
            }
        }
    }
}
