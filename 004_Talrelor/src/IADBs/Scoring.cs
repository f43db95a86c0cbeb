using System;

namespace Talrelor.IADBs
{
    class Scoring
    {
        public static float CalcBYTheoretical(int numAA, float precIntensity)
        {
            // The result is capped at 2*(numAA-4). numAA 10 with intensity 1000 gives about 1.32.
            float peaks = (float)(0.04580000042915344 * Math.Pow(numAA * precIntensity, 0.3648030161857605));

            // fold results if it's greater than y+b ions
            float maxPeaks = 2 * (numAA - 4);
            return Math.Min(peaks, maxPeaks);
        }
    }
}
