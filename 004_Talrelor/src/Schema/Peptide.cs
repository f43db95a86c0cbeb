/*
 * Records one Peptide row: component and peptide type ids, a DbMHPlus mass, ModelRT and
 * ModelDriftCS1 as floats, a one-byte loss type, and a start index and length that mark the
 * sequence span.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A peptide match.
    /// </summary>
    [TableName("Peptide")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Peptide
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("PeptideID")]
        public int PeptideID;
        [ColumnName("ComponentID")]
        public int ComponentID;
        [ColumnName("PeptideType")]
        public int PeptideType;
        [ColumnName("DbMHPlus")]
        public double DbMHPlus;
        [ColumnName("ModelRT")]
        public float ModelRT;
        [ColumnName("ModelDriftCS1")]
        public float ModelDriftCS1;
        [ColumnName("LossType")]
        public byte LossType;
        /// <summary>
        /// No sequence text is stored here. A start of 10 with a length of 8 covers eight positions
        /// beginning at 10.
        /// </summary>
        [ColumnName("SequenceStartIndex")]
        public int SequenceStartIndex;
        [ColumnName("SequenceLength")]
        public int SequenceLength;
    }
}
