/*
 * Merges several spectra into one. Their drift-time measurements are combined into a single
 * profile, and peaks at the same m/z have their intensities summed. Retention time, the profiling
 * flag and transport RF are read from the first spectrum. The precursor m/z is the first
 * spectrum's value passed through the supplied calibration; Lazy<float> computes it on first read
 * and caches it.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalroVoService
{
    public class AggregateMsmsDataAccessSpectrum : IDataAccessSpectrum
    {
        readonly IDataAccessSpectrum firstSpectrum;
        readonly int spectrumCount;
        readonly IDriftTimeData driftTimeData;
        readonly System.Lazy<float> precursorMz;

        public AggregateMsmsDataAccessSpectrum(ICollection<IDataAccessSpectrum> spectra, ICalibratePrecursors precursorMzCalibration)
        {
            spectrumCount = spectra.Count;
            // FirstOrDefault yields null for an empty collection, and in that case the lazy
            // precursor is never created.
            firstSpectrum = spectra.FirstOrDefault();
            driftTimeData = MergeSpectralData(spectra);
            if (firstSpectrum != null)
                precursorMz = new System.Lazy<float>(() => (float)precursorMzCalibration.Calibrate(firstSpectrum.PrecursorMz, firstSpectrum.RetentionTimeInMinutes));
        }

        public int SpectrumCount
        {
            get { return spectrumCount; }
        }

        public IDriftTimeData DriftTimeData
        {
            get { return driftTimeData; }
        }

        public double RetentionTimeInMinutes
        {
            get { return firstSpectrum.RetentionTimeInMinutes; }
        }

        public bool IsProfiled
        {
            get { return firstSpectrum.IsProfiled; }
        }

        public float PrecursorMz
        {
            get { return precursorMz.Value; }
        }

        public short TransportRf
        {
            get { return firstSpectrum.TransportRf; }
        }

        static IDriftTimeData MergeSpectralData(ICollection<IDataAccessSpectrum> spectra)
        {
            // A single spectrum needs no merging, so its merged bins are wrapped directly.
            if (spectra.Count == 1)
                return new DriftTimeData(spectra.First().DriftTimeData.MeasurementsForAllBinsMerged());

            // Profiles with no peaks are dropped before enumeration, so each remaining enumerator
            // is positioned on a real first pair by the MoveNext below.
            var profiles = spectra.Select(s => s.DriftTimeData.MeasurementsForAllBinsMerged()).Where(d => d.PeakCount > 0).ToList();
            if (!profiles.Any())
                return new DriftTimeData(new MzIntensityData(0));

            var iterators = profiles.Select(d => d.Pairs.GetEnumerator()).ToList();
            iterators.ForEach(i => i.MoveNext());
            var driftProfile = new MzIntensityData(profiles.Max(d => d.PeakCount));

            var itemsToRemove = new List<IEnumerator<MzIntensityPair>>();
            // This is a k-way merge. Each pass takes the smallest current m/z, sums every profile
            // sitting at exactly that m/z (the epsilon test amounts to equality) and advances
            // those profiles. For example, [100, 200] and [100, 150] give 100 (summed), then 150,
            // then 200. The output is ascending only if every input profile is.
            while (iterators.Any())
            {
                var currentMz = iterators.Min(i => i.Current.Mz);
                var intensity = 0f;
                var saturated = false;
                foreach (var iterator in iterators.Where(i => System.Math.Abs(i.Current.Mz - currentMz) < float.Epsilon))
                {
                    intensity += iterator.Current.Intensity;
                    saturated |= iterator.Current.Saturated;
                    if (!iterator.MoveNext())
                    {
                        itemsToRemove.Add(iterator);
                    }
                }

                driftProfile.AddPeak(new MzIntensityPair(currentMz, intensity, saturated));

                // Exhausted enumerators are removed after the foreach, because removing them from
                // the list while its Where query is being enumerated would throw.
                itemsToRemove.ForEach(f =>
                {
                    iterators.Remove(f);
                    f.Dispose();
                });
                itemsToRemove.Clear();
            }

            return new DriftTimeData(driftProfile);
        }
    }
}
