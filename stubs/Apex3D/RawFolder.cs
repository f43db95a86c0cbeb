// Stand-in for the Apex3D peak detector: reads a raw folder through the raw-data stand-ins
// (DACSERVERLib, MassLynxRawSDK and, for functions held as drift bins, 003's DriftTimeWrap) into
// centroided scans, with the folder's header, instrument and experiment values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DACSERVERLib;
using DtCorrectWrap;
using MassLynxRawSDK;

namespace Apex3D
{
    internal sealed class RawFolder
    {
        private const int FunctionRecordLength = 416;
        private const int SaturatedFlag = 0x02;
        private readonly Dictionary<string, string> header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, float> scanSeconds = new Dictionary<int, float>();

        public RawFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("No raw folder " + path);
            }
            FullPath = path;
            Name = Path.GetFileNameWithoutExtension(path.TrimEnd('/', '\\'));
            var count = new DACFunctionInfo().GetNumFunctions(path);
            var records = File.ReadAllBytes(Path.Combine(path, "_FUNCTNS.INF"));
            for (int n = 1; n <= count; n++)
            {
                if ((records[(n - 1) * FunctionRecordLength + 1] & 0x80) != 0)
                {
                    LockMassFunction = n;
                }
                else
                {
                    DataFunctions.Add(n);
                }
            }
            var headerFile = Path.Combine(path, "_HEADER.TXT");
            foreach (var line in File.Exists(headerFile) ? File.ReadAllLines(headerFile) : new string[0])
            {
                var colon = line.IndexOf(':');
                if (line.StartsWith("$$", StringComparison.Ordinal) && colon > 0)
                {
                    header[line.Substring(2, colon - 2).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            var externFile = Path.Combine(path, "_extern.inf");
            var instrument = new Dictionary<string, string>();
            foreach (var words in (File.Exists(externFile) ? File.ReadAllLines(externFile) : new string[0])
                                  .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 1))
            {
                if (!instrument.ContainsKey(words[0]))
                {
                    instrument[words[0]] = words[words.Length - 1];
                }
            }
            Func<string, double> number = key => instrument.ContainsKey(key) ? double.Parse(instrument[key], CultureInfo.InvariantCulture) : 0;
            Lteff = number("Lteff");
            Veff = number("Veff");
            Resolution = number("Resolution");
            IsNegativeIonMode = instrument.ContainsKey("Polarity") && instrument["Polarity"].EndsWith("-", StringComparison.Ordinal);
            var experiment = new DACExperimentInfo();
            experiment.GetExperimentInfo(path);
            var function = 0;
            foreach (var line in (experiment.ExperimentText ?? "").Split('\n').Select(l => l.Trim()))
            {
                if (line.StartsWith("Function ", StringComparison.OrdinalIgnoreCase))
                {
                    int.TryParse(line.Substring(9), NumberStyles.Integer, CultureInfo.InvariantCulture, out function);
                }
                else if (line.StartsWith("Scan duration (secs)", StringComparison.OrdinalIgnoreCase))
                {
                    scanSeconds[function] = float.Parse(line.Substring(20), CultureInfo.InvariantCulture);
                }
            }
        }

        public string FullPath { get; }
        public string Name { get; }
        public int LockMassFunction { get; }
        public List<int> DataFunctions { get; } = new List<int>();
        public double Lteff { get; }
        public double Veff { get; }
        public double Resolution { get; }
        public bool IsNegativeIonMode { get; }
        public DateTime HeaderTime => File.GetLastWriteTimeUtc(Path.Combine(FullPath, "_HEADER.TXT"));

        public string HeaderValue(string key)
        {
            string value;
            return header.TryGetValue(key, out value) ? value : "";
        }

        public bool HasDriftBins(int function)
        {
            return File.Exists(Path.Combine(FullPath, string.Format(CultureInfo.InvariantCulture, "_func{0:000}.cdt", function)));
        }

        public int DriftBinCount(int function)
        {
            if (!HasDriftBins(function))
            {
                return 0;
            }
            using (var wrap = new DriftTimeWrap(FullPath, function))
            {
                return wrap.DriftTimeBinCount;
            }
        }

        public float PusherFrequency(int function)
        {
            var stats = new DACExScanStats();
            return stats.GetExScanStats(FullPath, (short)function, 0, 1) == 0 ? stats.TransportRF : 0;
        }

        /// <summary>
        /// The scan duration of the experiment text, else the median time between scans.
        /// </summary>
        public float ScanSeconds(int function)
        {
            float seconds;
            if (scanSeconds.TryGetValue(function, out seconds))
            {
                return seconds;
            }
            var times = ScanTimes(function);
            var steps = times.Zip(times.Skip(1), (a, b) => b - a).OrderBy(d => d).ToList();
            return steps.Count == 0 ? 0 : steps[steps.Count / 2] * 60;
        }

        public List<float> ScanTimes(int function)
        {
            var info = new DACFunctionInfo();
            info.GetFunctionInfo(FullPath, (short)function);
            var stats = new DACScanStats();
            var times = new List<float>();
            for (int scan = 1; scan <= info.NumScans && stats.GetScanStats(FullPath, (short)function, 0, scan) == 0; scan++)
            {
                times.Add(stats.RetnTime);
            }
            return times;
        }

        /// <summary>
        /// The scans of a function between two retention times (minutes), centroided. Profile
        /// points closer than one peak width (m/z / resolution) make one centroid. With
        /// deadTime, the counts of each scan (each drift bin) are corrected for the detector
        /// dead time, and peaks beyond correction are flagged saturated.
        /// </summary>
        public List<Scan> ReadScans(int function, double startRt, double endRt, bool deadTime)
        {
            return HasDriftBins(function)
                ? ReadDriftScans(function, startRt, endRt, deadTime)
                : ReadMassLynxScans(function, startRt, endRt, deadTime);
        }

        private List<Scan> ReadMassLynxScans(int function, double startRt, double endRt, bool deadTime)
        {
            var scans = new List<Scan>();
            var correction = deadTime ? DeadTime(function, 1) : null;
            var info = new DACFunctionInfo();
            info.GetFunctionInfo(FullPath, (short)function);
            var stats = new DACScanStats();
            using (var reader = new MassLynxRawScanReader(FullPath))
            {
                for (int scan = 1; scan <= info.NumScans; scan++)
                {
                    stats.GetScanStats(FullPath, (short)function, 0, scan);
                    if (stats.RetnTime < startRt || stats.RetnTime > endRt)
                    {
                        continue;
                    }
                    float[] masses, intensities;
                    byte[] flags;
                    try
                    {
                        reader.ReadScan(function - 1, scan - 1, out masses, out intensities, out flags);
                    }
                    catch (MassLynxException e) when (e.code == MassLynxException.ScanFlagsNotSupported)
                    {
                        reader.ReadScan(function - 1, scan - 1, out masses, out intensities);
                        flags = new byte[masses.Length];
                    }
                    var points = masses.Select((mz, k) => new Centroid { Mz = mz, Intensity = intensities[k], Saturated = (flags[k] & SaturatedFlag) != 0 }).ToList();
                    var peaks = Centroid.Runs(points, (a, b) => stats.Continuum != 0 && b.Mz - a.Mz <= b.Mz / Resolution).Select(Centroid.Join).ToList();
                    Correct(correction, peaks);
                    scans.Add(new Scan { RetentionTime = stats.RetnTime, Peaks = peaks });
                }
            }
            return scans;
        }

        private List<Scan> ReadDriftScans(int function, double startRt, double endRt, bool deadTime)
        {
            var scans = new List<Scan>();
            using (var wrap = new DriftTimeWrap(FullPath, function))
            {
                var calibrate = Calibration(function);
                var axis = wrap.UncalibratedMzAxis.Select(mz => calibrate(mz)).ToArray();
                var bins = wrap.DriftTimeBinCount;
                var correction = deadTime ? DeadTime(function, bins) : null;
                for (int scan = 0; scan < wrap.ScanCount; scan++)
                {
                    var rt = wrap.RetentionTimeInMinutes(scan);
                    if (rt < startRt || rt > endRt)
                    {
                        continue;
                    }
                    var points = new List<Centroid>();
                    for (int b = 0; b < bins; b++)
                    {
                        var spectrum = wrap.ReadSpectrum(scan, b);
                        var index = spectrum.MzAxisIndexes;
                        var bin = spectrum.Intensities.Select((intensity, k) => new Centroid
                        {
                            Mz = axis[index[k]], AxisIndex = index[k], Intensity = intensity, Saturated = (spectrum.Flags[k] & SaturatedFlag) != 0,
                            Drift = b, DriftStart = b, DriftEnd = b
                        }).ToList();
                        var peaks = Centroid.Runs(bin, (p, q) => q.AxisIndex - p.AxisIndex <= 1).Select(Centroid.Join).ToList();
                        Correct(correction, peaks);
                        points.AddRange(peaks);
                    }
                    scans.Add(new Scan { RetentionTime = (float)rt, Peaks = MergeDriftBins(points) });
                }
            }
            return scans;
        }

        /// <summary>
        /// Joins the centroids of one scan that share an m/z (within half a peak width) over
        /// adjacent drift bins into one centroid with its drift centre and width.
        /// </summary>
        private List<Centroid> MergeDriftBins(List<Centroid> points)
        {
            return Centroid.Runs(points.OrderBy(p => p.Mz).ToList(), (p, q) => q.Mz - p.Mz <= q.Mz / Resolution / 2)
                           .SelectMany(same => Centroid.Runs(same.OrderBy(p => p.Drift).ToList(), (p, q) => q.Drift - p.Drift <= 1))
                           .Select(Centroid.Join).ToList();
        }

        private static void Correct(DeadTimeCorrection correction, List<Centroid> peaks)
        {
            if (correction == null || peaks.Count == 0)
            {
                return;
            }
            var masses = peaks.Select(p => (float)p.Mz).ToArray();
            var intensities = peaks.Select(p => p.Intensity).ToArray();
            bool[] accurate = null;
            correction.CorrectPeaks(masses, intensities, ref accurate);
            for (int i = 0; i < peaks.Count; i++)
            {
                peaks[i].Intensity = intensities[i];
                peaks[i].Saturated |= !accurate[i];
            }
        }

        /// <summary>
        /// Each drift bin holds the pushes of one bin in every mobility cycle of the scan.
        /// </summary>
        private DeadTimeCorrection DeadTime(int function, int bins)
        {
            if (Lteff <= 0 || Veff <= 0 || Resolution <= 0)
            {
                throw new InvalidDataException("_extern.inf lacks Lteff, Veff or Resolution for the dead-time correction");
            }
            return new DeadTimeCorrection(ScanSeconds(function) / bins, PusherFrequency(function), Lteff, Veff, Resolution);
        }

        /// <summary>
        /// The "$$ Cal Function N: c0,c1,...,T0|T1" polynomial of the header (T1: on the square
        /// root of m/z); none leaves m/z as it is.
        /// </summary>
        private Func<double, double> Calibration(int function)
        {
            var fields = HeaderValue("Cal Function " + function.ToString(CultureInfo.InvariantCulture)).Split(',');
            if (fields.Length < 3)
            {
                return mz => mz;
            }
            var root = fields[fields.Length - 1].Trim().Equals("T1", StringComparison.OrdinalIgnoreCase);
            var c = fields.Take(fields.Length - 1).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
            return mz =>
            {
                var x = root ? Math.Sqrt(mz) : mz;
                var y = c.Select((k, power) => k * Math.Pow(x, power)).Sum();
                return root ? y * y : y;
            };
        }
    }
}
