/*
 * One row of the CuratedTypeEnum table, pairing a curation code as key with its name.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Names of the curation states.
    /// </summary>
    [TableName("CuratedTypeEnum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CuratedTypeEnum
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("CuratedType")]
        public int CuratedType;
        /// <summary>
        /// The name is held in a fixed 32-character inline buffer.
        /// </summary>
        [StringColumnLength(32)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        [ColumnName("Name")]
        public string Name;
    }
}
