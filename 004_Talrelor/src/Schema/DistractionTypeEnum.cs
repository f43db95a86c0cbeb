/*
 * Maps each integer distraction type to a name in the DistractionTypeEnum table; the name is
 * marshalled as a fixed 32-character inline buffer, and the fields are packed without padding.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the decoy (distraction) protein types.
    /// </summary>
    [TableName("DistractionTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DistractionTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("DistractionType")]
        public int DistractionType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
