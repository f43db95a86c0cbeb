// Stand-in for the native drift-time reader that 003_DtCorrectWrap wraps (the unmanaged
// CompressedDataCluster of a "_funcNNN.cdt" file). It reads the plain .cdt layout described in
// stubs/README.md into unmanaged memory; Module1 opens, loads a scan and closes.
namespace DtCorrectWrap.UnsafeStructures
{
    /// <summary>
    /// A .cdt file held in unmanaged memory, with the scan last loaded by Module1.dy split into
    /// drift bins: the points of bin b are BinStarts[b] to BinStarts[b + 1] - 1.
    /// </summary>
    public unsafe struct CompressedDataCluster
    {
        public int ScanCount;
        public int DriftBinCount;
        public int MassAxisLength;
        public float* MassAxis;
        public float* RetentionTimes;
        public long* ScanOffsets;
        public byte* Data;
        public int LoadedScan;
        public int PointCount;
        public int* BinStarts;
        public int* MassIndexes;
        public float* Intensities;
        public int* Flags;
    }
}
