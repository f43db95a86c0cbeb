/*
 * Maps each integer peptide type to a name in PeptideTypeEnum; Peptide stores the same integer
 * type in its PeptideType column, and the name is a fixed 32-character buffer.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the peptide types.
    /// </summary>
    [TableName("PeptideTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PeptideTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("PeptideType")]
        public int PeptideType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
