/*
 * Lock-mass correction that changes nothing. Its calibration function returns each m/z unchanged
 * at every retention time, and its description is empty.
 */
namespace DalroVoService
{
    using System;

    public class NoLockMassCorrection : ILockMassCorrection
    {
        public Func<float, float> MzCalibrationFunction(TimeSpan retentionTime)
        {
            return mz => mz;
        }

        public string LockMassDescription
        {
            get { return string.Empty; }
        }
    }
}
