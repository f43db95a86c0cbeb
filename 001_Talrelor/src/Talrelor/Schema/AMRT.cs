/*
 * Declares the fixed-width row layout of the AMRT table. Each public field is one column, named by
 * its ColumnName attribute and stored in declaration order, and sequential layout with Pack = 1
 * leaves no padding between columns. Any change of field order or type therefore changes the row's
 * bytes. ChargeCluster rows point back to these rows through their AmrtID column.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// One accurate-mass/retention-time feature found by Peptide3D: a precursor (low energy) or a
    /// product (elevated energy), summed over its charge clusters.
    /// </summary>
    [TableName("AMRT")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AMRT
    {
        /// <summary>
        /// amrtID and isPrecursor together form the key, so a precursor and a product can carry the
        /// same ID number.
        /// </summary>
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("AmrtID")]
        public int amrtID;
        /// <summary>
        /// The I1 marshalling stores the flag as a single byte, which keeps the packed row size
        /// fixed.
        /// </summary>
        [FieldProperties(FieldProperties.fpKEY)]
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsPrecursor")]
        public bool isPrecursor;
        [ColumnName("MHPlus")]
        public double mhPlus;
        [ColumnName("ErrMHPlus")]
        public double errMHPlus;
        [ColumnName("AverageCharge")]
        public float aveCharge;
        [ColumnName("FidCharge")]
        public int fidCharge;
        [ColumnName("FidDrift")]
        public double fidDrift;
        [ColumnName("ErrDrift")]
        public double errDrift;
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
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("Display")]
        public bool Display;
    }
}
