using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The scan times at which the acquisition switched to a function.
    /// </summary>
    [TableName("SwitchList")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SwitchList
    {
        [ColumnName("FunctionIndex")]
        public int functionIndex;
        [ColumnName("ScanTimeMin")]
        public float scanTimeMin;
    }
}
