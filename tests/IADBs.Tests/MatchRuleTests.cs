using System.IO;
using System.Linq;
using BinaryFormat;
using Talrelor.Schema;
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
            File.WriteAllText(sample.Params, File.ReadAllText(sample.Params)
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
        /// The homolog comes first in the database, so it takes the peptides it shares with Alpha;
        /// it has none of its own, and the binary result writes it in Alpha's homolog group, under
        /// Alpha's HomologMatchID.
        /// </summary>
        [Fact]
        public void HomologWithoutOwnPeptidesSharesItsLeadsHomologMatchID()
        {
            var sample = new SearchSample("homolog_binary");
            File.WriteAllText(sample.Fasta, ">ALPHAPART Part of alpha\n" + SearchSample.AlphaPart + "\n" + File.ReadAllText(sample.Fasta));
            Assert.Equal(0, sample.Run(sample.Binary, "1"));

            var reader = new BinaryFileReader(sample.Output("_IA_workflow.bin"));
            var keys = reader.ReadTable<Protein>().ToDictionary(p => p.Entry, p => p.ProteinID);
            var groups = reader.ReadTable<HomologMatch>().ToLookup(h => h.ProteinMatchID, h => h.HomologMatchID);
            Assert.Equal(groups[keys["ALPHA"]], groups[keys["ALPHAPART"]]);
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
