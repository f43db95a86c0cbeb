using System;
using System.Linq;
using DtCorrectWrap;
using Xunit;

namespace DtCorrectWrap.Tests
{
    public class CCSCalibrationFitterWrapperTests
    {
        private static double Fit(double[] driftTimes, double[] crossSections, out double a, out double b, out double t0)
        {
            a = b = t0 = 0;
            double sumOfSquares = double.MaxValue, rSquared = 0;
            new CCSCalibrationFitterWrapper().DoFit(driftTimes, crossSections, ref a, ref b, ref t0, ref sumOfSquares, ref rSquared);
            return rSquared;
        }

        [Fact]
        public void PowerLawWithOffsetIsRecoveredAndScatterGivesALowRSquared()
        {
            var driftTimes = new[] { 1.5, 2.5, 3.5, 5.0, 6.5, 8.0, 10.0 };
            double a, b, t0;

            var rSquared = Fit(driftTimes, driftTimes.Select(t => 120 * Math.Pow(t + 0.8, 0.6)).ToArray(), out a, out b, out t0);

            Assert.Equal(1.0, rSquared, 6);
            Assert.Equal(120, a, 1);
            Assert.Equal(0.6, b, 3);
            Assert.Equal(0.8, t0, 2);
            Assert.True(Fit(driftTimes, new[] { 300.0, 150, 320, 140, 310, 160, 300 }, out a, out b, out t0) < 0.9);
        }
    }
}
