/*
 * Names each integer modification position type in ModificationPositionTypeEnum; ModificationType
 * stores an integer of the same type in its ModificationPositionType column, and the name is
 * marshalled as a fixed 32-character buffer.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the modification position types.
    /// </summary>
    [TableName("ModificationPositionTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ModificationPositionTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ModificationPositionType")]
        public int ModificationPositionType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
