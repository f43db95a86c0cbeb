using System;
using System.Linq;
using Talrelor.IADBs;
using Talrelor.Processing.Math.Isotope3D;
using Xunit;

namespace Peptide3D.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// The default peptide model of the isotope XML: the monoisotope leads up to about 1800 Da
        /// (M+1/M at 1000 Da about 0.55, from C, H, N, O and S abundances), M+1 leads above it,
        /// and each pattern starts at the requested mass.
        /// </summary>
        [Fact]
        public void PeptideIsotopePatternFollowsTheElementAbundances()
        {
            var model = new ChemIsotopeModel(
                "<Elements><Element Name=\"Carbon\" AveMassPer=\"23.13017966\" /><Element Name=\"Nitrogen\" AveMassPer=\"80.62539708\" />" +
                "<Element Name=\"Sulfur\" AveMassPer=\"719.6894591\" /><Element Name=\"Oxygen\" AveMassPer=\"66.54172738\" />" +
                "<Element Name=\"Hydrogen\" AveMassPer=\"13.28137089\" /><Element Name=\"Unobtainium\" FixedCount=\"1\" /></Elements>");

            var small = model.GetIsotopePatternByMass(1000.5);
            Assert.Equal(1000.5, small[0].Mass, 6);
            Assert.Equal(1.00335, small[1].Mass - small[0].Mass, 2);
            Assert.InRange(small.ModelIsotopeRatio(1, 0), 0.50, 0.60);
            Assert.Equal(0, small.ModelFiducialIonIsotope());
            Assert.Equal(0.0, small.GetIsotopeFrequency(small.Count));

            var large = model.GetIsotopePatternByMass(3000.0);
            Assert.Equal(1, large.ModelFiducialIonIsotope());
            Assert.Equal(large.ModelIsotopeRatio(2, 1), large.ModelPairIsotopeRatio(1), 9);
        }

        [Fact]
        public void FormulaPatternUsesTheExactIsotopeMasses()
        {
            var glucose = new ChemIsotopeModel().GetIsotopePatternByCompoundFormula("C6H12O6");

            Assert.Equal(180.06339, glucose[0].Mass, 4);
            Assert.Equal(6 * 0.0107 / 0.9893 + 12 * 0.000115 / 0.999885 + 6 * 0.00038 / 0.99757, glucose.ModelIsotopeRatio(1, 0), 4);
        }

        /// <summary>
        /// The fit gives the coefficients, the fitted values and the squared residuals; a column
        /// that repeats another shares the weight instead of blowing up.
        /// </summary>
        [Fact]
        public void SvdFitSolvesLeastSquares()
        {
            var a = new double[4, 3];
            var y = new[] { 1.0, 3.0, 5.0, 8.0 };
            for (int i = 0; i < 4; i++)
            {
                a[i, 0] = i;
                a[i, 1] = 1;
                a[i, 2] = i;
            }
            var coef = new double[3];
            var fit = new double[4];

            LsqFit.svdfit2(a, y, coef, fit, out double chisq);

            Assert.Equal(2.3, coef[0] + coef[2], 9);
            Assert.Equal(coef[0], coef[2], 9);
            Assert.Equal(0.8, coef[1], 9);
            Assert.Equal(new[] { 0.8, 3.1, 5.4, 7.7 }, fit.Select(v => Math.Round(v, 9)));
            Assert.Equal(y.Zip(fit, (o, f) => (o - f) * (o - f)).Sum(), chisq, 9);
        }
    }
}
