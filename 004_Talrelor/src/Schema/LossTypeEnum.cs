/*
 * Names each neutral loss type in the LossTypeEnum table; its one-byte key has the same type as
 * the LossType columns of Fragment and Peptide, and the name is a fixed 32-character buffer.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the neutral loss types.
    /// </summary>
    [TableName("LossTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class LossTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("LossType")]
        public byte LossType;
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
