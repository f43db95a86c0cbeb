using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Stable isotopes (mass, natural abundance) of the elements of peptides.
    /// </summary>
    public static class ElementDB
    {
        /// <summary>
        /// Elements by atomic number.
        /// </summary>
        public enum CElement
        {
            Hydrogen = 1,
            Carbon = 6,
            Nitrogen = 7,
            Oxygen = 8,
            Sulfur = 16
        }

        /// <summary>
        /// One element with its isotopes, lightest first.
        /// </summary>
        public class Element
        {
            private readonly double[] _masses;
            private readonly double[] _abundances;

            internal Element(CElement id, string symbol, double[] masses, double[] abundances)
            {
                Id = id;
                Symbol = symbol;
                _masses = masses;
                _abundances = abundances;
            }

            public CElement Id { get; private set; }

            public string Symbol { get; private set; }

            /// <summary>
            /// New MassInfo objects on every call, so callers may change them.
            /// </summary>
            public IList<MassInfo> Isotopes
            {
                get { return _masses.Select((m, i) => new MassInfo(m, _abundances[i])).ToList(); }
            }
        }

        private static readonly Dictionary<CElement, Element> _elements = new[]
            {
                new Element(CElement.Hydrogen, "H", new[] { 1.00782503207, 2.0141017778 }, new[] { 0.999885, 0.000115 }),
                new Element(CElement.Carbon, "C", new[] { 12.0, 13.0033548378 }, new[] { 0.9893, 0.0107 }),
                new Element(CElement.Nitrogen, "N", new[] { 14.0030740048, 15.0001088982 }, new[] { 0.99636, 0.00364 }),
                new Element(CElement.Oxygen, "O", new[] { 15.99491461956, 16.99913170, 17.9991610 }, new[] { 0.99757, 0.00038, 0.00205 }),
                new Element(CElement.Sulfur, "S", new[] { 31.97207100, 32.97145876, 33.96786690, 35.96708076 }, new[] { 0.9499, 0.0075, 0.0425, 0.0001 })
            }.ToDictionary(e => e.Id);

        /// <summary>
        /// The atomic number of an element named in full ("Carbon"), or 0 for an unknown name.
        /// </summary>
        public static int GetAtomicNumber(string name)
        {
            CElement element;
            if (Enum.TryParse(name.Trim(), true, out element) && _elements.ContainsKey(element))
            {
                return (int)element;
            }
            return 0;
        }

        public static Element GetElement(int atomicNumber)
        {
            return _elements[(CElement)atomicNumber];
        }

        /// <summary>
        /// Reads a formula such as "C6H12O6" or "C2 H6 O" into atom counts per element; false for an
        /// unknown symbol or any other text.
        /// </summary>
        public static bool TryParseComposition(string formula, out Dictionary<CElement, int> elementCounts)
        {
            elementCounts = new Dictionary<CElement, int>();
            Match match = Regex.Match(formula, @"^\s*(?:([A-Z][a-z]?)(\d*)\s*)+$");
            if (!match.Success)
            {
                return false;
            }
            for (int i = 0; i < match.Groups[1].Captures.Count; i++)
            {
                string symbol = match.Groups[1].Captures[i].Value;
                string digits = match.Groups[2].Captures[i].Value;
                Element element = _elements.Values.FirstOrDefault(e => e.Symbol == symbol);
                if (element == null)
                {
                    return false;
                }
                int count = digits.Length > 0 ? int.Parse(digits) : 1;
                int sum;
                elementCounts.TryGetValue(element.Id, out sum);
                elementCounts[element.Id] = sum + count;
            }
            return true;
        }
    }
}
