/*
 * Checks that the calibration parser fits drift time to cross section as a power law from a CSV
 * reader. The sample's file must fit with R² near 1 and predict within 1 %. Malformed or
 * unfittable text must throw the calibration exception with the reason in its message.
 */
using System;
using System.IO;
using Xunit;

namespace DalroVoService.Tests
{
    public class CollisionCrossSectionCalculatorTests
    {
        [Fact]
        public void TheCalibrationFileOfTheMobilitySampleGivesItsPowerLaw()
        {
            using (var reader = File.OpenText(Path.Combine(Samples.Folder("hdmse_sample.raw"), "mob_cal.csv")))
            {
                var calculator = CollisionCrossSectionCalculator.ParseCalibrationFile(reader);

                // The sample's cross sections are 489 (dt + 0.2)^0.5, with 0.3 % scatter.
                Assert.InRange(calculator.RSquared, 0.99, 1);
                foreach (var driftTime in new[] { 2.0, 5.5, 9.0 })
                {
                    // At drift time 2.0 this is 489 × √2.2 ≈ 725.3.
                    var expected = 489 * Math.Sqrt(driftTime + 0.2);
                    Assert.InRange(calculator.CalculateCcs(driftTime), expected * 0.99, expected * 1.01);
                }
            }
        }

        /// <summary>
        /// The cases are a row with one field, a non-numeric cross section, a file with only a
        /// comment line, and cross sections that swing up and down as drift time rises.
        /// </summary>
        [Theory]
        [InlineData("2.0,700\n3.0\n", "needs a drift time and a cross section")]
        [InlineData("2.0,700\n3.0,abc\n", "not a number")]
        [InlineData("* drift time, cross section\n", "no drift time values")]
        [InlineData("1,900\n2,100\n3,800\n4,120\n5,700\n", "could not be modelled")]
        public void AFileThatCannotCalibrateSaysWhy(string file, string reason)
        {
            var error = Assert.Throws<CrossSectionalAreaCalibrationFailedException>(
                () => CollisionCrossSectionCalculator.ParseCalibrationFile(new StringReader(file)));

            Assert.StartsWith("The collision cross section calibration failed: ", error.Message);
            Assert.Contains(reason, error.Message);
        }
    }
}
