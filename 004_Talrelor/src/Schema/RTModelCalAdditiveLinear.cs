/*
 * One row of an additive linear retention-time model: a log-mass coefficient as a double, plus
 * integer ids whose column names point to a linear fit, an amino-acid coefficient set, model
 * statistics and a median delta-T set.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The additive linear retention-time model.
    /// </summary>
    [TableName("RTModelCalAdditiveLinear")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class RTModelCalAdditiveLinear
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ID")]
        public int ID;
        [ColumnName("LogMassCoef")]
        public double LogMassCoef;
        [ColumnName("LinearFitID")]
        public int LinearFitID;
        [ColumnName("AACoefSetID")]
        public int AACoefSetID;
        [ColumnName("StatsID")]
        public int StatsID;
        [ColumnName("MedianDeltaTSetID")]
        public int MedianDeltaTSetID;
    }
}
