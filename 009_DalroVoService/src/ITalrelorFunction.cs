using System;

namespace DalroVoService
{
    /// <summary>
    /// Reads the scans of one function in order, one at a time.
    /// </summary>
    public interface ITalrelorFunction : IDisposable
    {
        bool StartReading();

        bool ReadNext();

        TimeSpan CurrentRetentionTime { get; }

        /// <summary>
        /// The current scan under the given scan number, or null for a function whose scans are
        /// not returned.
        /// </summary>
        BinnedScanData CurrentScan(int scanNumber);

        IDeadTimeCorrectionProcessor CreateDeadTimeProcessor(BinnedScanData scan);

        int ScanCount { get; }

        int ScansReadSoFar { get; }

        bool RealTimeLockMassCalibrationAlreadyApplied { get; }
    }
}
