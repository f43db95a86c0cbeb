/*
 * Describes one row of the Digest table: an fpKEY integer id, a name held in a fixed 32-character
 * marshalled buffer, and integer limits on amino-acid counts and missed cleavages, all packed in
 * declaration order with no padding.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// One digest reagent of the search.
    /// </summary>
    [TableName("Digest")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Digest
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("DigestID")]
        public int DigestID;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
        [ColumnName("MinAminoAcids")]
        public int MinAminoAcids;
        [ColumnName("MaxAminoAcids")]
        public int MaxAminoAcids;
        [ColumnName("MaxMissedCleavages")]
        public int MaxMissedCleavages;
    }
}
