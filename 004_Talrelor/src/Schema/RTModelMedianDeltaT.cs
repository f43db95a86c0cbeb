/*
 * Records one median retention-time error paired with the retention time it applies to, both as
 * floats, under an fpKEY id; RTModelMedianDeltaTSet rows store a MedianDeltaTID of the same type.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Median retention-time error at one retention time.
    /// </summary>
    [TableName("RTModelMedianDeltaT")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class RTModelMedianDeltaT
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ID")]
        public int ID;
        [ColumnName("MedianDeltaT")]
        public float MedianDeltaT;
        [ColumnName("RetentionTime")]
        public float RetentionTime;
    }
}
