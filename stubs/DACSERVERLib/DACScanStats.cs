// Stand-in for the vendor's Data Access Server COM class DACScanStats (library DACSERVERLib):
// one scan line of _funcNNN.txt. Function and scan numbers are 1-based; status 0 is success.
namespace DACSERVERLib
{
    public class DACScanStats
    {
        public const int ScanOutOfRange = 1;

        public float RetnTime { get; private set; }

        public int Continuum { get; private set; }

        public int AccurateMass { get; private set; }

        public int GetScanStats(string rawFolder, short function, int process, int scan)
        {
            var scans = FunctionFile.Open(rawFolder, function).Scans;
            if (scan < 1 || scan > scans.Count)
            {
                return ScanOutOfRange;
            }
            var line = scans[scan - 1];
            RetnTime = line.RetentionTime;
            Continuum = line.Continuum;
            AccurateMass = line.AccurateMass;
            return 0;
        }
    }
}
