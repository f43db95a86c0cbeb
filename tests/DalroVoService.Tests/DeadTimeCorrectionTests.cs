/*
 * Checks dead-time correction on the plain MSE sample and the profile count estimator. Open builds
 * a reader in which only the dead-time parameters vary. The first test walks the low-energy
 * function to a scan with a saturated peak, corrects that scan, and compares each area with -ln(1
 * - f). The last test shows that correction needs the folder's instrument values.
 */
using System;
using System.IO;
using System.Linq;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;
using Xunit;

namespace DalroVoService.Tests
{
    public class DeadTimeCorrectionTests
    {
        /// <summary>
        /// Lock mass and apex parameters stay at their defaults, so only the dead-time settings
        /// differ between tests.
        /// </summary>
        private static TalrelorScanDataReader Open(DeadTimeCorrectionFolderParameters deadTime)
        {
            var parameters = new ProcessingParameters(deadTime, new LockMassCorrectionParameters(), new ApexParameters());
            return TalrelorScanDataReader.Open(new DirectoryInfo(Samples.Folder("mse_sample.raw")), parameters, f => new DacServerRun(f));
        }

        [Fact]
        public void PeaksAreCorrectedForTheIonsTheDetectorMissedInEachPush()
        {
            var folder = Samples.Folder("mse_sample.raw");
            using (var reader = Open(new DeadTimeCorrectionFolderParameters(new RawFolder(folder), true)))
            {
                var lowEnergy = reader.Functions.OfType<TalrelorMSFunction>().First();
                var scanNumber = 1;
                // Scan numbers start at 1. ReadNext must succeed at each step, so the test fails
                // rather than running past the end if no scan is saturated.
                while (!lowEnergy.CurrentScan(scanNumber).DriftTimeData.MeasurementsForAllBinsMerged().Saturated.Any(s => s))
                {
                    Assert.True(lowEnergy.ReadNext());
                    scanNumber++;
                }
                var scan = lowEnergy.CurrentScan(scanNumber);
                var peaks = scan.DriftTimeData.MeasurementsForAllBinsMerged();
                var masses = peaks.Masses.ToArray();
                var counts = peaks.Intensities.ToArray();
                // Each count is split evenly into a lower and a higher half, so the two processed
                // areas add back to one total per peak.
                var halves = counts.Select(c => c / 2).ToArray();

                // Fresh copies are passed in, so masses and counts stay as read whatever ProcessMS
                // does to its arguments.
                var processed = lowEnergy.CreateDeadTimeProcessor(scan)
                    .ProcessMS(masses.ToArray(), counts.ToArray(), peaks.Saturated.ToArray(), halves.ToArray(), halves.ToArray(), scan.RetentionTime);

                // 0.7 s scans of 20000 pushes a second: a peak seen in a share f of the pushes had
                // -ln(1 - f) ions a push.
                const double pushes = 0.7 * 20000;
                for (var i = 0; i < masses.Length; i++)
                {
                    var area = processed.LowerAreas[i] + processed.HigherAreas[i];
                    // With 14000 pushes, a peak of 7000 counts (f = 0.5) should give about 14000 ×
                    // ln 2 ≈ 9704.
                    Assert.Equal(-pushes * Math.Log(1 - counts[i] / pushes), area, 1e-2 * area);
                    // The intensity is the area times 20000 over m/z, checked to a relative 0.01
                    // %.
                    Assert.Equal(area * 20000 / masses[i], processed.Intensities[i], 1e-4 * processed.Intensities[i]);
                }
                // At least one saturated peak must come out with its lower area, doubled, above
                // 1.5 times its raw count.
                Assert.Contains(Enumerable.Range(0, masses.Length), i => peaks.Saturated.ElementAt(i) && processed.LowerAreas[i] * 2 > 1.5 * counts[i]);
            }
        }

        [Fact]
        public void ProfileCountsAreSummedAgainAfterAWindowPastTheLastPoint()
        {
            var profile = new DriftTimeData(new[] { 100f, 101f, 102f, 103f }, new[] { 1f, 2f, 4f, 8f }, new bool[4]);
            var estimator = new EstimateCountsFromScan(BinnedScanData.CreateMsScan(profile, ProfiledOrCentroided.Profiled, TimeSpan.Zero, 1, Polarity.Positive, EnergyLevel.Low));

            // The counts double at each point, so a total tells which points were summed: 12 can
            // only be 4 + 8, and 2 only the point at 101.
            Assert.Equal(12, estimator.EstimateCounts(103f, 4f, 4f, 8f));
            Assert.Equal(2, estimator.EstimateCounts(101f, 1f, 1f, 4f));
        }

        [Fact]
        public void CorrectionNeedsTheInstrumentParametersOfTheFolder()
        {
            // Default folder parameters leave the instrument values unset, so creating the
            // processor must throw and name Lteff.
            using (var reader = Open(new DeadTimeCorrectionFolderParameters { UserHasRequestedDeadTimeCorrection = true }))
            {
                var lowEnergy = reader.Functions.OfType<TalrelorMSFunction>().First();

                var error = Assert.Throws<InvalidOperationException>(() => lowEnergy.CreateDeadTimeProcessor(lowEnergy.CurrentScan(1)));
                Assert.Contains("'Lteff'", error.Message);
            }
        }
    }
}
