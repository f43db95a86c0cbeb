// Stand-in for the vendor's raw-data SDK scan reader MassLynxRawScanReader (library
// MassLynxRawSDK): reads the peaks of _funcNNN.dat of the plain raw-folder layout described in
// stubs/README.md. Function and scan indexes are 0-based.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MassLynxRawSDK
{
    public class MassLynxRawScanReader : IDisposable
    {
        private readonly string rawFolder;
        private readonly Dictionary<int, DataFile> files = new Dictionary<int, DataFile>();

        public MassLynxRawScanReader(string rawFolder)
        {
            if (!Directory.Exists(rawFolder))
            {
                throw new MassLynxException(MassLynxException.ReadFailed, "No raw folder " + rawFolder);
            }
            this.rawFolder = rawFolder;
        }

        public void ReadScan(int function, int scan, out float[] masses, out float[] intensities, out byte[] flags)
        {
            var file = File(function);
            if (!file.HasFlags)
            {
                throw new MassLynxException(MassLynxException.ScanFlagsNotSupported, "The data holds no scan flags");
            }
            file.Read(scan, out masses, out intensities, out flags);
        }

        public void ReadScan(int function, int scan, out float[] masses, out float[] intensities)
        {
            byte[] flags;
            File(function).Read(scan, out masses, out intensities, out flags);
        }

        public void Dispose()
        {
            files.Clear();
        }

        private DataFile File(int function)
        {
            DataFile file;
            if (!files.TryGetValue(function, out file))
            {
                var path = Path.Combine(rawFolder, string.Format(CultureInfo.InvariantCulture, "_func{0:000}.dat", function + 1));
                if (!System.IO.File.Exists(path))
                {
                    throw new MassLynxException(MassLynxException.ReadFailed, "No scan data for function " + (function + 1));
                }
                file = new DataFile(System.IO.File.ReadAllBytes(path));
                files[function] = file;
            }
            return file;
        }

        /// <summary>
        /// int32 scan count, int32 flags present (0 or 1), then per scan: int32 n, n float32 m/z,
        /// n float32 intensities and, when flags are present, n flag bytes. Little-endian.
        /// </summary>
        private sealed class DataFile
        {
            private readonly byte[] data;
            private readonly int[] offsets;

            public bool HasFlags { get; private set; }

            public DataFile(byte[] data)
            {
                this.data = data;
                offsets = new int[BitConverter.ToInt32(data, 0)];
                HasFlags = BitConverter.ToInt32(data, 4) != 0;
                var position = 8;
                for (int i = 0; i < offsets.Length; i++)
                {
                    offsets[i] = position;
                    position += 4 + BitConverter.ToInt32(data, position) * (HasFlags ? 9 : 8);
                }
            }

            public void Read(int scan, out float[] masses, out float[] intensities, out byte[] flags)
            {
                if (scan < 0 || scan >= offsets.Length)
                {
                    throw new MassLynxException(MassLynxException.ReadFailed, "No scan " + (scan + 1));
                }
                var position = offsets[scan];
                var n = BitConverter.ToInt32(data, position);
                position += 4;
                masses = new float[n];
                intensities = new float[n];
                flags = new byte[HasFlags ? n : 0];
                Buffer.BlockCopy(data, position, masses, 0, 4 * n);
                Buffer.BlockCopy(data, position + 4 * n, intensities, 0, 4 * n);
                if (HasFlags)
                {
                    Buffer.BlockCopy(data, position + 8 * n, flags, 0, n);
                }
            }
        }
    }
}
