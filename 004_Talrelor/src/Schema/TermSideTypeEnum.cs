/*
 * Maps each integer term side type to a name in the TermSideTypeEnum table; the name is marshalled
 * as a fixed 32-character inline buffer, and the fields are packed in declaration order.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the sides of a cleavage residue.
    /// </summary>
    [TableName("TermSideTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TermSideTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("TermSideType")]
        public int TermSideType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
