using System;
using System.Runtime.ExceptionServices;
using DtCorrectWrap.UnsafeStructures;

namespace DtCorrectWrap
{
    /// <summary>
    /// Reads uncalibrated drift time data from a wrapped C++ file.
    /// </summary>
    public partial class DriftTimeWrap : IUncalibratedDriftTimeReader, IDisposable
    {
        #region Private Variables

        private unsafe CompressedDataCluster* cdt;
        private int[] massIndex;
        private float[] signal;
        private int[] flags;
        private int massAxisLength;
        private int currentScanIndex;

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads spectrum using current CompressedDataCluster pointer.
        /// </summary>
        /// <param name="scanIndex">scan index</param>
        private unsafe void EnsureSpectrumIsLoaded(int scanIndex)
        {
            // Asks the native reader for a scan only when it differs from the one already current,
            // so repeated reads of one scan cost one call.
            if (this.currentScanIndex != scanIndex)
            {
                Module1.dy(this.cdt, scanIndex);
                // Set only after the native call returns, so a throwing load leaves the old index
                // and the next request retries.
                this.currentScanIndex = scanIndex;
            }
        }

        private float[] mzAxis;

        /// <summary>
        /// CompressedDataCluster internal mass axis.
        /// </summary>
        public float[] UncalibratedMzAxis
        {
            // Returns the stored array itself, not a copy.
            get { return this.mzAxis; }
        }

        
        #endregion

        #region Dispose

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // The data file is closed whether or not disposing is true.
            if (disposing)
            {
                this.CloseDataFile();
            }
            else
            {
                this.CloseDataFile();
            }
        }

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is skipped because the file is already closed.
            GC.SuppressFinalize(this);
        }

        #endregion

        private void Cleanup()
        {
            this.CloseDataFile();
        }
    }
}
