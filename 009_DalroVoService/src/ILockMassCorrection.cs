using System;

namespace DalroVoService
{
    public interface ILockMassCorrection
    {
        /// <summary>
        /// Maps a measured m/z of a scan at the given retention time to its corrected m/z.
        /// </summary>
        Func<float, float> MzCalibrationFunction(TimeSpan retentionTime);

        string LockMassDescription { get; }
    }
}
