using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The product AMRTs binned under one precursor AMRT. The ID array makes this a variable-length record,
    /// which is written through ToBinary.
    /// </summary>
    [TableName("ProductSpectrum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProductSpectrum
    {
        [ForeignKey("AMRT")]
        [ColumnName("PrecursorAmrtID")]
        public int precursorAmrtID;
        [ForeignKey("AMRT")]
        [ColumnName("ProductIDs")]
        public int[] productIDs;

        public byte[] ToBinary()
        {
            return BitConverter.GetBytes(precursorAmrtID).Concat(BinaryFileWriter.ArrayToByteArray(productIDs)).ToArray();
        }
    }
}
