using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A residue of a cleavage rule: the cleaved one, an exclusion or a common missed cleavage.
    /// </summary>
    [TableName("AAPosition")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AAPosition
    {
        [StringColumnLength(4)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        [ColumnName("AminoAcid")]
        public string AminoAcid;
        [ColumnName("TermSideType")]
        public int TermSideType;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsCleave")]
        public bool IsCleave;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsExclude")]
        public bool IsExclude;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsCommonMissed")]
        public bool IsCommonMissed;
        [ColumnName("CleavageID")]
        public int CleavageID;
    }
}
