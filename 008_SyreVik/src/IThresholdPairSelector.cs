/*
 * Supplies threshold pairs: the lowest usable pair, initial candidates, and focused pairs around a
 * point.
 */
using System.Collections.Generic;

namespace SyreVik
{
    public interface IThresholdPairSelector
    {
        ThresholdPair GetLowestThresholdsThatCouldBeUsed();
        IEnumerable<ThresholdPair> GetInitialThresholdsToTry();
        IEnumerable<ThresholdPair> GetFocusedThresholdsAround(ThresholdPair pointOfInterest);
    }
}
