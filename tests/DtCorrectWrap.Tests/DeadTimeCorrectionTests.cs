/*
 * Checks dead-time correction of peak lists. An over-intense peak is corrected and flagged as
 * inaccurate. Its correction grows only when an earlier peak lies close in m/z and the peak is
 * narrow.
 */
using System;
using DtCorrectWrap;
using Xunit;

namespace DtCorrectWrap.Tests
{
    public class DeadTimeCorrectionTests
    {
        // One second at 10 kHz: 10000 pushes; at m/z 500 a peak is narrower than the dead time.
        private static float Corrected(float[] mz, float[] counts, double resolution, out bool[] accurate)
        {
            // The flags start as null and are filled through the ref argument; only the last
            // peak's corrected count is returned.
            accurate = null;
            new DeadTimeCorrection(1.0, 10000, 1800, 7200, resolution).CorrectPeaks(mz, counts, ref accurate);
            return counts[counts.Length - 1];
        }

        [Fact]
        public void TooIntensePeaksAreFlaggedAndEarlierPeaksWithinTheDeadTimeAndPeakWidthChangeTheCorrection()
        {
            bool[] accurate;
            var counts = new float[] { 5000, 9500 };
            Corrected(new float[] { 500, 700 }, counts, 20000, out accurate);
            // The 9500 count must become 10000 × -ln 0.1 ≈ 23026, and only that peak is flagged
            // false.
            Assert.Equal(-Math.Log(0.1) * 10000, counts[1], 0);
            Assert.Equal(new[] { true, false }, accurate);

            var alone = Corrected(new float[] { 500.02f }, new float[] { 4000 }, 20000, out accurate);
            var withinDeadTime = Corrected(new float[] { 500, 500.02f }, new float[] { 4000, 4000 }, 20000, out accurate);
            // A neighbour at 499 leaves the result equal to the lone peak's, while one at 500
            // raises it by over 20 %.
            var outsideDeadTime = Corrected(new float[] { 499, 500.02f }, new float[] { 4000, 4000 }, 20000, out accurate);
            var widePeak = Corrected(new float[] { 500.02f }, new float[] { 4000 }, 1000, out accurate);

            Assert.True(withinDeadTime > alone * 1.2);
            Assert.Equal(alone, outsideDeadTime);
            // At resolution 1000 the correction must land between the raw 4000 and the narrow
            // peak's value.
            Assert.True(widePeak < alone && widePeak > 4000);
        }
    }
}
