/*
 * Fixed-width, unkeyed row of the values the peak detector was given. PeakDetectResult shares
 * three of these column names (MsResolution, LeThreshold3D and HeThreshold3D) for the values it
 * records.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Settings the peak detector was run with.
    /// </summary>
    [TableName("PeakDetectParameter")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PeakDetectParameter
    {
        [ColumnName("ChromFWHMMin")]
        public float chromFWHMMin;
        [ColumnName("MsResolution")]
        public double msResolution;
        [ColumnName("LockMassCharge1Mz")]
        public double lockMassCharge1Mz;
        [ColumnName("LockMassCharge2Mz")]
        public double lockMassCharge2Mz;
        [ColumnName("LockMassToleranceAMU")]
        public double lockMassToleranceAMU;
        [ColumnName("StartingRT")]
        public float startingRT;
        [ColumnName("EndingRT")]
        public float endingRT;
        [ColumnName("LeThreshold3D")]
        public float leThreshold3D;
        [ColumnName("HeThreshold3D")]
        public float heThreshold3D;
    }
}
