/*
 * Holds low- and elevated-energy integer thresholds, stored in that order in the Apex3D flag file.
 */
namespace SyreVik
{
    public class ThresholdPair
    {
        public int LowEnergyThreshold;
        public int ElevatedEnergyThreshold;
    }
}
