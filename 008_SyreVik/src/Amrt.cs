/*
 * Holds one AMRT record read from a Peptide3D.bin table as an immutable value: the constructor
 * sets every get-only property once, so a copy can be passed around without later change.
 */
namespace SyreVik
{
    /// <summary>
    /// Key pairs the AMRT ID with its precursor flag, which together identify the record.
    /// </summary>
    public struct Amrt
    {
        public AmrtKey Key { get; }
        public double MHPlus { get; }
        public double MHPlusError { get; }
        public float AverageCharge { get; }
        public int MostIntenseIonCharge { get; }
        public double MostIntenseIonDriftTime { get; }
        public float Counts { get; }
        public float Response { get; }

        public Amrt(AmrtKey key, double mhPlus, double mhPlusError, float averageCharge, int mostIntenseIonCharge,
            double mostIntenseIonDriftTime, float counts, float response)
        {
            Key = key;
            MHPlus = mhPlus;
            MHPlusError = mhPlusError;
            AverageCharge = averageCharge;
            MostIntenseIonCharge = mostIntenseIonCharge;
            MostIntenseIonDriftTime = mostIntenseIonDriftTime;
            Counts = counts;
            Response = response;
        }
    }
}
