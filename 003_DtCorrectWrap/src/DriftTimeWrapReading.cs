/*
 * Reads one function's drift-time data through a native handle. The constructor opens the file and
 * copies the mass axis into managed memory. ReadSpectrum calls EnsureSpectrumIsLoaded for the scan
 * and then copies one drift bin out of the native buffers. CloseDataFile releases the handle, and
 * the finalizer calls Cleanup.
 */
using System.Globalization;
using System.IO;
using DtCorrectWrap.UnsafeStructures;

namespace DtCorrectWrap
{
    public partial class DriftTimeWrap
    {
        /// <summary>
        /// Opens the drift-time file "_funcNNN.cdt" of the given function in the raw folder.
        /// </summary>
        public unsafe DriftTimeWrap(string rawFolder, int function)
        {
            // The {0:000} format pads the number to three digits, so function 2 opens
            // _func002.cdt.
            var fileName = Path.Combine(rawFolder, string.Format(CultureInfo.InvariantCulture, "_func{0:000}.cdt", function));
            this.cdt = Module1.Open(fileName);
            // The axis is copied once here, so later lookups of m/z do not touch native memory.
            this.massAxisLength = this.cdt->MassAxisLength;
            this.mzAxis = new float[this.massAxisLength];
            for (int i = 0; i < this.massAxisLength; i++)
            {
                this.mzAxis[i] = this.cdt->MassAxis[i];
            }
            // -1 means no scan index is current yet.
            this.currentScanIndex = -1;
        }

        ~DriftTimeWrap()
        {
            this.Cleanup();
        }

        public unsafe int ScanCount
        {
            get { return this.cdt->ScanCount; }
        }

        public unsafe int DriftTimeBinCount
        {
            get { return this.cdt->DriftBinCount; }
        }

        public unsafe double RetentionTimeInMinutes(int scanIndex)
        {
            return this.cdt->RetentionTimes[scanIndex];
        }

        /// <summary>
        /// The points of one drift bin of one scan, copied out of the native cluster.
        /// </summary>
        public unsafe IIndexedDriftTimeBin ReadSpectrum(int scanIndex, int driftTimeBinIndex)
        {
            this.EnsureSpectrumIsLoaded(scanIndex);
            // BinStarts holds running offsets: bin b covers entries BinStarts[b] up to
            // BinStarts[b+1]. For example, starts of 40 and 55 give 15 points, so
            // driftTimeBinIndex + 1 must also be a valid index.
            var start = this.cdt->BinStarts[driftTimeBinIndex];
            var count = this.cdt->BinStarts[driftTimeBinIndex + 1] - start;
            // New arrays are created on every call, so a bin returned earlier keeps its data when
            // the next bin is read.
            this.massIndex = new int[count];
            this.signal = new float[count];
            this.flags = new int[count];
            for (int i = 0; i < count; i++)
            {
                this.massIndex[i] = this.cdt->MassIndexes[start + i];
                this.signal[i] = this.cdt->Intensities[start + i];
                this.flags[i] = this.cdt->Flags[start + i];
            }
            return new IndexedDriftTimeBin(this.massIndex, this.signal, this.flags);
        }

        public unsafe void CloseDataFile()
        {
            // The null check makes a second call do nothing, and setting cdt to null marks the
            // handle as closed.
            if (this.cdt != null)
            {
                Module1.Close(this.cdt);
                this.cdt = null;
            }
        }
    }
}
