/*
 * Summarises a retention-time model's fit: a one-byte IsGood flag, the number of training peptides
 * and a double standard deviation, under an fpKEY id of the same type as the models' StatsID
 * columns.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Quality of a retention-time model.
    /// </summary>
    [TableName("RTModelStats")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class RTModelStats
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("ID")]
        public int ID;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsGood")]
        public bool IsGood;
        [ColumnName("NumTrainingPeptides")]
        public int NumTrainingPeptides;
        [ColumnName("StdDev")]
        public double StdDev;
    }
}
