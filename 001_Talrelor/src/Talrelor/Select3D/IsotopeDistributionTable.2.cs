namespace Talrelor.Select3D
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public partial class IsotopeDistributionTable
    {
        /// <summary>
        /// Natural abundances of the element isotopes at nominal mass offsets +0, +1, +2...
        /// </summary>
        private static readonly Dictionary<string, double[]> ElementAbundances = new Dictionary<string, double[]>
        {
            { "C", new[] { 0.9893, 0.0107 } },
            { "H", new[] { 0.999885, 0.000115 } },
            { "N", new[] { 0.99636, 0.00364 } },
            { "O", new[] { 0.99757, 0.00038, 0.00205 } },
            { "S", new[] { 0.9499, 0.0075, 0.0425, 0.0, 0.0001 } }
        };

        private const int MaxIsotopes = 10;
        private const double MinFraction = 0.001;

        /// <summary>
        /// One row per MH+ step: the fractional abundances of the isotope peaks A0, A1... of the
        /// average peptide of that mass, down to the first below 0.1%.
        /// </summary>
        public IsotopeDistributionTable()
        {
            _fractionalDistByMhplus = new double[(MaxMHPlus - MinMHPlus) / ModuloMhplus + 1][];
            for (int i = 0; i < _fractionalDistByMhplus.Length; i++)
            {
                var formula = IsotopePatternCalc.CalcPeptideElementalComposition(MinMHPlus + i * ModuloMhplus, 1, true);
                _fractionalDistByMhplus[i] = FractionalDistribution(formula);
            }
        }

        private static double[] FractionalDistribution(string formula)
        {
            var distribution = new double[] { 1.0 };
            foreach (Match element in Regex.Matches(formula, @"([A-Z][a-z]?)(\d*)"))
            {
                var abundances = ElementAbundances[element.Groups[1].Value];
                var count = element.Groups[2].Length > 0 ? int.Parse(element.Groups[2].Value) : 1;
                for (int n = 0; n < count; n++)
                {
                    var next = new double[Math.Min(distribution.Length + abundances.Length - 1, MaxIsotopes)];
                    for (int i = 0; i < distribution.Length; i++)
                    {
                        for (int j = 0; j < abundances.Length && i + j < next.Length; j++)
                        {
                            next[i + j] += distribution[i] * abundances[j];
                        }
                    }
                    distribution = next;
                }
            }
            var total = distribution.Sum();
            var fractions = distribution.Select(x => x / total).ToList();
            var kept = fractions.TakeWhile(x => x >= MinFraction).Count();
            return fractions.Take(Math.Max(kept, 1)).ToArray();
        }
    }
}
