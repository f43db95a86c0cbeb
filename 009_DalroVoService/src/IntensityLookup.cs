/*
 * Looks up the intensity at a given m/z in one scan's merged measurements by nearest neighbour.
 * The pairs are copied into a list once at construction, and each query scans consecutive pairs
 * for one that brackets the m/z.
 */
namespace DalroVoService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;

    public class IntensityLookup : ILookupIntensities
    {
        readonly List<MzIntensityPair> mzIntensityPairs;

        public IntensityLookup([NotNull] IDataAccessSpectrum scan)
        {
            this.mzIntensityPairs = scan.DriftTimeData.MeasurementsForAllBinsMerged().Pairs.ToList();
        }

        /// <summary>
        /// Takes the first pair with a.Mz &lt;= mz &lt; b.Mz and returns the closer point's
        /// intensity, with ties going to the upper point; for example, points at 100 and 101 with
        /// mz 100.5 give 101's intensity. Outside the range, the first and last points are
        /// compared. An empty list makes First throw.
        /// </summary>
        public double Intensity(double mz)
        {
            var pair = this.mzIntensityPairs.Zip(this.mzIntensityPairs.Skip(1), (a, b) => new[] { a, b })
                .Where(x => x[0].Mz <= mz && mz < x[1].Mz)
                .DefaultIfEmpty(new[] { this.mzIntensityPairs.First(), this.mzIntensityPairs.Last() })
                .First();

            return Math.Abs(pair[0].Mz - mz) < Math.Abs(pair[1].Mz - mz) ? pair[0].Intensity : pair[1].Intensity;
        }
    }
}
