/*
 * Compares readers with and without lock-mass correction on the same sample. The corrector built
 * from the calibration function must bring a simulated drifting Glu-fib error to within 1.5 ppm.
 * The first mass of the first low-energy scan must then move by about -6 ppm.
 */
using System;
using System.IO;
using System.Linq;
using SyreVik;
using Xunit;

namespace DalroVoService.Tests
{
    public class LockMassCorrectionTests
    {
        // Glu-fibrinopeptide B 2+, which the sample measures +6 ppm at 0 minutes drifting to +10 ppm at 8.5.
        private const double GluFib = 785.84206;

        /// <summary>
        /// Only the lock-mass flag varies; dead-time and apex parameters stay at their defaults.
        /// </summary>
        private static TalrelorScanDataReader Open(bool lockMass)
        {
            var parameters = new ProcessingParameters(new DeadTimeCorrectionFolderParameters(),
                                                      new LockMassCorrectionParameters { DoCorrection = lockMass, ExpectedMz = GluFib },
                                                      new ApexParameters());
            return TalrelorScanDataReader.Open(new DirectoryInfo(Samples.Folder("mse_sample.raw")), parameters, f => new DacServerRun(f));
        }

        private static float FirstMass(TalrelorScanDataReader reader)
        {
            var lowEnergy = reader.Functions.OfType<TalrelorMSFunction>().First();
            return lowEnergy.CurrentScan(1).DriftTimeData.MeasurementsForAllBinsMerged().Masses.First();
        }

        [Fact]
        public void TheLockMassScansCorrectTheDriftingMzErrorOfTheMsScans()
        {
            using (var corrected = Open(true))
            using (var uncorrected = Open(false))
            {
                var corrector = corrected.Functions.OfType<TalrelorCalibrationFunction>().Single().CreateLockMassCorrector(GluFib);
                foreach (var minutes in new[] { 0.0, 4.0, 8.0 })
                {
                    // At 4 minutes the simulated error is 6 + 4 × 4 / 8.5 ≈ 7.88 ppm, so the
                    // measured m/z is ≈ 785.8483.
                    var measured = (float)(GluFib * (1 + (6 + 4 * minutes / 8.5) * 1e-6));
                    var mz = corrector.MzCalibrationFunction(TimeSpan.FromMinutes(minutes))(measured);
                    Assert.InRange((mz - GluFib) / GluFib * 1e6, -1.5, 1.5);
                }

                var shift = (FirstMass(corrected) - FirstMass(uncorrected)) / FirstMass(uncorrected) * 1e6;
                // The sample reads +6 ppm at 0 minutes, so correcting the first scan lowers its
                // masses by roughly 6 ppm.
                Assert.InRange(shift, -7, -5);
            }
        }
    }
}
