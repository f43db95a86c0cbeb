/*
 * Maps each integer peptide match type to a name in PepMatchTypeEnum; the name is held in a fixed
 * 32-character marshalled buffer, and the fields are packed without padding.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the peptide match types.
    /// </summary>
    [TableName("PepMatchTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PepMatchTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("PepMatchType")]
        public int PepMatchType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
