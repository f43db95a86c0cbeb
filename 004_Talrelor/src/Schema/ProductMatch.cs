/*
 * Stores one ProductMatch row linking a product ion, by AmrtID, to a precursor match by
 * PrecursorMatchID. It holds the mass error in Da and ppm as doubles, retention and drift errors
 * as floats, and a deisotope result id.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A product ion matched to a fragment.
    /// </summary>
    [TableName("ProductMatch")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProductMatch
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ProductMatchID")]
        public int ProductMatchID;
        [ColumnName("PrecursorMatchID")]
        public int PrecursorMatchID;
        [ColumnName("AmrtID")]
        public int AmrtID;
        [ColumnName("MassErrorDa")]
        public double MassErrorDa;
        [ColumnName("MassErrorPPM")]
        public double MassErrorPPM;
        [ColumnName("RTError")]
        public float RTError;
        [ColumnName("DriftError")]
        public float DriftError;
        [ColumnName("DeisotopeResultID")]
        public int DeisotopeResultID;
    }
}
