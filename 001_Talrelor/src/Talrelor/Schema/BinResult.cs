/*
 * Fixed-width row that ties one processing run, given by its Guid ProcessorID, and its
 * BinParameter row to the binning window values the run used.
 */
using System;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The retention-time and drift windows one Peptide3D run binned precursors and products with.
    /// </summary>
    [TableName("BinResult")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class BinResult
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("BinResultID")]
        public int BinResultID;
        [ForeignKey("ProcessingProgram")]
        [ColumnName("ProcessorID")]
        public Guid ProcessorID;
        [ForeignKey("BinParameter")]
        [ColumnName("BinParameterID")]
        public int BinParameterID;
        /// <summary>
        /// This column has the same name as one in BinParameter, but the row carries its own copy
        /// of the value.
        /// </summary>
        [ColumnName("RtBinWindowFractionFWHM")]
        public float RtBinWindowFractionFWHM;
        [ColumnName("DriftLowHighOffset")]
        public float DriftLowHighOffset;
    }
}
