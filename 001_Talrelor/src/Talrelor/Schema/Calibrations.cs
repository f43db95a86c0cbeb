/*
 * Declares the Calibration table record, version 1.0, whose public fields become columns through
 * RecordSchema.GetSchema. They are a key calibration ID, a foreign key to AcquisitionParameter,
 * two flags, an order and eight doubles.
 */
using System;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    // ReSharper disable InconsistentNaming
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [TableName("Calibration")]
    [TableVersion(1,0)]
    public class Calibrations
    {
        [FieldProperties(BinaryFormat.FieldProperties.fpKEY | BinaryFormat.FieldProperties.fpINDEX_KEY)]
        [ColumnName("CalID")]
        public Int32 CalID;

        [ForeignKey("AcquisitionParameter")]
        [ColumnName("AcquisitionID")]
        public Int32 AcquisitionID;

        /// <summary>
        /// MarshalAs I1 makes each bool one byte, matching the 1-byte ftBOOLEAN column length, so
        /// with Pack = 1 the record marshals to 4+4+1+1+4+8×8 = 78 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsMachineCal")]
        public bool isMachineCal;

        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsRootCal")]
        public bool isRootCal;

        [ColumnName("CalOrder")]
        public Int32 calOrder;
        
        [ColumnName("C0")]
        public double c0;

        [ColumnName("C1")]
        public double c1;

        [ColumnName("C2")]
        public double c2;

        [ColumnName("C3")]
        public double c3;

        [ColumnName("C4")]
        public double c4;

        [ColumnName("C5")]
        public double c5;

        [ColumnName("C6")]
        public double c6;

        [ColumnName("StdDev")]
        public double stdDev;

    }
    // ReSharper restore InconsistentNaming
}
