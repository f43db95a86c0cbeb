using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Scan settings of the acquisition; a drift channel count of 0 means no ion mobility.
    /// </summary>
    [TableName("FunctionParameter")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class FunctionParameter
    {
        [ColumnName("ScanTimeSeconds")]
        public float scanTimeSeconds;
        [ColumnName("PusherFrequency")]
        public float pusherFrequency;
        [ColumnName("DriftChannelCount")]
        public int driftChannelCount;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsNegIonMode")]
        public bool isNegIonMode;
    }
}
