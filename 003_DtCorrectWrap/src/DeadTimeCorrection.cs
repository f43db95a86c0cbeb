using System;
using DtCorrectWrap.UnsafeStructures;

namespace DtCorrectWrap
{
    public class DeadTimeCorrection : IDeadTimeCorrection
    {
        private float _scanTime;
        private float _pushFreq;
        private float _lteff;
        private float _veff;
        private float _resolution;
        private float _NPmultiplier;

        public DeadTimeCorrection(double scanTime, double pushFreq, double lteff, double veff, double resolution)
        {
            // Each setting is narrowed to float, so precision beyond single precision is lost.
            this._scanTime = (float)scanTime;
            this._pushFreq = (float)pushFreq;
            this._lteff = (float)lteff;
            this._veff = (float)veff;
            this._resolution = (float)resolution;
        }

        /// <summary>
        /// Dead time of the time-to-digital converter after each recorded ion, in seconds.
        /// </summary>
        private const double DetectorDeadTime = 5e-9;

        /// <summary>
        /// Share of live pushes recording an ion above which a peak is too intense to correct.
        /// </summary>
        private const double MaximumCorrectableFraction = 0.9;

        private const double AtomicMassUnit = 1.66053906660e-27;
        private const double ElementaryCharge = 1.602176634e-19;

        /// <summary>
        /// Poisson correction of TDC counts. Each push records at most one ion per dead-time window,
        /// so a peak observed in a fraction f of its live pushes had -ln(1 - f) ions a push. A peak
        /// wider in flight time than the dead time spans several windows, and ions of earlier peaks
        /// arriving less than a dead time before a peak leave the detector dead for it. Flight times
        /// come from Lteff (mm) and Veff (V), peak widths from the resolution, and the pushes in
        /// a scan from the scan time (s) and the push frequency (Hz). Peaks above the correctable
        /// fraction are corrected as at that fraction and flagged not accurate.
        /// </summary>
        public void CorrectPeaks(float[] massChargeRatios, float[] intensities, ref bool[] accurate)
        {
            var n = intensities.Length;
            if (accurate == null || accurate.Length != n)
            {
                accurate = new bool[n];
            }
            double pushes = (double)this._scanTime * this._pushFreq;
            if (pushes <= 0)
            {
                return;
            }
            var times = new double[n];
            var order = new int[n];
            for (int i = 0; i < n; i++)
            {
                times[i] = this._lteff / 1000.0 * Math.Sqrt(massChargeRatios[i] * AtomicMassUnit / (2 * ElementaryCharge * this._veff));
                order[i] = i;
            }
            Array.Sort((double[])times.Clone(), order);
            var ionsPerWindow = new double[n];
            var blocking = 0.0;
            var firstBlocking = 0;
            foreach (var i in order)
            {
                while (times[order[firstBlocking]] < times[i] - DetectorDeadTime)
                {
                    blocking -= ionsPerWindow[order[firstBlocking++]];
                }
                var windows = Math.Max(1.0, times[i] / (this._resolution * DetectorDeadTime));
                var fraction = intensities[i] / (pushes * windows * Math.Exp(-blocking));
                accurate[i] = fraction < MaximumCorrectableFraction;
                ionsPerWindow[i] = -Math.Log(1 - Math.Min(fraction, MaximumCorrectableFraction));
                intensities[i] = (float)(ionsPerWindow[i] * pushes * windows);
                blocking += ionsPerWindow[i];
            }
        }
    }

}
