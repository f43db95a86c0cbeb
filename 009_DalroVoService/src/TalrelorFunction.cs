namespace DalroVoService {
    using System;
    using Nonlinear.Atlanta;
    using Nonlinear.RawDataReader.Interfaces;
    using SyreVik;

    /// <summary>
    /// Implements the <see cref="ITalrelorFunction"/> interface using an <see cref="IDataAccessFunction"/> object.
    /// </summary>
    public abstract class TalrelorFunction : ITalrelorFunction, IDisposable {
        // The current scan number, indicates the next function read
        private readonly int scanCount;
        private int currentScan;
        private readonly DeadTimeCorrectionFunctionParameters deadTimeParameters;
        private readonly IDataAccessFunction functionInfo;

        /// <summary>
        /// Returns the data of a specified scan number (1..ScanCount)
        /// </summary>
        /// <param name="scanNumber">Scan Number (1..ScansCount))</param>
        /// <returns><see cref="BinnedScanData"/> object</returns>
        public abstract BinnedScanData CurrentScan(int scanNumber);

        protected TalrelorFunction(IDataAccessFunction functionInfo, IDeadTimeInstrumentScanInformation instrumentInformation) {
            this.functionInfo = functionInfo;
            // Read once here, so scans added to functionInfo later are not visited.
            scanCount = functionInfo.ScanCount;
            deadTimeParameters = new DeadTimeCorrectionFunctionParameters(instrumentInformation, functionInfo.FunctionNumber);
        }

        ~TalrelorFunction() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // Only on explicit Dispose. The finalizer must not touch functionInfo, which may
            // already be finalized.
            if (disposing) {
                functionInfo.Dispose();   
            }
        }

        /// <summary>
        /// Retention time of current scan in minutes.
        /// Note: This value is only defined after <see cref="ReadNext()"/> is called.
        /// </summary>
        public TimeSpan CurrentRetentionTime {
            // Before the first successful read CurrentSpectrum is null and this throws. Example:
            // 2.5 minutes becomes 00:02:30.
            get { return TimeSpan.FromMinutes(CurrentSpectrum.RetentionTimeInMinutes); }
        }

        /// <summary>
        /// the scan type on the current scan. Refer to <see cref="ProfiledOrCentroided"/> for possible values
        /// </summary>
        public ProfiledOrCentroided CurrentSpectrumScanDataType {
            get {
                return CurrentSpectrum.IsProfiled
                           ? ProfiledOrCentroided.Profiled
                           : ProfiledOrCentroided.Centroided;
            }
        }

        /// <summary>
        /// Returns the spectrum for the current scan number ("current spectrum").
        /// </summary>
        public IDataAccessSpectrum CurrentSpectrum { get; private set; }

        /// <summary>
        /// Advances to the next scan (to the "current spectrum").
        /// </summary>
        /// <returns>True, if the next scan can be read.</returns>
        public bool ReadNext() {
            var result = ReadNext(ref currentScan);
            // On failure CurrentSpectrum keeps the last spectrum read, so the Current* members
            // still describe that scan.
            if (result != null) {
                CurrentSpectrum = result;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scan numbers are 1-based. The pre-increment moves scanNumber even when it passes
        /// scanCount, so every call past the end still advances the counter by one.
        /// </summary>
        protected virtual IDataAccessSpectrum ReadNext(ref int scanNumber) {
            if (++scanNumber > scanCount)
                return null;
            return functionInfo.Spectrum(scanNumber);
        }

        /// <summary>
        /// Resets the current scan and advances to the first available scan.
        /// </summary>
        /// <returns>True if successful</returns>
        public bool StartReading() {
            // With scanCount 0 the first read fails and StartReading returns false.
            currentScan = 0;
            return ReadNext();
        }

        /// <summary>
        /// Indicates number of scans
        /// </summary>
        public int ScanCount {
            get { return scanCount; }
        }

        /// <summary>
        /// Number of successfully called "ReadNext" commands after last "StartReading".
        /// </summary>
        public int ScansReadSoFar {
            // currentScan is one ahead of the count of ReadNext calls made after StartReading's
            // own read. Example: StartReading, then two ReadNext calls, gives currentScan 3 and
            // returns 2.
            get { return currentScan - 1; }
        }

        public IDeadTimeCorrectionProcessor CreateDeadTimeProcessor(BinnedScanData scan) {
            // Uses CurrentSpectrum, so scan should be the data of the scan last read.
            return deadTimeParameters.CreateDeadTimeCorrectionProcessor(CurrentSpectrum, scan);
        }

        public bool RealTimeLockMassCalibrationAlreadyApplied {
            get { return functionInfo.RealTimeLockMassCalibrationAlreadyApplied; }
        }
    }
}
