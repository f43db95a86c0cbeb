/*
 * One row of an additive retention-time model with N-terminal weights. It holds a log-length
 * coefficient and a model offset as doubles, where the linear model has a LinearFitID, plus ids
 * for the amino-acid and N-terminal coefficient sets, statistics and a median delta-T set.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The additive retention-time model with N-terminal weights.
    /// </summary>
    [TableName("RTModelCalAdditiveModifiedLinearNTerm")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class RTModelCalAdditiveModifiedLinearNTerm
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ID")]
        public int ID;
        [ColumnName("LogLengthCoef")]
        public double LogLengthCoef;
        [ColumnName("ModelOffset")]
        public double ModelOffset;
        [ColumnName("AACoefSetID")]
        public int AACoefSetID;
        [ColumnName("NTCoefSetID")]
        public int NTCoefSetID;
        [ColumnName("StatsID")]
        public int StatsID;
        [ColumnName("MedianDeltaTSetID")]
        public int MedianDeltaTSetID;
    }
}
