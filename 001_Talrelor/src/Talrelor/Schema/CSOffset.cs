using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The mass offset in ppm that Peptide3D corrected for one charge state.
    /// </summary>
    [TableName("CSOffset")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CSOffset
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("CSOffsetID")]
        public int CSOffsetID;
        [ForeignKey("DeIsotopeResult")]
        [ColumnName("DeIsotopeResultID")]
        public int DeIsotopeResultID;
        [ColumnName("ChargeState")]
        public int ChargeState;
        [ColumnName("OffsetPPM")]
        public double OffsetPPM;
    }
}
