using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SyreVik
{
    /// <summary>
    /// Dead-time correction settings of one raw folder: the instrument's Lteff, Veff and resolution,
    /// whether the folder is ADC data, and whether the user asked for the correction.
    /// </summary>
    public class DeadTimeCorrectionFolderParameters
    {
        public DeadTimeCorrectionFolderParameters()
        {
        }

        /// <summary>
        /// Reads Lteff, Veff and Resolution from the lines of the folder's _extern.inf that start
        /// with those names and end with the value after white space, e.g. "Lteff   1800.0"; a
        /// value not found stays unset.
        /// </summary>
        public DeadTimeCorrectionFolderParameters(IRawFolder rawFolder, bool userHasRequestedDeadTimeCorrection)
        {
            UserHasRequestedDeadTimeCorrection = userHasRequestedDeadTimeCorrection;
            if (!rawFolder.HasExternInf)
            {
                return;
            }
            using (var reader = new StreamReader(rawFolder.OpenExternDotInf()))
            {
                string line;
                while (TryReadNextLine(out line, reader))
                {
                    ReadIfNamed(line, "Lteff", Lteff);
                    ReadIfNamed(line, "Veff", Veff);
                    ReadIfNamed(line, "Resolution", Resolution);
                }
            }
        }

        public bool UserHasRequestedDeadTimeCorrection { get; set; }

        public bool IsAdc { get; set; }

        public DeadTimeCorrectionParameter<double> Lteff { get; } = new DeadTimeCorrectionParameter<double>();

        public DeadTimeCorrectionParameter<double> Veff { get; } = new DeadTimeCorrectionParameter<double>();

        public DeadTimeCorrectionParameter<double> Resolution { get; } = new DeadTimeCorrectionParameter<double>();

        /// <summary>
        /// ADC data is never dead-time corrected, whatever the user asked for.
        /// </summary>
        public bool DoDeadTimeCorrection => UserHasRequestedDeadTimeCorrection && !IsAdc;

        /// <summary>
        /// Reads the next line without its surrounding white space; false at the end of the text.
        /// </summary>
        public static bool TryReadNextLine(out string lineText, TextReader reader)
        {
            lineText = reader.ReadLine();
            if (lineText == null)
            {
                return false;
            }
            lineText = lineText.Trim();
            return true;
        }

        /// <summary>
        /// The number after the last separator, e.g. 0.5 from "Scan duration (secs) 0.5" with ' '.
        /// </summary>
        public static double ReadLastToken(string lineText, char separator)
        {
            var token = lineText.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Last().Trim();
            return double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static void ReadIfNamed(string lineText, string name, DeadTimeCorrectionParameter<double> parameter)
        {
            var tokens = lineText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            double value;
            if (tokens.Length > 1 && tokens[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase) &&
                double.TryParse(tokens.Last().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                parameter.Value = value;
            }
        }
    }
}
