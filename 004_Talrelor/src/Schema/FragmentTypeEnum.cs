/*
 * Names each fragment type code in the FragmentTypeEnum table; the key is a single byte, so codes
 * run from 0 to 255, and the name fills a fixed 32-character marshalled buffer.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the fragment ion types.
    /// </summary>
    [TableName("FragmentTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class FragmentTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("FragmentType")]
        public byte FragmentType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
