/*
 * Reads an MSP spectral library as a lazy sequence of MspEntry objects. A line beginning with
 * "Name:" in any case closes the current entry and starts a new one, and lines before the first
 * such line are ignored. Until an entry has a peak count field, each line is split at its first
 * colon into a field name and a trimmed value, and lines without a colon are skipped. After that,
 * every line up to the next Name line is parsed as peaks. The line reader is created when
 * enumeration starts and disposed when it ends, and cancellation is checked before each line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Nonlinear.Darlington.Parser
{
    public class MspReader
    {
        private readonly Func<LineByLineReader> lineReaderCreator;
        public const string NameFieldKey = "Name";
        
        /// <summary>
        /// Each enumeration creates a new LineByLineReader over this file name.
        /// </summary>
        public MspReader(string mspFilename) : this()
        {
            lineReaderCreator = () => new LineByLineReader(mspFilename);
        }

        /// <summary>
        /// Each enumeration wraps this same stream in a new LineByLineReader.
        /// </summary>
        public MspReader(Stream stream) : this()
        {
            lineReaderCreator = () => new LineByLineReader(stream);
        }

        private MspReader()
        {
            AllowAnnotatedPeaks = true;
            // Copied with ToArray so that changing this instance's array leaves the shared static
            // defaults untouched.
            PeakSeparators = peakSeparators.ToArray();
        }

        /// <summary>
        /// The greedy first group makes the last quoted pair the match: for 85.1 999 "M+H", group 2
        /// is M+H and group 1 is the text before the opening quote. Double quotes are tried before
        /// single quotes.
        /// </summary>
        private static readonly Regex doubleQuotedStringRegex = new Regex("(.*)\"(.*?)\"", RegexOptions.Compiled);
        private static readonly Regex singleQuotedStringRegex = new Regex("(.*)'(.*?)'", RegexOptions.Compiled);
        private static readonly Regex[] quotedRegexes = {doubleQuotedStringRegex, singleQuotedStringRegex};
        public static readonly string[] PeakCountFieldKeys = {"Num Peaks", "NumPeaks"};
        private static readonly string firstField = NameFieldKey + ":";
        private static readonly char[] peakSeparators = {' ', '\t', ',', ';', ':', '(', ')', '[', ']', '{', '}'};

        public bool AllowAnnotatedPeaks { get; set; }
        public char[] PeakSeparators { get; set; }

        public IEnumerable<MspEntry> ReadMspEntries(CancellationToken cancellationToken)
        {
            using (var lineReader = lineReaderCreator())
            {
                MspEntry current = null;
                while (!lineReader.EndOfStream)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var line = lineReader.ReadLine();
                    if (line.StartsWith(firstField, StringComparison.OrdinalIgnoreCase))
                    {
                        if (current != null) yield return current;
                        current = new MspEntry();
                    }
                    if (current != null)
                    {
                        // The peak count line is itself stored as a field, because this check runs
                        // before that field is added; only the lines after it are read as peaks.
                        if (PeakCountFieldKeys.Any(x => current.HasField(x)))
                        {
                            var peaks = TranslatePeakLine(line);
                            current.AppendPeakData(peaks);
                        }
                        else
                        {
                            var values = line.Split(new[] { ':' }, 2);
                            if (values.Length == 2)
                                current.SetField(values[0], values[1].Trim());
                        }
                    }
                }
                // The last entry has no following Name line to close it, so it is returned here.
                if (current != null)
                    yield return current;
            }
        }

        /// <summary>
        /// Turns one peak line into fragments. An optional quoted annotation is cut off first and
        /// shared by every pair on the line. The rest is split on the separators, and tokens that
        /// do not parse as invariant-culture numbers are dropped. The remaining numbers are paired
        /// in order as mass over charge and intensity: "41 12; 57 100" yields (41, 12) and (57,
        /// 100). An odd trailing number is ignored, and a blank line yields nothing.
        /// </summary>
        private IEnumerable<DatabaseMsmsFragment> TranslatePeakLine(string line)
        {
            string annotation = string.Empty;
            if (AllowAnnotatedPeaks)
            {
                var match = quotedRegexes.Select(x => x.Match(line)).FirstOrDefault(x => x.Success);
                if (match != null)
                {
                    annotation = match.Groups[2].Value;
                    // Text after the closing quote is discarded along with the annotation.
                    line = match.Groups[1].Value;
                }
            }
            var doubles =
                line.Split(PeakSeparators, StringSplitOptions.RemoveEmptyEntries)
                    .SelectMany(
                        x =>
                        {
                            double result;
                            if (
                                !double.TryParse(x, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo,
                                    out result))
                                return Enumerable.Empty<double>();
                            return new[] { result };
                        }).ToList();
            for (var index = 0; index < doubles.Count - 1; index += 2)
            {
                var massOverCharge = doubles[index];
                var intensity = doubles[index + 1];
                yield return new DatabaseMsmsFragment(massOverCharge, intensity, annotation);
            }
        }
    }
}
