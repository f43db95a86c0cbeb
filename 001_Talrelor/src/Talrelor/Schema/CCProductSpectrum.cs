using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The product AMRTs binned under one precursor charge cluster. The ID array makes this a variable-length record,
    /// which is written through ToBinary.
    /// </summary>
    [TableName("CCProductSpectrum")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CCProductSpectrum
    {
        [ForeignKey("ChargeCluster")]
        [ColumnName("PrecursorChargeClusterID")]
        public int precursorChargeClusterID;
        [ForeignKey("AMRT")]
        [ColumnName("ProductIDs")]
        public int[] productIDs;

        public byte[] ToBinary()
        {
            return BitConverter.GetBytes(precursorChargeClusterID).Concat(BinaryFileWriter.ArrayToByteArray(productIDs)).ToArray();
        }
    }
}
