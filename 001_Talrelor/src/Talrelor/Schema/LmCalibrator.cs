using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// A lock-mass reference ion; its measurements are the LockMassStick rows with the same ID.
    /// </summary>
    [TableName("LmCalibrator")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class LmCalibrator
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("LmCalibratorID")]
        public int lmCalibratorID;
        [ColumnName("Charge")]
        public int charge;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("Applied")]
        public bool applied;
        [ColumnName("Mz")]
        public double mz;
    }
}
