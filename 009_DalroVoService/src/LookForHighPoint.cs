/*
 * One state of a peak search that is fed points in order. Each point is added to the peak builder,
 * and the state stays as long as the filtered intensity does not fall. The first strict fall hands
 * the builder to LookForEndOfPeak along with that point's filtered value. FinishSearch does
 * nothing here.
 */
namespace DalroVoService
{
    using WcfRawDataReaderService;

    /// <summary>
    /// We have found the start of a peak, now look for its top.
    /// </summary>
    internal class LookForHighPoint : ILookForTurningPoint
    {
        /// <summary>
        /// Last filtered value seen. Equal values keep the search climbing, since only a strict
        /// drop changes state.
        /// </summary>
        double currentFilteredIntensity;
        readonly PeakModelBuilder builder;
        readonly PeakModelScan peaks;

        public LookForHighPoint(double currentFilteredIntensity, PeakModelBuilder builder, PeakModelScan peaks)
        {
            this.currentFilteredIntensity = currentFilteredIntensity;
            this.builder = builder;
            this.peaks = peaks;
        }

        public ILookForTurningPoint LookAtPoint(double mz, double intensity, double filteredIntensity, bool maskIntensity)
        {
            // The point is added before the comparison, so the first falling point also belongs to
            // the peak.
            builder.Add(new LcmsSample(mz, intensity), maskIntensity);
            if (filteredIntensity < currentFilteredIntensity)
            {
                return new LookForEndOfPeak(filteredIntensity, builder, peaks);
            }

            currentFilteredIntensity = filteredIntensity;

            return this;
        }

        public void FinishSearch()
        {
            
        }
    }
}
