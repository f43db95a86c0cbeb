/*
 * Stores a MassCal row: the SearchResultID it belongs to, a charge, an IsGood flag, and PPMSlope,
 * PPMOffset and RmsErrorSlope as doubles, packed in declaration order without padding.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The mass calibration for one charge.
    /// </summary>
    [TableName("MassCal")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class MassCal
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("MassCalID")]
        public int MassCalID;
        [ColumnName("SearchResultID")]
        public int SearchResultID;
        /// <summary>
        /// I1 marshals the bool as one byte instead of the four-byte default.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsGood")]
        public bool IsGood;
        [ColumnName("Charge")]
        public int Charge;
        [ColumnName("PPMSlope")]
        public double PPMSlope;
        [ColumnName("PPMOffset")]
        public double PPMOffset;
        [ColumnName("RmsErrorSlope")]
        public double RmsErrorSlope;
    }
}
