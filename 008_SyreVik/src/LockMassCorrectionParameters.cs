namespace SyreVik
{
    public class LockMassCorrectionParameters
    {
        public bool DoCorrection { get; set; }
        public double ExpectedMz { get; set; }
    }
}
