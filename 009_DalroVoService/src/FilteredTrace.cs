/*
 * Base for traces searched for turning points. The constructor subtracts a background level from
 * the unfiltered trace, runs the result through the signal-noise filter, and keeps both.
 * Intensity, Mass and Count read the background-subtracted data. Subclasses reach the filtered
 * values through FilteredIntensities and decide the turning-point intensity and mask for each
 * index.
 */
namespace DalroVoService
{
    using System;
    using System.Linq;

    public abstract class FilteredTrace : IFilteredTraceData
    {
        readonly double[] filteredIntensities;
        readonly MzIntensityData backgroundSubtracted;

        public abstract double TurningPointIntensityIntensity(int index);

        public abstract bool Mask(int index);

        protected FilteredTrace(MzIntensityData unfilteredTrace, SignalNoiseFilter signalNoiseFilter, TimeSpan retentionTime)
        {
            this.backgroundSubtracted = Backgroundsubtract(unfilteredTrace);
            // The filter is given the background-subtracted intensities, not the raw ones.
            this.filteredIntensities = signalNoiseFilter.FilterDataSet(backgroundSubtracted.Intensities);
            this.RetentionTime = retentionTime;
        }

        /// <summary>
        /// The background is the smallest non-negative intensity. For example, 5, 3, -1 and 8 give
        /// a background of 3 and outputs of 2, 0, 0 and 5. If no intensity is non-negative, the
        /// float cast of double.MaxValue becomes infinity and every output is clamped to 0.
        /// </summary>
        static MzIntensityData Backgroundsubtract(MzIntensityData unfilteredTrace)
        {
            double backgroundIntensity = double.MaxValue;
            foreach (var intensity in unfilteredTrace.Intensities)
            {
                if (intensity < backgroundIntensity && intensity >= 0)
                {
                    backgroundIntensity = intensity;
                }
            }
            var backgroundSubtracted = new float[unfilteredTrace.PeakCount];
            for (int i = 0; i < backgroundSubtracted.Length; i++)
            {
                backgroundSubtracted[i] = Math.Max(0, unfilteredTrace.GetPeakAt(i).Intensity - (float)backgroundIntensity);
            }
            return new MzIntensityData(
                unfilteredTrace.Masses.ToArray(),
                backgroundSubtracted,
                unfilteredTrace.Saturated.ToArray());
        }

        public double Intensity(int index)
        {
            return backgroundSubtracted.GetPeakAt(index).Intensity;
        }

        public double Mass(int index)
        {
            return backgroundSubtracted.GetPeakAt(index).Mz;
        }

        public int Count
        {
            get { return this.backgroundSubtracted.PeakCount; }
        }

        protected double FilteredIntensities(int index)
        {
            return filteredIntensities[index];
        }

        public TimeSpan RetentionTime { get; private set; }
    }
}
