/*
 * First state of the peak search. It remembers the latest point and stays while the filtered
 * intensity does not rise. On the first strict rise it starts a peak model from the remembered
 * point, adds the rising point, and returns LookForHighPoint.
 */
namespace DalroVoService
{
    using WcfRawDataReaderService;

    /// <summary>
    /// Looking for the point at where the peak starts.
    /// </summary>
    internal class LookForStartOfPeak : ILookForTurningPoint
    {
        /// <summary>
        /// The previous point's raw intensity, filtered intensity and m/z. It becomes the peak's
        /// first sample when a rise is seen.
        /// </summary>
        double currentIntensity;
        double currentFilteredIntensity;
        double currentMz;

        readonly PeakModelScan peaks;

        public LookForStartOfPeak(double mz, double intensity, double filteredIntensity, PeakModelScan peaks)
        {
            this.currentIntensity = intensity;
            this.currentFilteredIntensity = filteredIntensity;
            this.currentMz = mz;
            this.peaks = peaks;
        }

        public ILookForTurningPoint LookAtPoint(double mz, double intensity, double filteredIntensity, bool maskIntensity)
        {
            // For example, with filtered values 3, 2, 2 and 5, the remembered point is updated at
            // each 2, and the 5 starts a builder from the second 2. That first sample goes in
            // through the builder's constructor with no mask value, while the rising point carries
            // its maskIntensity.
            if (filteredIntensity > currentFilteredIntensity)
            {
                var builder = new PeakModelBuilder(new LcmsSample(currentMz, currentIntensity));
                builder.Add(new LcmsSample(mz, intensity), maskIntensity);
                return new LookForHighPoint(filteredIntensity, builder, peaks);
            }

            this.currentIntensity = intensity;
            this.currentFilteredIntensity = filteredIntensity;
            this.currentMz = mz;
            return this;
        }

        /// <summary>
        /// No peak has been started in this state, so nothing is passed to peaks.
        /// </summary>
        public void FinishSearch()
        {
            
        }
    }
}
