using System;
using System.Collections.Generic;

namespace WcfRawDataReaderService
{
    public class Range<T>
    {
        public Range(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }
        public T Maximum { get; }
    }

    public struct LcmsSample
    {
        public LcmsSample(double mz, double intensity)
        {
            MZ = mz;
            Intensity = intensity;
        }

        public double MZ { get; }
        public double Intensity { get; }
    }

    /// <summary>
    /// One peak: its intensity-weighted centroid, its height, the m/z range of its points and its
    /// area (intensity times m/z) below and above the centroid.
    /// </summary>
    public struct PeakModel
    {
        public PeakModel(float mz, float intensity, float lowerMZ, float higherMZ, float lowerArea, float higherArea)
        {
            MZ = mz;
            Intensity = intensity;
            LowerMZ = lowerMZ;
            HigherMZ = higherMZ;
            LowerArea = lowerArea;
            HigherArea = higherArea;
        }

        public float MZ { get; }
        public float Intensity { get; }
        public float LowerMZ { get; }
        public float HigherMZ { get; }
        public float LowerArea { get; }
        public float HigherArea { get; }

        public float Area
        {
            get { return LowerArea + HigherArea; }
        }

        public float Width
        {
            get { return HigherMZ - LowerMZ; }
        }

        public bool CoversMass(double mz)
        {
            return LowerMZ <= mz && mz <= HigherMZ;
        }

        /// <summary>
        /// True when the other peak's m/z range lies within this one's.
        /// </summary>
        public bool Surrounds(PeakModel other)
        {
            return LowerMZ <= other.LowerMZ && other.HigherMZ <= HigherMZ;
        }

        /// <summary>
        /// Where the falling side of this peak crosses the rising side of the higher one, each side
        /// drawn as the triangle of the side's height and area (a side of area A and height h ends
        /// 2A/h from the centroid). Intensity 0 when the sides do not meet.
        /// </summary>
        public LcmsSample EqualAreaIntersectionPoint(PeakModel higher)
        {
            double fallEnd = MZ + 2 * HigherArea / Intensity;
            double riseStart = higher.MZ - 2 * higher.LowerArea / higher.Intensity;
            double fallSlope = Intensity / (fallEnd - MZ);
            double riseSlope = higher.Intensity / (higher.MZ - riseStart);
            if (riseStart >= fallEnd || double.IsNaN(fallSlope) || double.IsNaN(riseSlope))
            {
                return new LcmsSample((fallEnd + riseStart) / 2, 0);
            }
            // Intensity - fallSlope (x - MZ) = riseSlope (x - riseStart)
            double mz = (Intensity + fallSlope * MZ + riseSlope * riseStart) / (fallSlope + riseSlope);
            return new LcmsSample(mz, riseSlope * (mz - riseStart));
        }

        /// <summary>
        /// One peak over both: the areas add up, the centroid is area-weighted, the height and the
        /// range are those of both.
        /// </summary>
        public static PeakModel Merge(PeakModel first, PeakModel second)
        {
            var area = first.Area + second.Area;
            var mz = area > 0 ? (first.MZ * first.Area + second.MZ * second.Area) / area : (first.MZ + second.MZ) / 2;
            return new PeakModel(mz, Math.Max(first.Intensity, second.Intensity),
                                 Math.Min(first.LowerMZ, second.LowerMZ), Math.Max(first.HigherMZ, second.HigherMZ),
                                 first.LowerArea + second.LowerArea, first.HigherArea + second.HigherArea);
        }
    }

    /// <summary>
    /// Collects the profile points of one peak in ascending m/z.
    /// </summary>
    public class PeakModelBuilder
    {
        private readonly List<LcmsSample> samples = new List<LcmsSample>();

        public PeakModelBuilder(LcmsSample firstSample)
        {
            samples.Add(firstSample);
        }

        /// <summary>
        /// True once any point was added with its mask set.
        /// </summary>
        public bool MaskIntensity { get; private set; }

        public LcmsSample LastSample
        {
            get { return samples[samples.Count - 1]; }
        }

        public void Add(LcmsSample sample, bool maskIntensity)
        {
            samples.Add(sample);
            MaskIntensity |= maskIntensity;
        }

        /// <summary>
        /// The centroid is the intensity-weighted mean m/z of the points around the highest one
        /// that reach half its height, so tails and the edges of neighbouring peaks do not pull it;
        /// the areas are the trapezoid integrals of all the points either side of the centroid.
        /// </summary>
        public PeakModel CreatePeakModel()
        {
            var top = 0;
            for (var i = 1; i < samples.Count; i++)
            {
                if (samples[i].Intensity > samples[top].Intensity)
                {
                    top = i;
                }
            }
            var height = samples[top].Intensity;
            var start = top;
            while (start > 0 && samples[start - 1].Intensity >= height / 2)
            {
                start--;
            }
            var end = top;
            while (end < samples.Count - 1 && samples[end + 1].Intensity >= height / 2)
            {
                end++;
            }
            double weight = 0, weightedMz = 0;
            for (var i = start; i <= end; i++)
            {
                weight += samples[i].Intensity;
                weightedMz += samples[i].Intensity * samples[i].MZ;
            }
            var first = samples[0];
            var last = LastSample;
            var centroid = weight > 0 ? weightedMz / weight : (first.MZ + last.MZ) / 2;
            double lowerArea = 0, higherArea = 0;
            for (var i = 1; i < samples.Count; i++)
            {
                var a = samples[i - 1];
                var b = samples[i];
                if (b.MZ <= centroid)
                {
                    lowerArea += Trapezoid(a, b);
                }
                else if (a.MZ >= centroid)
                {
                    higherArea += Trapezoid(a, b);
                }
                else
                {
                    var split = new LcmsSample(centroid, a.Intensity + (b.Intensity - a.Intensity) * (centroid - a.MZ) / (b.MZ - a.MZ));
                    lowerArea += Trapezoid(a, split);
                    higherArea += Trapezoid(split, b);
                }
            }
            return new PeakModel((float)centroid, (float)height, (float)first.MZ, (float)last.MZ, (float)lowerArea, (float)higherArea);
        }

        private static double Trapezoid(LcmsSample a, LcmsSample b)
        {
            return (b.MZ - a.MZ) * (a.Intensity + b.Intensity) / 2;
        }
    }
}
