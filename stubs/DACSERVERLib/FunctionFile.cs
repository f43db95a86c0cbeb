// Stand-in for the vendor's Data Access Server (COM library DACSERVERLib): reads one function's
// "_funcNNN.txt" of the plain raw-folder layout described in stubs/README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace DACSERVERLib
{
    internal sealed class FunctionFile
    {
        private const int E_FAIL = unchecked((int)0x80004005);
        private static readonly Dictionary<string, FunctionFile> cache = new Dictionary<string, FunctionFile>();

        private readonly DateTime lastWrite;

        public string FunctionType { get; private set; }
        public List<ScanLine> Scans { get; private set; }

        private FunctionFile(string path)
        {
            lastWrite = File.GetLastWriteTimeUtc(path);
            Scans = new List<ScanLine>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (FunctionType == null)
                {
                    if (!line.StartsWith("Type ", StringComparison.Ordinal))
                    {
                        throw new COMException(path + ": the first line must be 'Type <function type>'", E_FAIL);
                    }
                    FunctionType = line.Substring(5).Trim();
                    continue;
                }
                var f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length != 5)
                {
                    throw new COMException(path + ": a scan line needs 5 values: " + line, E_FAIL);
                }
                Scans.Add(new ScanLine
                {
                    RetentionTime = float.Parse(f[0], CultureInfo.InvariantCulture),
                    Continuum = int.Parse(f[1], CultureInfo.InvariantCulture),
                    AccurateMass = int.Parse(f[2], CultureInfo.InvariantCulture),
                    SetMass = float.Parse(f[3], CultureInfo.InvariantCulture),
                    TransportRF = short.Parse(f[4], CultureInfo.InvariantCulture)
                });
            }
            if (FunctionType == null)
            {
                throw new COMException(path + ": no function type", E_FAIL);
            }
        }

        public static string PathOf(string rawFolder, short function)
        {
            return Path.Combine(rawFolder, string.Format(CultureInfo.InvariantCulture, "_func{0:000}.txt", function));
        }

        public static FunctionFile Open(string rawFolder, short function)
        {
            var path = PathOf(rawFolder, function);
            if (!File.Exists(path))
            {
                throw new COMException("No function " + function + " in " + rawFolder, E_FAIL);
            }
            lock (cache)
            {
                FunctionFile file;
                if (!cache.TryGetValue(path, out file) || file.lastWrite != File.GetLastWriteTimeUtc(path))
                {
                    file = new FunctionFile(path);
                    cache[path] = file;
                }
                return file;
            }
        }

        public static int FunctionCount(string rawFolder)
        {
            var path = Path.Combine(rawFolder, "_FUNCTNS.INF");
            if (!File.Exists(path))
            {
                throw new COMException("No _FUNCTNS.INF in " + rawFolder, E_FAIL);
            }
            return (int)(new FileInfo(path).Length / 416);
        }
    }

    internal sealed class ScanLine
    {
        public float RetentionTime;
        public int Continuum;
        public int AccurateMass;
        public float SetMass;
        public short TransportRF;
    }
}
