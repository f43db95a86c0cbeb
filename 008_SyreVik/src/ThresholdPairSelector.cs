/*
 * Supplies candidate pairs of low and elevated energy thresholds, taken either from two lists
 * parsed from text or from built-in defaults. It offers the smallest possible pair, and an initial
 * sweep that pairs every low threshold with the median elevated one. It also offers a focused set
 * that keeps a chosen low threshold and tries each other elevated value.
 */
using System.Globalization;
using System.Linq;

namespace SyreVik
{
    public class ThresholdPairSelector : IThresholdPairSelector
    {
        public ThresholdPairSelector(string txtFileContent)
        {
            var split = txtFileContent.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);
            var beforeEmptyLine = split.TakeWhile(s => !string.IsNullOrWhiteSpace(s));
            var afterEmptyLines = split.SkipWhile(s => !string.IsNullOrWhiteSpace(s)).SkipWhile(string.IsNullOrWhiteSpace).TakeWhile(s => !string.IsNullOrWhiteSpace(s));
            lowEnergyThresholds = beforeEmptyLine.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).OrderBy(i => i).ToArray();
            elevatedEnergyThresholds = afterEmptyLines.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).OrderBy(i => i).ToArray();
        }

        public ThresholdPairSelector()
        {
            lowEnergyThresholds = new[] { 250, 500, 800, 1200, 1500 };
            elevatedEnergyThresholds = new[] { 30, 50, 75, 100 };
        }

        public ThresholdPair GetLowestThresholdsThatCouldBeUsed()
        {
            // Min throws InvalidOperationException if either list is empty.
            return new ThresholdPair { LowEnergyThreshold = lowEnergyThresholds.Min(), ElevatedEnergyThreshold = elevatedEnergyThresholds.Min() };
        }

        public System.Collections.Generic.IEnumerable<ThresholdPair> GetInitialThresholdsToTry()
        {
            // For an even count this picks the upper middle value: the four defaults give index 2,
            // so 75. An empty elevated list throws here on first enumeration.
            var medianElevatedEnergyThreshold = elevatedEnergyThresholds[elevatedEnergyThresholds.Length / 2];
            foreach (var lowEnergyThreshold in lowEnergyThresholds)
            {
                yield return new ThresholdPair
                {
                    LowEnergyThreshold = lowEnergyThreshold,
                    ElevatedEnergyThreshold = medianElevatedEnergyThreshold
                };
            }
        }

        public System.Collections.Generic.IEnumerable<ThresholdPair> GetFocusedThresholdsAround(ThresholdPair pointOfInterest)
        {
            // Skips the median index already tried by the initial sweep, so the defaults give
            // elevated values 30, 50 and 100.
            return elevatedEnergyThresholds.Where((t, i) => i != elevatedEnergyThresholds.Length / 2).Select(t => new ThresholdPair { LowEnergyThreshold = pointOfInterest.LowEnergyThreshold, ElevatedEnergyThreshold = t });
        }

        private readonly int[] lowEnergyThresholds;
        private readonly int[] elevatedEnergyThresholds;
    }
}
