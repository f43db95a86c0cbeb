/*
 * One row of the DbSource table describing the searched protein database: its key, name, path,
 * parsing type and decoy settings.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The protein database searched and its decoys.
    /// </summary>
    [TableName("DbSource")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DbSource
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("DatabaseID")]
        public int DatabaseID;
        /// <summary>
        /// Name and Path each use a fixed 256-character inline buffer, so their marshaled size does
        /// not depend on the text.
        /// </summary>
        [StringColumnLength(256)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        [ColumnName("Name")]
        public string Name;
        [StringColumnLength(256)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        [ColumnName("Path")]
        public string Path;
        [ColumnName("ParsingType")]
        public int ParsingType;
        [ColumnName("DistractionType")]
        public int DistractionType;
        [ColumnName("DistractionMultiplier")]
        public int DistractionMultiplier;
    }
}
