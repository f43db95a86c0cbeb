// Stand-in for the native drift-time reader that 003_DtCorrectWrap wraps: the functions that open
// a "_funcNNN.cdt" file, load one scan (dy) and close it. File layout (little-endian): int32 scan
// count, int32 drift bin count, int32 m/z axis length, float64 s0, float64 ds (axis point i is
// (s0 + i * ds)^2, uncalibrated m/z), then per scan: float32 retention time (minutes), int32 n and
// n records of uint16 drift bin, int32 axis index, float32 intensity, uint8 flags, ordered by bin
// then axis index.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DtCorrectWrap.UnsafeStructures
{
    public static unsafe class Module1
    {
        private const int HeaderSize = 28;
        private const int RecordSize = 11;

        public static CompressedDataCluster* Open(string fileName)
        {
            var bytes = File.ReadAllBytes(fileName);
            var cdt = (CompressedDataCluster*)Marshal.AllocHGlobal(sizeof(CompressedDataCluster));
            *cdt = new CompressedDataCluster();
            cdt->Data = (byte*)Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, (IntPtr)cdt->Data, bytes.Length);
            cdt->ScanCount = *(int*)cdt->Data;
            cdt->DriftBinCount = *(int*)(cdt->Data + 4);
            cdt->MassAxisLength = *(int*)(cdt->Data + 8);
            var s0 = *(double*)(cdt->Data + 12);
            var ds = *(double*)(cdt->Data + 20);
            cdt->MassAxis = (float*)Marshal.AllocHGlobal(4 * cdt->MassAxisLength);
            for (int i = 0; i < cdt->MassAxisLength; i++)
            {
                var s = s0 + i * ds;
                cdt->MassAxis[i] = (float)(s * s);
            }
            cdt->RetentionTimes = (float*)Marshal.AllocHGlobal(4 * cdt->ScanCount);
            cdt->ScanOffsets = (long*)Marshal.AllocHGlobal(8 * cdt->ScanCount);
            long position = HeaderSize;
            for (int i = 0; i < cdt->ScanCount; i++)
            {
                if (position + 8 > bytes.Length)
                {
                    Close(cdt);
                    throw new InvalidDataException(fileName + " ends before scan " + i);
                }
                cdt->ScanOffsets[i] = position;
                cdt->RetentionTimes[i] = *(float*)(cdt->Data + position);
                position += 8 + (long)RecordSize * *(int*)(cdt->Data + position + 4);
            }
            cdt->LoadedScan = -1;
            cdt->BinStarts = (int*)Marshal.AllocHGlobal(4 * (cdt->DriftBinCount + 1));
            return cdt;
        }

        /// <summary>
        /// Loads scan scanIndex (0-based) into the cluster's bin arrays.
        /// </summary>
        public static void dy(CompressedDataCluster* cdt, int scanIndex)
        {
            if (scanIndex < 0 || scanIndex >= cdt->ScanCount)
            {
                throw new ArgumentOutOfRangeException("scanIndex");
            }
            FreeScan(cdt);
            var p = cdt->Data + cdt->ScanOffsets[scanIndex] + 4;
            var n = *(int*)p;
            p += 4;
            cdt->PointCount = n;
            cdt->MassIndexes = (int*)Marshal.AllocHGlobal(4 * n + 4);
            cdt->Intensities = (float*)Marshal.AllocHGlobal(4 * n + 4);
            cdt->Flags = (int*)Marshal.AllocHGlobal(4 * n + 4);
            var bin = 0;
            for (int i = 0; i < n; i++, p += RecordSize)
            {
                int pointBin = *(ushort*)p;
                while (bin <= pointBin && bin <= cdt->DriftBinCount)
                {
                    cdt->BinStarts[bin++] = i;
                }
                cdt->MassIndexes[i] = *(int*)(p + 2);
                cdt->Intensities[i] = *(float*)(p + 6);
                cdt->Flags[i] = p[10];
            }
            while (bin <= cdt->DriftBinCount)
            {
                cdt->BinStarts[bin++] = n;
            }
            cdt->LoadedScan = scanIndex;
        }

        public static void Close(CompressedDataCluster* cdt)
        {
            FreeScan(cdt);
            Marshal.FreeHGlobal((IntPtr)cdt->BinStarts);
            Marshal.FreeHGlobal((IntPtr)cdt->ScanOffsets);
            Marshal.FreeHGlobal((IntPtr)cdt->RetentionTimes);
            Marshal.FreeHGlobal((IntPtr)cdt->MassAxis);
            Marshal.FreeHGlobal((IntPtr)cdt->Data);
            Marshal.FreeHGlobal((IntPtr)cdt);
        }

        private static void FreeScan(CompressedDataCluster* cdt)
        {
            Marshal.FreeHGlobal((IntPtr)cdt->MassIndexes);
            Marshal.FreeHGlobal((IntPtr)cdt->Intensities);
            Marshal.FreeHGlobal((IntPtr)cdt->Flags);
            cdt->MassIndexes = null;
            cdt->Intensities = null;
            cdt->Flags = null;
            cdt->PointCount = 0;
            cdt->LoadedScan = -1;
        }
    }
}
