// Stand-in for the Apex3D peak detector (x64/Apex3D64.exe), which 008 Apex3DRunner starts on a raw
// folder. It reads the folder through the raw-data stand-ins, finds the 3D peaks of the
// low-energy (1) and elevated-energy (2) functions inside the retention-time window and above the
// thresholds, shifts their m/z by the lock mass measured in the lock-mass function when asked, and
// writes <outputDirName>/<run>_Apex3D.bin with the tables Select3D and Peptide3D read. Exit code
// 0 on success, 1 on bad arguments, 2 when the folder cannot be read or the file written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BinaryFormat;
using Talrelor.Schema;

namespace Apex3D
{
    internal static class Program
    {
        /// <summary>
        /// Major version 3: the Peak table carries the signal-to-noise columns (table version 3.1).
        /// </summary>
        private const string Version = "3.1.0";
        private const double LockMassToleranceAmu = 0.25;
        private const double DefaultResolution = 10000;

        private static int Main(string[] args)
        {
            Options options;
            try
            {
                options = new Options(args);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Options.Usage);
                return 1;
            }
            try
            {
                Run(options, args);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Apex3D: {0}: {1}", e.GetType().Name, e.Message);
                return 2;
            }
        }

        private static void Run(Options options, string[] args)
        {
            var raw = new RawFolder(options.RawDirName);
            if (raw.DataFunctions.Count == 0)
            {
                throw new InvalidDataException(options.RawDirName + " holds no data function");
            }
            var resolution = raw.Resolution > 0 ? raw.Resolution : DefaultResolution;
            var sticks = options.LockMass ? MeasureLockMass(raw, options.LockMassZ2) : new List<LockMassStick>();
            var finder = new PeakFinder(resolution, options.StartingRT, options.EndingRT);
            var peaks = new List<Tuple<Peak, PeakEx>>();
            for (int energy = 1; energy <= Math.Min(2, raw.DataFunctions.Count); energy++)
            {
                var function = raw.DataFunctions[energy - 1];
                var scans = raw.ReadScans(function, options.StartingRT, options.EndingRT, options.DeadTime);
                var found = finder.Find(scans, energy, energy == 1 ? options.LeThreshold : options.HeThreshold, raw.HasDriftBins(function));
                if (sticks.Count > 0)
                {
                    foreach (var peak in found)
                    {
                        peak.Item1.m_z = peak.Item1.m_zUnCal * options.LockMassZ2 / MeasuredLockMass(sticks, peak.Item1.retTime);
                    }
                }
                Console.WriteLine("Function {0}: {1} scans, {2} peaks", function, scans.Count, found.Count);
                peaks.AddRange(found);
            }
            if (options.WriteBinary)
            {
                Directory.CreateDirectory(options.OutputDirName);
                var path = Path.Combine(options.OutputDirName, raw.Name + "_Apex3D.bin");
                Write(path, raw, options, string.Join(" ", args), peaks, sticks, resolution);
                Console.WriteLine("Wrote {0}", path);
            }
        }

        /// <summary>
        /// Per lock-mass scan, the centroid nearest the expected 2+ lock mass within the tolerance.
        /// The correction factor, offset by 1, scales the square root of m/z.
        /// </summary>
        private static List<LockMassStick> MeasureLockMass(RawFolder raw, double expected)
        {
            var sticks = new List<LockMassStick>();
            if (raw.LockMassFunction == 0)
            {
                Console.Error.WriteLine("Apex3D: no lock-mass function; m/z not corrected");
                return sticks;
            }
            foreach (var scan in raw.ReadScans(raw.LockMassFunction, double.MinValue, double.MaxValue, false))
            {
                var near = scan.Peaks.Where(p => Math.Abs(p.Mz - expected) <= LockMassToleranceAmu)
                               .OrderBy(p => Math.Abs(p.Mz - expected)).FirstOrDefault();
                if (near != null)
                {
                    sticks.Add(new LockMassStick
                    {
                        lmCalibratorID = 0, time = scan.RetentionTime, MeasuredMass = near.Mz,
                        correctionFactor = Math.Sqrt(expected / near.Mz) - 1
                    });
                }
            }
            if (sticks.Count == 0)
            {
                Console.Error.WriteLine("Apex3D: lock mass {0} not found; m/z not corrected", expected);
            }
            return sticks;
        }

        /// <summary>
        /// The measured lock mass interpolated linearly in time, held at the first and last values
        /// outside the measured range.
        /// </summary>
        private static double MeasuredLockMass(List<LockMassStick> sticks, float time)
        {
            var after = sticks.FindIndex(s => s.time >= time);
            if (after < 0)
            {
                return sticks[sticks.Count - 1].MeasuredMass;
            }
            if (after == 0)
            {
                return sticks[0].MeasuredMass;
            }
            var a = sticks[after - 1];
            var b = sticks[after];
            return a.MeasuredMass + (b.MeasuredMass - a.MeasuredMass) * (time - a.time) / (b.time - a.time);
        }

