/*
 * Forwards every lock-mass call to an inner correction that can be replaced through the public
 * setter. Each call reads the property at that moment, so code holding this object sees a swapped
 * correction on its next call.
 */
namespace DalroVoService
{
    using System;

    public class LockMassCorrectionHolder : ILockMassCorrection
    {
        public ILockMassCorrection LockMassCorrection
        {
            get;
            set;
        }

        public LockMassCorrectionHolder(ILockMassCorrection lockMassCorrection)
        {
            this.LockMassCorrection = lockMassCorrection;
        }

        public Func<float, float> MzCalibrationFunction(TimeSpan retentionTime)
        {
            return this.LockMassCorrection.MzCalibrationFunction(retentionTime);
        }

        public string LockMassDescription
        {
            get { return this.LockMassCorrection.LockMassDescription; }
        }
    }
}
