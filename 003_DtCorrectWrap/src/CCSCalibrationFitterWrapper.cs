/*
 * Fits collision cross sections against drift times with a power law whose drift time offset is
 * searched numerically. DoFit brackets the offset between bounds from Min and Max and then narrows
 * it. For each trial offset it calls Residuals, which solves a log-log linear regression for a and
 * b and returns the squared error. A final Residuals call at the chosen offset sets the reported
 * a, b and sum, from which R² is derived.
 */
using System;
using System.Windows;
using DtCorrectWrap.UnsafeStructures;
namespace DtCorrectWrap
{
    public class CCSCalibrationFitterWrapper
    {
        public CCSCalibrationFitterWrapper()
        {
        }

        /// <summary>
        /// Least-squares fit of ccs = a * (driftTime + t0)^b. For each trial t0 the power law is a
        /// straight line in log-log space; t0 is chosen on a grid above -min(driftTime) and refined by
        /// golden-section search to the smallest sum of squared residuals, which is returned with R².
        /// </summary>
        public void DoFit(double[] driftTimes, double[] crossSections, ref double a, ref double b, ref double t0, ref double sumOfSquares, ref double rSquared)
        {
            // The grid starts just above -min(driftTimes), keeping every log argument positive;
            // the 1e-6 nudge keeps the smallest one off zero.
            var low = -Min(driftTimes);
            // Span is max + min, so drift times 2..10 give low -2, span 12, and t0 trials from
            // about -2 to 10.
            var span = Max(driftTimes) - low;
            low += span * 1e-6;
            const int steps = 200;
            var best = 0;
            var bestSum = double.MaxValue;
            for (int i = 0; i <= steps; i++)
            {
                // The a and b written here are overwritten by later calls and discarded.
                var sum = Residuals(driftTimes, crossSections, low + span * i / steps, out a, out b);
                if (sum < bestSum)
                {
                    bestSum = sum;
                    best = i;
                }
            }
            // The bracket is the best grid point's neighbours, clamped to the grid ends when the
            // best is at 0 or 200.
            var left = low + span * Math.Max(0, best - 1) / steps;
            var right = low + span * Math.Min(steps, best + 1) / steps;
            var golden = (Math.Sqrt(5) - 1) / 2;
            for (int i = 0; i < 100; i++)
            {
                var x1 = right - golden * (right - left);
                var x2 = left + golden * (right - left);
                // Each step keeps the side with the smaller residual, shrinking the bracket by
                // about 0.618.
                if (Residuals(driftTimes, crossSections, x1, out a, out b) < Residuals(driftTimes, crossSections, x2, out a, out b))
                {
                    right = x2;
                }
                else
                {
                    left = x1;
                }
            }
            t0 = (left + right) / 2;
            // Recomputing at the midpoint makes a and b match the returned t0.
            sumOfSquares = Residuals(driftTimes, crossSections, t0, out a, out b);
            var mean = 0.0;
            foreach (var ccs in crossSections)
            {
                mean += ccs / crossSections.Length;
            }
            var total = 0.0;
            foreach (var ccs in crossSections)
            {
                total += (ccs - mean) * (ccs - mean);
            }
            // Constant cross sections give zero total variance, and R² is then reported as 0.
            rSquared = total > 0 ? 1 - sumOfSquares / total : 0;
        }

        private static double Residuals(double[] driftTimes, double[] crossSections, double t0, out double a, out double b)
        {
            var n = driftTimes.Length;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                var x = Math.Log(driftTimes[i] + t0);
                var y = Math.Log(crossSections[i]);
                sx += x;
                sy += y;
                sxx += x * x;
                sxy += x * y;
            }
            var denominator = n * sxx - sx * sx;
            // If every log drift time is equal, the slope is undefined and b falls back to 0.
            b = denominator != 0 ? (n * sxy - sx * sy) / denominator : 0;
            a = Math.Exp((sy - b * sx) / n);
            var sum = 0.0;
            for (int i = 0; i < n; i++)
            {
                var r = crossSections[i] - a * Math.Pow(driftTimes[i] + t0, b);
                sum += r * r;
            }
            // A NaN sum, as from the log of a negative argument, is ranked worst so the search
            // moves away from it.
            return double.IsNaN(sum) ? double.MaxValue : sum;
        }

        private static double Min(double[] values)
        {
            // An empty array returns double.MaxValue here and double.MinValue from Max.
            var min = double.MaxValue;
            foreach (var v in values)
            {
                min = Math.Min(min, v);
            }
            return min;
        }

        private static double Max(double[] values)
        {
            var max = double.MinValue;
            foreach (var v in values)
            {
                max = Math.Max(max, v);
            }
            return max;
        }
    }
}
