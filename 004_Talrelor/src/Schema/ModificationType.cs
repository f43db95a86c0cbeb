/*
 * Describes one modification in the ModificationType table: a name and description in fixed
 * 64-character buffers, a double delta mass, AppliesTo text and a chemical formula in 32-character
 * buffers, five flags and a position type code. Sequential layout with Pack = 1 keeps the fields
 * in declaration order with no padding, so reordering fields or changing a SizeConst changes the
 * marshalled record.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A modification known to the search.
    /// </summary>
    [TableName("ModificationType")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ModificationType
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ModificationTypeID")]
        public int ModificationTypeID;
        [StringColumnLength(64)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        [ColumnName("Name")]
        public string Name;
        [ColumnName("DeltaMass")]
        public double DeltaMass;
        [StringColumnLength(64)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        [ColumnName("Description")]
        public string Description;
        /// <summary>
        /// Each bool in this class is marshalled with I1 as a single byte rather than the four-byte
        /// default.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsFixed")]
        public bool IsFixed;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("AppliesTo")]
        public string AppliesTo;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("AppliesToAll")]
        public bool AppliesToAll;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsIsotopic")]
        public bool IsIsotopic;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsPhosphoMod")]
        public bool IsPhosphoMod;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsEnriched")]
        public bool IsEnriched;
        [ColumnName("ModificationPositionType")]
        public int ModificationPositionType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("ChemicalFormula")]
        public string ChemicalFormula;
    }
}
