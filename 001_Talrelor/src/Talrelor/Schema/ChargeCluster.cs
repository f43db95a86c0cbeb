/*
 * Describes one charge-cluster row and writes it by hand, because the three trailing arrays make
 * rows differ in length. ToBinary emits the columns in the order the fields are declared, so the
 * fixed part always has the same size and the arrays follow it. The row links to its AMRT through
 * amrtID. Each entry of isotopeIDs names a Peak row.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The isotopes of one AMRT at one charge. The isotope arrays make this a variable-length
    /// record, which is written through ToBinary.
    /// </summary>
    [TableName("ChargeCluster")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ChargeCluster
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ChargeClusterID")]
        public int clusterID;
        [ForeignKey("AMRT")]
        [ColumnName("AmrtID")]
        public int amrtID;
        /// <summary>
        /// Stored as one byte through I1 marshalling. ToBinary writes it with BoolToByte, packed
        /// together with charge.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsPrecursor")]
        public bool isPrecursor;
        /// <summary>
        /// A byte, so the column holds charges 0 to 255, and ToBinary writes it raw with no
        /// conversion.
        /// </summary>
        [ColumnName("Charge")]
        public byte charge;
        [ColumnName("MHPlus")]
        public double mhPlus;
        [ColumnName("ErrMHPlus")]
        public double errMHPlus;
        [ColumnName("Counts")]
        public float counts;
        [ColumnName("ErrCounts")]
        public float errCounts;
        [ColumnName("Response")]
        public float response;
        [ColumnName("ErrResponse")]
        public float errResponse;
        [ColumnName("RetentionTime")]
        public float rt;
        [ColumnName("ErrRetentionTime")]
        public float errRt;
        [ColumnName("Drift")]
        public double Drift;
        [ColumnName("ErrDrift")]
        public double errDrift;
        [ColumnName("FWHM")]
        public float fwhm;
        [ColumnName("DriftFWHM")]
        public double DriftFwhm;
        [ColumnName("sigmaAMU")]
        public double sigmaAMU;
        [ColumnName("LiftOffRT")]
        public float liftOffRT;
        [ColumnName("InflectionUpRT")]
        public float inflectionUpRT;
        [ColumnName("InflectionDownRT")]
        public float inflectionDownRT;
        [ColumnName("TouchDownRT")]
        public float touchdownRT;
        /// <summary>
        /// Each ID refers to a row of the Peak table. ToBinary writes the array as it stands, and
        /// nothing here checks that the IDs exist.
        /// </summary>
        [ForeignKey("Peak")]
        [ColumnName("IsotopeIDs")]
        public int[] isotopeIDs;
        [ColumnName("IsotopeNumbers")]
        public int[] isotopeNumbers;
        [ColumnName("CorrectedCounts")]
        public float[] correctedCounts;

        /// <summary>
        /// The columns in schema order: fixed columns as their bytes, arrays with a count prefix.
        /// </summary>
        public byte[] ToBinary()
        {
            // The fixed columns total 4+4+2+8+8+24+8+8+4+8+8+16 = 102 bytes before the first
            // array. A change to any field's type shifts every byte after it, including all three
            // arrays.
            return new[]
                {
                    BitConverter.GetBytes(clusterID),
                    BitConverter.GetBytes(amrtID),
                    new[] { BinaryFileWriter.BoolToByte(isPrecursor), charge },
                    BitConverter.GetBytes(mhPlus),
                    BitConverter.GetBytes(errMHPlus),
                    BitConverter.GetBytes(counts),
                    BitConverter.GetBytes(errCounts),
                    BitConverter.GetBytes(response),
                    BitConverter.GetBytes(errResponse),
                    BitConverter.GetBytes(rt),
                    BitConverter.GetBytes(errRt),
                    BitConverter.GetBytes(Drift),
                    BitConverter.GetBytes(errDrift),
                    BitConverter.GetBytes(fwhm),
                    BitConverter.GetBytes(DriftFwhm),
                    BitConverter.GetBytes(sigmaAMU),
                    BitConverter.GetBytes(liftOffRT),
                    BitConverter.GetBytes(inflectionUpRT),
                    BitConverter.GetBytes(inflectionDownRT),
                    BitConverter.GetBytes(touchdownRT),
                    BinaryFileWriter.ArrayToByteArray(isotopeIDs),
                    BinaryFileWriter.ArrayToByteArray(isotopeNumbers),
                    BinaryFileWriter.ArrayToByteArray(correctedCounts)
                }.SelectMany(bytes => bytes).ToArray();
        }
    }
}
