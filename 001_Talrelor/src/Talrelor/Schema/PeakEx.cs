using System;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Record layout for the PeakEx table. Sequential layout with Pack = 1 makes Marshal.SizeOf
    /// match the packed column lengths, so the record length stored in the schema equals the sum of
    /// the column widths with no padding.
    /// </summary>
    [TableName("PeakEx")]
    [TableVersion(3, 1)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PeakEx
    {
        /// <summary>
        /// PeakID
        /// </summary>                   
        [ColumnName("PeakID")]
        public int PeakID;
        /// <summary>
        /// PeakDetectResultID
        /// </summary>                   
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("PeakDetectResultID")]
        public int peakDetectResultID;
        /// <summary>
        /// Func.  Identifies the source function that supplied the observed spectrum.
        /// </summary>                   
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("Func")]
        public int function;
        /// <summary>
        /// IsLE
        /// </summary>                   
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsLE")]
        public bool isLE;
        /// <summary>
        /// proportional to peak volume
        /// </summary>                   
        [ColumnName("filterResponse")]
        public float filterResponse;
        /// <summary>
        /// number of peak elements (in any of three dimensions) whose response exceeded a 
        /// user-specified threshold
        /// </summary>                   
        [ColumnName("innerElementCount")]
        public int innerElementCount;
        /// <summary>
        /// total peak response found at the peak's center along each of the three dimensions 
        /// </summary>                   
        [ColumnName("centerSumResponse")]
        public float centerSumResponse;
        /// <summary>
        /// non-zero peak elements (in any of three dimensions)
        /// </summary>                   
        [ColumnName("nonZeroElementCount")]
        public int nonZeroElementCount;
        /// <summary>
        /// when the peak first appears along the cone's vertical (MS) axis
        /// </summary>                   
        [ColumnName("MsFIndexLiftOff")]
        public double msFIndexLiftOff;
        /// <summary>
        /// MsFIndexTouchDown
        /// </summary>                   
        [ColumnName("MsFIndexTouchDown")]
        public double msFIndexTouchDown;

    }
}
