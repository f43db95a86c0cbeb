/*
 * Maps each integer parsing type to a name in the ParsingTypeEnum table; the name is marshalled as
 * a fixed 32-character inline buffer, and the fields are packed in declaration order.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the FASTA header formats.
    /// </summary>
    [TableName("ParsingTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ParsingTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ParsingType")]
        public int ParsingType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
