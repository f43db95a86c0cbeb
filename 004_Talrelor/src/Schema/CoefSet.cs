using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Membership of a coefficient in a set.
    /// </summary>
    [TableName("CoefSet")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CoefSet
    {
        [ColumnName("SetID")]
        public int SetID;
        [ColumnName("CoefID")]
        public int CoefID;
    }
}
