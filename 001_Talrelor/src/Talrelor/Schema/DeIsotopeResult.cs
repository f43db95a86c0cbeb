/*
 * Fixed-width row that records the MH+ and intensity floors one run applied to low-energy (LE) and
 * high-energy (HE) ions. It links the run to the processing program, to its settings row and to
 * the PeakDetectResult it followed.
 */
using System;
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The mass and intensity limits one Peptide3D run applied to its AMRTs.
    /// </summary>
    [TableName("DeIsotopeResult")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DeIsotopeResult
    {
        /// <summary>
        /// CSOffset rows point back to this row through their DeIsotopeResultID column.
        /// </summary>
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("DeIsotopeResultID")]
        public int DeIsotopeResultID;
        [ForeignKey("ProcessingProgram")]
        [ColumnName("ProcessorID")]
        public Guid ProcessorID;
        [ForeignKey("DeIsotopeParameter")]
        [ColumnName("DeIsotopeParameterID")]
        public int deIsotopeParameterID;
        [ForeignKey("PeakDetectResult")]
        [ColumnName("PeakDetectResultID")]
        public int peakDetectResultID;
        /// <summary>
        /// MH+ limits and intensity thresholds are doubles, eight bytes each.
        /// </summary>
        [ColumnName("MinLEMHPlus")]
        public double MinLEMHPlus;
        [ColumnName("MinHEMHPlus")]
        public double MinHEMHPlus;
        [ColumnName("MinLEIntenThresh")]
        public double MinLEIntenThresh;
        [ColumnName("MinHEIntenThresh")]
        public double MinHEIntenThresh;
    }
}
