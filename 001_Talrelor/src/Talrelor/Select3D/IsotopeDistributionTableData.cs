namespace Talrelor.Select3D
{
    using System;
    using System.Linq;
    using Talrelor.Processing.Math.Isotope3D;

    public partial class IsotopeDistributionTable
    {
        private const int MaxIsotopes = 10;
        private const double MinFraction = 0.001;

        /// <summary>
        /// One row per MH+ step: the fractional abundances of the isotope peaks A0, A1... of the
        /// average peptide of that mass, down to the first below 0.1%.
        /// </summary>
        public IsotopeDistributionTable()
        {
            var model = new ChemIsotopeModel();
            _fractionalDistByMhplus = new double[(MaxMHPlus - MinMHPlus) / ModuloMhplus + 1][];
            for (int i = 0; i < _fractionalDistByMhplus.Length; i++)
            {
                var formula = IsotopePatternCalc.CalcPeptideElementalComposition(MinMHPlus + i * ModuloMhplus, 1, true);
                var pattern = model.GetIsotopePatternByCompoundFormula(formula);
                var frequencies = Enumerable.Range(0, Math.Min(pattern.Count, MaxIsotopes)).Select(pattern.GetIsotopeFrequency).ToList();
                var total = frequencies.Sum();
                var fractions = frequencies.Select(x => x / total).ToList();
                var kept = fractions.TakeWhile(x => x >= MinFraction).Count();
                _fractionalDistByMhplus[i] = fractions.Take(Math.Max(kept, 1)).ToArray();
            }
        }
    }
}
