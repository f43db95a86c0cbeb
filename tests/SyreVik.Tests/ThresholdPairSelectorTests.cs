/*
 * Checks ThresholdPairSelector against one multi-line thresholds text and against its no-argument
 * default, comparing results as space-separated low:elevated strings built by Pairs.
 */
using System;
using System.Linq;
using Xunit;

namespace SyreVik.Tests
{
    public class ThresholdPairSelectorTests
    {
        /// <summary>
        /// Formats the pairs in order as LowEnergyThreshold:ElevatedEnergyThreshold joined by
        /// single spaces, so every assertion also checks ordering.
        /// </summary>
        private static string Pairs(ThresholdPair[] pairs)
        {
            return string.Join(" ", pairs.Select(p => p.LowEnergyThreshold + ":" + p.ElevatedEnergyThreshold));
        }

        [Fact]
        public void ThresholdsText_GivesTheLowestInitialAndFocusedPairs()
        {
            // Blank lines are part of the input, and the value 9999 appears in none of the
            // expected strings below.
            var text = string.Join(Environment.NewLine, "500", "250", "", "", "100", "30", "75", "", "9999");
            var selector = new ThresholdPairSelector(text);

            Assert.Equal("250:30", Pairs(new[] { selector.GetLowestThresholdsThatCouldBeUsed() }));
            Assert.Equal("250:75 500:75", Pairs(selector.GetInitialThresholdsToTry().ToArray()));
            Assert.Equal("500:30 500:100", Pairs(selector.GetFocusedThresholdsAround(new ThresholdPair { LowEnergyThreshold = 500 }).ToArray()));
        }

        [Fact]
        public void NoThresholdsText_TriesTheDefaultGrid()
        {
            var selector = new ThresholdPairSelector();

            Assert.Equal("250:30", Pairs(new[] { selector.GetLowestThresholdsThatCouldBeUsed() }));
            Assert.Equal("250:75 500:75 800:75 1200:75 1500:75", Pairs(selector.GetInitialThresholdsToTry().ToArray()));
        }
    }
}
