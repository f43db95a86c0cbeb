// Stand-in for the Apex3D peak detector: finds 3D peaks (m/z by retention time, with the drift of
// functions held as drift bins) in centroided scans. Centroids of nearby m/z are traced across
// scans, each trace is cut into chromatographic peaks at its valleys, and each peak gets its apex
// time, widths, m/z, drift and summed response.
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelor.Schema;

namespace Apex3D
{
    internal sealed class PeakFinder
    {
        private const int MinimumScans = 3;
        private const int MaximumScanGap = 2;

        private readonly double resolution;
        private readonly double startingRT;
        private readonly double endingRT;

        public PeakFinder(double resolution, double startingRT, double endingRT)
        {
            this.resolution = resolution;
            this.startingRT = startingRT;
            this.endingRT = endingRT;
        }

        /// <summary>
        /// The peaks of one function with their apex inside the retention-time window (minutes)
        /// and a summed response reaching the threshold, with PeakIDs from 1 in m/z order and
        /// their extensions.
        /// </summary>
        public List<Tuple<Peak, PeakEx>> Find(List<Scan> scans, int function, float threshold, bool hasDrift)
        {
            var points = scans.SelectMany((scan, index) => scan.Peaks.Select(p => Tuple.Create(index, p))).OrderBy(t => t.Item2.Mz).ToList();
            var found = Centroid.Runs(points, (p, q) => q.Item2.Mz - p.Item2.Mz <= q.Item2.Mz / resolution / 2)
                                .Select(run => run.GroupBy(t => t.Item1).Select(g => Tuple.Create(g.Key, Centroid.Join(g.Select(t => t.Item2).ToList())))
                                                  .OrderBy(t => t.Item1).ToList())
                                .SelectMany(trace => Centroid.Runs(trace, (p, q) => q.Item1 - p.Item1 <= MaximumScanGap))
                                .SelectMany(Split)
                                .Where(part => part.Count >= MinimumScans)
                                .Select(part => Measure(part, scans, function, hasDrift))
                                .Where(p => p.Item1.response >= threshold && p.Item1.retTime >= startingRT && p.Item1.retTime <= endingRT)
                                .OrderBy(p => p.Item1.m_z).ToList();
            for (int i = 0; i < found.Count; i++)
            {
                found[i].Item1.PeakID = found[i].Item2.PeakID = i + 1;
            }
            return found;
        }

        /// <summary>
        /// Cuts a run of scans at valleys (of the 3-point smoothed intensity) below half the lower
        /// of the maxima on either side.
        /// </summary>
        private static IEnumerable<List<Tuple<int, Centroid>>> Split(List<Tuple<int, Centroid>> run)
        {
            var smooth = run.Select((t, k) => (run[Math.Max(k - 1, 0)].Item2.Intensity + t.Item2.Intensity
                                               + run[Math.Min(k + 1, run.Count - 1)].Item2.Intensity) / 3.0).ToList();
            var from = 0;
            for (int m = 1; m < run.Count - 1; m++)
            {
                if (smooth[m] <= smooth[m - 1] && smooth[m] <= smooth[m + 1]
                    && smooth[m] < 0.5 * Math.Min(smooth.Skip(from).Take(m + 1 - from).Max(), smooth.Skip(m).Max()))
                {
                    yield return run.GetRange(from, m + 1 - from);
                    from = m + 1;
                }
            }
            yield return run.GetRange(from, run.Count - from);
        }

        private Tuple<Peak, PeakEx> Measure(List<Tuple<int, Centroid>> part, List<Scan> scans, int function, bool hasDrift)
        {
            var rt = part.Select(t => (double)scans[t.Item1].RetentionTime).ToList();
            var height = part.Select(t => (double)t.Item2.Intensity).ToList();
            var apex = height.IndexOf(height.Max());
            var half = height[apex] / 2;
            var apexRt = rt.Zip(height, (t, h) => t * h).Sum() / height.Sum();
            var up = apex;
            while (up > 0 && height[up - 1] >= half)
            {
                up--;
            }
            var down = apex;
            while (down < part.Count - 1 && height[down + 1] >= half)
            {
                down++;
            }
            var left = up > 0 ? rt[up - 1] + (half - height[up - 1]) / (height[up] - height[up - 1]) * (rt[up] - rt[up - 1]) : rt[0];
            var right = down < part.Count - 1 ? rt[down] + (height[down] - half) / (height[down] - height[down + 1]) * (rt[down + 1] - rt[down]) : rt[part.Count - 1];
            var fwhm = right - left;
            var centre = Centroid.Join(part.Skip(up).Take(down - up + 1).Select(t => t.Item2).ToList());
            var response = height.Sum();
            var mz = centre.Mz;
            var sigmaAmu = mz / resolution / Centroid.FwhmPerSigma;
            var edge = (height[0] + height[part.Count - 1]) / 2;
            var peak = new Peak
            {
                function = function,
                isLE = function == 1,
                m_z = mz,
                m_zUnCal = mz,
                fractionalIndex = centre.AxisIndex,
                errMzPpm = (float)(sigmaAmu / Math.Sqrt(response) / mz * 1e6),
                sigmaAmu = sigmaAmu,
                msLiftOff = mz - sigmaAmu * Centroid.FwhmPerSigma,
                msTouchDown = mz + sigmaAmu * Centroid.FwhmPerSigma,
                response = (float)response,
                errIntensity = (float)Math.Sqrt(response),
                isSaturated = part.Any(t => t.Item2.Saturated),
                retTime = (float)apexRt,
                errRetTime = (float)(fwhm / Centroid.FwhmPerSigma / Math.Sqrt(response)),
                fwhm = (float)fwhm,
                liftOffRt = (float)rt[0],
                infUpRt = (float)(apexRt - fwhm / Centroid.FwhmPerSigma),
                infDownRt = (float)(apexRt + fwhm / Centroid.FwhmPerSigma),
                touchDownRt = (float)rt[part.Count - 1],
                drift = centre.Drift,
                errDrift = centre.DriftFwhm / Centroid.FwhmPerSigma / Math.Sqrt(response),
                driftFwhm = centre.DriftFwhm,
                driftLiftOff = part.Min(t => t.Item2.DriftStart),
                driftTouchDown = part.Max(t => t.Item2.DriftEnd),
                chrSNR = (float)(height[apex] / (edge + 1)),
                msSNR = (float)Math.Sqrt(height[apex]),
                drSNR = hasDrift ? (float)Math.Sqrt(height[apex]) : 0
            };
            var extension = new PeakEx
            {
                peakDetectResultID = 1,
                function = function,
                isLE = peak.isLE,
                filterResponse = peak.response,
                innerElementCount = centre.Elements,
                centerSumResponse = (float)height[apex],
                nonZeroElementCount = part.Sum(t => t.Item2.Elements),
                msFIndexLiftOff = part.Min(t => t.Item2.AxisIndex),
                msFIndexTouchDown = part.Max(t => t.Item2.AxisIndex)
            };
            return Tuple.Create(peak, extension);
        }
    }
}
