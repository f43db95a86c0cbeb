using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A stretch of a protein covered by a peptide match.
    /// </summary>
    [TableName("PepsInProtein")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PepsInProtein
    {
        [ColumnName("ProteinID")]
        public int ProteinID;
        [ColumnName("ProtStartIndex")]
        public int ProtStartIndex;
        [ColumnName("SequenceLength")]
        public int SequenceLength;
        [ColumnName("DigestID")]
        public int DigestID;
    }
}
