/*
 * One state of a point-by-point turning-point search that follows the falling side of a peak.
 * Falling points go into the shared builder and this object is returned. At the first point that
 * is not lower, the peak is closed into the shared scan, and a LookForStartOfPeak takes that same
 * point and is returned; it is seeded with the builder's last sample and the lowest filtered
 * intensity.
 */
namespace DalroVoService
{
    using WcfRawDataReaderService;

    class LookForEndOfPeak : ILookForTurningPoint
    {
    	private double currentFilteredIntensity;

        private readonly PeakModelBuilder builder;

        private readonly PeakModelScan peaks;

        public LookForEndOfPeak(double currentFilteredIntensity, PeakModelBuilder builder, PeakModelScan peaks)
        {
            this.currentFilteredIntensity = currentFilteredIntensity;
            this.builder = builder;
            this.peaks = peaks;
        }

        public ILookForTurningPoint LookAtPoint(
			double mz, 
			double intensity, 
			double filteredIntensity, 
			bool maskIntensity)
        {
            // Only a strictly lower value continues the descent; an equal value counts as the
            // turn.
            if (filteredIntensity < this.currentFilteredIntensity)
            {
                // still going down...
                this.currentFilteredIntensity = filteredIntensity;
                this.builder.Add(new LcmsSample(mz, intensity), maskIntensity);
                return this;
            }

            // we've turned the corner
            this.CreatePeak();
            var turner = new LookForStartOfPeak(this.builder.LastSample.MZ, this.builder.LastSample.Intensity, this.currentFilteredIntensity, this.peaks);
            return turner.LookAtPoint(mz, intensity, filteredIntensity, maskIntensity);
        }

        private void CreatePeak()
        {
            // A model is added only when the builder's MaskIntensity is set and the model's area
            // is positive.
            if (this.builder.MaskIntensity)
            {
                // the peak has ended
                var peakModel = this.builder.CreatePeakModel();
                if (peakModel.Area > 0)
                {
                    this.peaks.Add(peakModel);
                }
            }
        }

        /// <summary>
        /// Closes the peak still open when input ends, by the same rules as a turn.
        /// </summary>
        public void FinishSearch()
        {
            this.CreatePeak();
        }
    }
}
