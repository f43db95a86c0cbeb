/*
 * One row of the Coef table: a keyed coefficient value, packed sequentially without padding.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// One model coefficient.
    /// </summary>
    [TableName("Coef")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Coef
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ID")]
        public int ID;
        /// <summary>
        /// Stored as an 8-byte double.
        /// </summary>
        [ColumnName("Coefficient")]
        public double Coefficient;
    }
}