        private static double Median(IEnumerable<double> values)
        {
            var list = values.OrderBy(v => v).ToList();
            return list.Count == 0 ? 0 : list[list.Count / 2];
        }

        private static void Write(string path, RawFolder raw, Options options, string commandLine,
                                  List<Tuple<Peak, PeakEx>> peaks, List<LockMassStick> sticks, double resolution)
        {
            var le = peaks.Where(p => p.Item1.isLE).Select(p => p.Item1).ToList();
            var function = raw.DataFunctions[0];
            var bins = raw.DriftBinCount(function);
            var middleDrift = Median(le.Select(p => p.drift));
            var chromFwhm = (float)Median(le.Select(p => (double)p.fwhm));
            var times = raw.ScanTimes(function);

            var tables = new List<Type>
            {
                typeof(ProcessingProgram), typeof(AcquistionParameters), typeof(InstrumentInfo), typeof(PeakDetectParameter),
                typeof(PeakDetectResult), typeof(BinParameter), typeof(FunctionParameter)
            };
            if (sticks.Count > 0)
            {
                tables.Add(typeof(LmCalibrator));
                tables.Add(typeof(LockMassStick));
            }
            tables.Add(typeof(Peak));
            tables.Add(typeof(PeakEx));
            var schema = new DbSchema("ApexResults", 1, 0);
            foreach (var table in tables)
            {
                schema.AddTableSchema(table);
            }
            using (var writer = new BinaryFileWriter(path, schema))
            {
                var program = new ProcessingProgram
                {
                    ProcessorID = Guid.NewGuid(), program = "Apex3D", version = Version, cmdline = commandLine, overrideCmdline = "",
                    compileTimeStamp = File.GetLastWriteTimeUtc(typeof(Program).Assembly.Location), processDateTime = DateTime.UtcNow
                };
                writer.AddTable<ProcessingProgram>(new[] { program.ToBinary() }, 1);
                var acquisition = new AcquistionParameters
                {
                    inputFile = Path.GetFullPath(raw.FullPath), sampleDescription = raw.HeaderValue("Sample Description"),
                    acquiredName = raw.HeaderValue("Acquired Name"), acquiredDateTime = raw.HeaderTime, hasIMS = bins > 0,
                    interScanTimeMin = (float)Median(times.Zip(times.Skip(1), (a, b) => (double)(b - a)))
                };
                writer.AddTable<AcquistionParameters>(new[] { acquisition.ToBinary() }, 1);
                var instrument = raw.HeaderValue("Instrument").Split('#');
                writer.AddFixedTable(new[]
                {
                    new InstrumentInfo { Model = instrument[0].Trim(), SerialNumber = instrument.Length > 1 ? instrument[1].Trim() : "", isTOF = true }
                }, 1);
                writer.AddFixedTable(new[]
                {
                    new PeakDetectParameter
                    {
                        chromFWHMMin = chromFwhm, msResolution = resolution, lockMassCharge2Mz = options.LockMassZ2,
                        lockMassToleranceAMU = LockMassToleranceAmu, startingRT = (float)options.StartingRT,
                        endingRT = options.EndingRT < double.MaxValue ? (float)options.EndingRT : 0,
                        leThreshold3D = options.LeThreshold, heThreshold3D = options.HeThreshold
                    }
                }, 1);
                writer.AddFixedTable(new[]
                {
                    new PeakDetectResult
                    {
                        nominalChromFWHM = chromFwhm, msResolution = resolution,
                        driftFwhmStart = Median(le.Where(p => p.drift <= middleDrift).Select(p => p.driftFwhm)),
                        driftFwhmEnd = Median(le.Where(p => p.drift >= middleDrift).Select(p => p.driftFwhm)),
                        leThreshold3D = options.LeThreshold, heThreshold3D = options.HeThreshold,
                        leThreshold4D = bins > 0 ? options.LeThreshold : 0, heThreshold4D = bins > 0 ? options.HeThreshold : 0
                    }
                }, 1);
                writer.AddFixedTable(new[] { new BinParameter { binParameterID = 1, binIntensityThreshold = options.BinIntensityThreshold } }, 1);
                writer.AddFixedTable(new[]
                {
                    new FunctionParameter
                    {
                        scanTimeSeconds = raw.ScanSeconds(function), pusherFrequency = raw.PusherFrequency(function),
                        driftChannelCount = bins, isNegIonMode = raw.IsNegativeIonMode
                    }
                }, 1);
                if (sticks.Count > 0)
                {
                    writer.AddFixedTable(new[] { new LmCalibrator { lmCalibratorID = 0, charge = 2, applied = true, mz = options.LockMassZ2 } }, 1);
                    writer.AddFixedTable(sticks, (uint)sticks.Count);
                }
                writer.AddFixedTable(peaks.Select(p => p.Item1), (uint)peaks.Count);
                writer.AddFixedTable(peaks.Select(p => p.Item2), (uint)peaks.Count);
            }
        }
    }
}
