using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Membership of a median error in a set.
    /// </summary>
    [TableName("RTModelMedianDeltaTSet")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class RTModelMedianDeltaTSet
    {
        [ColumnName("SetID")]
        public int SetID;
        [ColumnName("MedianDeltaTID")]
        public int MedianDeltaTID;
    }
}
