/*
 * One row of the CleavageDescription table, linking a cleavage rule key to the digest it belongs
 * to; fields are packed in declaration order.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// One cleavage rule of a digest.
    /// </summary>
    [TableName("CleavageDescription")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CleavageDescription
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("CleavageID")]
        public int CleavageID;
        [ColumnName("DigestID")]
        public int DigestID;
    }
}
