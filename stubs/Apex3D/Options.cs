// Stand-in for the Apex3D peak detector: its command line, as 008 Apex3DRunner builds it.
// Options take the words up to the next option (an unquoted GPU name may hold spaces); -PLGS takes
// none. The GPU, PLGS, CSV, XML and dead-time multiplier options are accepted and not used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Apex3D
{
    internal sealed class Options
    {
        public const string Usage =
            "Apex3D64 -pRawDirName <raw folder> -outputDirName <dir> [-outputUserDirName <dir>] [-bEnableDeadTime 0|1]\n" +
            "  [-bEnableLockMass 0|1 -lockMassZ2 <m/z>] [-startingRTMin <min>] [-endingRTMin <min>]\n" +
            "  [-le3DThresholdCounts <counts>] [-he3DThresholdCounts <counts>] [-binIntenThreshold <counts>]\n" +
            "  [-writeBinary 0|1] [-writeXML 0|1] [-bCSVOutput 0|1] [-bRawCSVOutput 0|1] [-bEnableCuda 0|1]\n" +
            "  [-preferredGPU <name>] [-bEnableUnsupportedGPUs 0|1] [-PLGS] [-npMultiplier <factor>]";

        private static readonly string[] Names =
        {
            "-pRawDirName", "-outputDirName", "-outputUserDirName", "-bEnableDeadTime", "-bEnableLockMass", "-bCSVOutput",
            "-bRawCSVOutput", "-writeBinary", "-writeXML", "-bEnableCuda", "-preferredGPU", "-bEnableUnsupportedGPUs",
            "-PLGS", "-npMultiplier", "-lockMassZ2", "-startingRTMin", "-endingRTMin", "-le3DThresholdCounts",
            "-he3DThresholdCounts", "-binIntenThreshold"
        };

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public Options(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                var name = Names.FirstOrDefault(n => n.Equals(args[i], StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    throw new ArgumentException("Unknown argument " + args[i]);
                }
                var words = new List<string>();
                while (name != "-PLGS" && i + 1 < args.Length && !(args[i + 1].Length > 1 && args[i + 1][0] == '-' && char.IsLetter(args[i + 1][1])))
                {
                    words.Add(args[++i]);
                }
                if (name != "-PLGS" && words.Count == 0)
                {
                    throw new ArgumentException(name + " needs a value");
                }
                values[name] = string.Join(" ", words);
            }
            RawDirName = Text("-pRawDirName");
            OutputDirName = Text("-outputDirName");
            if (RawDirName == null || OutputDirName == null)
            {
                throw new ArgumentException("-pRawDirName and -outputDirName are required");
            }
            DeadTime = Number("-bEnableDeadTime", 0) != 0;
            LockMass = Number("-bEnableLockMass", 0) != 0;
            LockMassZ2 = Number("-lockMassZ2", 0);
            if (LockMass && LockMassZ2 <= 0)
            {
                throw new ArgumentException("-bEnableLockMass 1 needs -lockMassZ2 <m/z>");
            }
            StartingRT = Number("-startingRTMin", 0);
            EndingRT = Number("-endingRTMin", double.MaxValue);
            LeThreshold = (float)Number("-le3DThresholdCounts", 250);
            HeThreshold = (float)Number("-he3DThresholdCounts", 100);
            BinIntensityThreshold = (float)Number("-binIntenThreshold", 0);
            WriteBinary = Number("-writeBinary", 1) != 0;
        }

        public string RawDirName { get; }
        public string OutputDirName { get; }
        public bool DeadTime { get; }
        public bool LockMass { get; }
        public double LockMassZ2 { get; }
        public double StartingRT { get; }
        public double EndingRT { get; }
        public float LeThreshold { get; }
        public float HeThreshold { get; }
        public float BinIntensityThreshold { get; }
        public bool WriteBinary { get; }

        private string Text(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        private double Number(string name, double fallback)
        {
            var text = Text(name);
            double value;
            if (text == null)
            {
                return fallback;
            }
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new ArgumentException(name + " needs a number, not " + text);
            }
            return value;
        }
    }
}
