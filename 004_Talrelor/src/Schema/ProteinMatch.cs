/*
 * Holds one ProteinMatch row under an fpKEY id: a float score, two AbsQuan amounts and a coverage
 * as floats, a curated type, integer counts of peptide, variable-modification and fragment matches
 * alongside a PepTotal, and RMS mass errors for precursor and product plus an RMS product
 * retention-time error, all packed in declaration order without padding.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A protein found by the search.
    /// </summary>
    [TableName("ProteinMatch")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProteinMatch
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ProteinMatchID")]
        public int ProteinMatchID;
        [ColumnName("Score")]
        public float Score;
        [ColumnName("AbsQuanNGrams")]
        public float AbsQuanNGrams;
        [ColumnName("AbsQuanFMoles")]
        public float AbsQuanFMoles;
        [ColumnName("Coverage")]
        public float Coverage;
        [ColumnName("CuratedType")]
        public int CuratedType;
        [ColumnName("PepMatches")]
        public int PepMatches;
        [ColumnName("VarModMatches")]
        public int VarModMatches;
        [ColumnName("FragMatches")]
        public int FragMatches;
        [ColumnName("PepTotal")]
        public int PepTotal;
        [ColumnName("RmsMassErrPrec")]
        public float RmsMassErrPrec;
        [ColumnName("RmsMassErrProd")]
        public float RmsMassErrProd;
        [ColumnName("RmsRtErrProd")]
        public float RmsRtErrProd;
    }
}
