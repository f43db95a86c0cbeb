using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Membership of a residue coefficient in a set.
    /// </summary>
    [TableName("AACoefSet")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AACoefSet
    {
        [ColumnName("SetID")]
        public int SetID;
        [ColumnName("AACoefID")]
        public int AACoefID;
    }
}
