/*
 * Maps one row of the AACoef table: a coefficient tied to a residue and a modification type, laid
 * out field by field with no padding.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The coefficient of one (modified) residue.
    /// </summary>
    [TableName("AACoef")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AACoef
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ID")]
        public int ID;
        [ColumnName("AAID")]
        public int AAID;
        /// <summary>
        /// The residue text is held in a fixed four-character inline buffer.
        /// </summary>
        [StringColumnLength(4)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        [ColumnName("AminoAcid")]
        public string AminoAcid;
        [ColumnName("ModificationTypeID")]
        public int ModificationTypeID;
        [ColumnName("Coefficient")]
        public double Coefficient;
    }
}
