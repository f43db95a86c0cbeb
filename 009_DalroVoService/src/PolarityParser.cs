/*
 * Splits a raw folder's extern.inf into blank-line-separated sections. It reads the ion polarity
 * from the last word of the first line containing "Polarity" in the matching section, for the
 * whole experiment and for each function. A function without a recognisable polarity falls back to
 * the experiment polarity, and the experiment polarity falls back to 0. When opening the file
 * throws FileNotFoundException, no sections are read and every answer is 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;

namespace DalroVoService
{
    public class PolarityParser : IPolarityParser
    {
        private readonly Polarity experimentPolarity;
        /// <summary>
        /// Each inner list holds consecutive non-blank lines. Its first line acts as the header
        /// that FindSection matches.
        /// </summary>
        private readonly List<List<string>> sections = new List<List<string>>();

        public PolarityParser(IRawFolder rawFolder) {
            try {
                using (var inf = rawFolder.OpenExternDotInf())
                using (var reader = new StreamReader(inf)) {
                    string line;
                    var currentSection = new List<string>();
                    // The final ReadLine returns null, which IsNullOrEmpty treats as blank, so the
                    // last section is stored before the loop ends.
                    do {
                        line = reader.ReadLine();
                        if (string.IsNullOrEmpty(line) || line.Trim().Length == 0) {
                            if (currentSection.Count > 0) {
                                sections.Add(currentSection);
                                currentSection = new List<string>();
                            }
                        } else {
                            currentSection.Add(line);
                        }
                    } while (line != null);
                }
            } catch (FileNotFoundException) {
            }
            // The experimentPolarity field is still 0 while ExperimentPolarity runs, so the
            // experiment's own fallback is 0.
            experimentPolarity = ExperimentPolarity();
        }

        public Polarity FunctionPolarity(int functionNumber) {
            Polarity polarity = 0;
            var sectionHeader = string.Format(CultureInfo.InvariantCulture, "Function {0}", functionNumber);
            // lockmass function
            var section = FindSection("Function Parameters", sectionHeader);
            if (section == null)
                // normal function
                section = FindSection(sectionHeader + ":");
            if (section != null)
                polarity = ParsePolarityLine(section, experimentPolarity);
            return polarity;
        }

        private Polarity ExperimentPolarity() {
            Polarity polarity = 0;
            var section = FindSection("Experimental Instrument Parameters");
            if (section != null)
                polarity = ParsePolarityLine(section, experimentPolarity);
            return polarity;
        }

        /// <summary>
        /// Matching is by substring on the last word, so "ES+" gives Positive and "ES-" gives
        /// Negative. The positive strings are tested first, and text matching neither keeps
        /// defaultPolarity.
        /// </summary>
        private static Polarity ParsePolarityLine(IEnumerable<string> section, Polarity defaultPolarity) {
            var positivePolarityStrings = new[] {"+", "Positive"};
            var negativePolarityStrings = new[] {"-", "Negative"};
            var polarity = defaultPolarity;
            var polarityText = FindPolarityText(section);
            if (polarityText != null) {
                if (positivePolarityStrings.Any(polarityText.Contains))
                    polarity = Polarity.Positive;
                else if (negativePolarityStrings.Any(polarityText.Contains))
                    polarity = Polarity.Negative;
            }
            return polarity;
        }

        private static string FindPolarityText(IEnumerable<string> section) {
            string polarityText = null;
            var line = section.FirstOrDefault(l => l.Contains("Polarity"));
            if (line != null) {
                // Split() with no arguments splits on whitespace. Trailing whitespace therefore
                // leaves an empty last word that matches neither polarity.
                var words = line.Split();
                polarityText = words[words.Length - 1];
            }
            return polarityText;
        }

        private IEnumerable<string> FindSection(params string[] required) {
            // First() cannot fail here because only non-empty sections are stored. A section
            // matches when its header contains every required string.
            return sections.FirstOrDefault(s => required.All(r => s.First().Contains(r)));
        }
    }
}
