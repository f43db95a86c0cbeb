using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The instrument that acquired the data. The text columns have fixed widths; isTOF is read
    /// from table version 1.1 on.
    /// </summary>
    [TableName("InstrumentInfo")]
    [TableVersion(1, 1)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class InstrumentInfo
    {
        [StringColumnLength(64)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        [ColumnName("Model")]
        public string Model;
        [StringColumnLength(64)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        [ColumnName("SerialNumber")]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsTOF")]
        public bool isTOF;
    }
}
