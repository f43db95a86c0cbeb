using System.Linq;
using Xunit;

namespace IADBs.Tests
{
    /// <summary>
    /// The rules that decide whether a peptide or protein is a match, each shown on the Beta
    /// peptides of the sample or on the database.
    /// </summary>
    public class MatchRuleTests
    {
        [Theory]
        [InlineData("precursor_25ppm", 25.0, 100)]
        [InlineData("two_fragments", 0.0, 2)]
        public void BetaIsNotMatchedOutsideThePrecursorWindowOrBelowTheFragmentMinimum(string name, double ppm, int fragments)
        {
            var sample = new SearchSample(name, precursorPpm: ppm, maxFragments: fragments, betaOnly: true);
            Assert.Equal(0, sample.Run(sample.Binary));
            Assert.Equal(new[] { "ALPHA", "DELTA" }, sample.ProteinsFound().OrderBy(e => e));
        }

        [Fact]
        public void ProteinsBelowTheProteinFragmentMinimumAreNotReported()
        {
            var sample = new SearchSample("protein_minimum");
            System.IO.File.WriteAllText(sample.Params, System.IO.File.ReadAllText(sample.Params)
                .Replace("NUM_BY_MATCH_FOR_PROTEIN_MINIMUM VALUE=\"7\"", "NUM_BY_MATCH_FOR_PROTEIN_MINIMUM VALUE=\"1000\""));
            Assert.Equal(0, sample.Run(sample.Binary));
            Assert.Empty(sample.ProteinsFound());
        }

        /// <summary>
        /// A protein made only of Alpha's peptides shares all its evidence with Alpha, which is
        /// reported alone.
        /// </summary>
        [Fact]
        public void HomologWithoutOwnPeptidesIsNotReportedApart()
        {
            var sample = new SearchSample("homolog", extraProteins: ">ALPHAPART Part of alpha\n" + SearchSample.AlphaPart + "\n");
            Assert.Equal(0, sample.Run(sample.Binary));
            Assert.Equal(new[] { "ALPHA", "BETA", "DELTA" }, sample.ProteinsFound().OrderBy(e => e));
        }

        /// <summary>
        /// Beta's peptides belong to a decoy here. It ranks second, after Alpha: it is not
        /// reported, and Delta, ranked after it, falls outside the 4% false-positive rate.
        /// </summary>
        [Fact]
        public void ProteinsRankedBelowADecoyAreCutByTheFalsePositiveRate()
        {
            var sample = new SearchSample("decoy", withBetaProtein: false,
                extraProteins: ">REVERSE1 decoy\n" + SearchSample.Beta + "\n>REVERSE2 decoy\n" + new string(SearchSample.Absent.Reverse().ToArray()) + "\n");
            Assert.Equal(0, sample.Run(sample.Binary));
            Assert.Equal(new[] { "ALPHA" }, sample.ProteinsFound());
        }
    }
}
