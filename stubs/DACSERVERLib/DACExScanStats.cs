// Stand-in for the vendor's Data Access Server COM class DACExScanStats (library DACSERVERLib):
// the set mass and the TransportRF value (the pusher frequency in Hz, as the project uses it) of
// one scan line of _funcNNN.txt.
namespace DACSERVERLib
{
    public class DACExScanStats
    {
        public float SetMass { get; private set; }

        public short TransportRF { get; private set; }

        public int GetExScanStats(string rawFolder, short function, int process, int scan)
        {
            var scans = FunctionFile.Open(rawFolder, function).Scans;
            if (scan < 1 || scan > scans.Count)
            {
                return DACScanStats.ScanOutOfRange;
            }
            SetMass = scans[scan - 1].SetMass;
            TransportRF = scans[scan - 1].TransportRF;
            return 0;
        }
    }
}
