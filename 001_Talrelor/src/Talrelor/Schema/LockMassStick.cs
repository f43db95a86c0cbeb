/*
 * Fixed-width row of one lock-mass reading. It has no key column, so several rows can share an
 * lmCalibratorID and are told apart only by their other values.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// One lock-mass measurement at a retention time.
    /// </summary>
    [TableName("LockMassStick")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class LockMassStick
    {
        [ForeignKey("LmCalibrator")]
        [ColumnName("LmCalibratorID")]
        public int lmCalibratorID;
        [ColumnName("Time")]
        public float time;
        [ColumnName("MeasuredMass")]
        public double MeasuredMass;
        [ColumnName("CorrectionFactor")]
        public double correctionFactor;
    }
}
