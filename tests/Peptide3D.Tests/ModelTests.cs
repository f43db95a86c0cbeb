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

            Assert.Equal(1, model.GetIsotopePatternByMass(3000.0).ModelFiducialIonIsotope());
        }
    }
}
