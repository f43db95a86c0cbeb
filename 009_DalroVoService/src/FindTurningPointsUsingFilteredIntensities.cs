/*
 * Concrete filtered trace that builds its SignalNoiseFilter from a sigma and a singleton-peak
 * flag. It reports the filtered intensity as each point's turning-point intensity, and its Mask
 * returns true for every index.
 */
namespace DalroVoService
{
    using System;

    public class FindTurningPointsUsingFilteredIntensities : FilteredTrace
    {
        public FindTurningPointsUsingFilteredIntensities(MzIntensityData unfilteredTrace, double filterSigma, bool removeSingletonPeaks, TimeSpan retentionTime)
            : base(unfilteredTrace, new SignalNoiseFilter(filterSigma, removeSingletonPeaks), retentionTime)
        {
        }

        public override double TurningPointIntensityIntensity(int index)
        {
            return this.FilteredIntensities(index);
        }

        public override bool Mask(int index)
        {
            return true;
        }
    }
}
