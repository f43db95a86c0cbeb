// Stand-in for the Apex3D peak detector: the centroids of a scan, and how neighbouring points are
// grouped and joined into one centroid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Apex3D
{
    /// <summary>
    /// One centroid of a scan; drift values are in drift bins (0 without mobility data).
    /// </summary>
    internal sealed class Centroid
    {
        public const double FwhmPerSigma = 2.3548200450309493;

        public double Mz;
        public double AxisIndex;
        public float Intensity;
        public bool Saturated;
        public double Drift;
        public double DriftFwhm;
        public double DriftStart;
        public double DriftEnd;
        public int Elements = 1;

        /// <summary>
        /// The intensity-weighted centre of the points, their summed intensity, and a drift width
        /// holding both the spread of their drifts and their own widths.
        /// </summary>
        public static Centroid Join(IList<Centroid> points)
        {
            if (points.Count == 1)
            {
                return points[0];
            }
            var sum = points.Sum(p => (double)p.Intensity);
            Func<Func<Centroid, double>, double> mean = value => sum > 0 ? points.Sum(p => value(p) * p.Intensity) / sum : value(points[0]);
            var drift = mean(p => p.Drift);
            var sigma = mean(p => p.DriftFwhm / FwhmPerSigma);
            return new Centroid
            {
                Mz = mean(p => p.Mz),
                AxisIndex = mean(p => p.AxisIndex),
                Intensity = (float)sum,
                Saturated = points.Any(p => p.Saturated),
                Drift = drift,
                DriftFwhm = FwhmPerSigma * Math.Sqrt(mean(p => (p.Drift - drift) * (p.Drift - drift)) + sigma * sigma),
                DriftStart = points.Min(p => p.DriftStart),
                DriftEnd = points.Max(p => p.DriftEnd),
                Elements = points.Sum(p => p.Elements)
            };
        }

        /// <summary>
        /// Cuts an ordered list into runs; a run goes on while each item is joined to the one
        /// before it.
        /// </summary>
        public static IEnumerable<List<T>> Runs<T>(List<T> items, Func<T, T, bool> joined)
        {
            var start = 0;
            for (int i = 1; i <= items.Count; i++)
            {
                if (i == items.Count || !joined(items[i - 1], items[i]))
                {
                    yield return items.GetRange(start, i - start);
                    start = i;
                }
            }
        }
    }

    internal sealed class Scan
    {
        public float RetentionTime;
        public List<Centroid> Peaks = new List<Centroid>();
    }
}
