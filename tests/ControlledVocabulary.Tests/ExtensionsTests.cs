/*
 * Checks the vocabulary enum extensions: the display name, the accession string and the relation
 * lookup. Each is tried on library enums and on a local enum that carries no attributes.
 */
using System.Linq;
using ControlledVocabulary;
using Xunit;

namespace ControlledVocabulary.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// Plain has no attributes, so it exercises each fallback: the identifier as the name and
        /// the default accession format.
        /// </summary>
        private enum Plain
        {
            NO_NAME = 3
        }

        [Fact]
        public void ToCvName_GivesTheAttributeNameOrTheIdentifier()
        {
            Assert.Equal("Acetyl", Unimod.ACETYL.ToCvName());
            Assert.Equal("NO_NAME", Plain.NO_NAME.ToCvName());
        }

        [Fact]
        public void ToAccessionString_TakesExplicitThenVocabularyThenDefaultFormat()
        {
            Assert.Equal("UNIMOD:1", Unimod.ACETYL.ToAccessionString());
            Assert.Equal("UO:0000012", Unit.KELVIN.ToAccessionString());
            // An explicit format overrides the vocabulary's own: accession 1 formatted with "000"
            // gives 001.
            Assert.Equal("001", Unimod.ACETYL.ToAccessionString("000"));
            // The value 3 in the default seven-digit format gives 0000003.
            Assert.Equal("0000003", Plain.NO_NAME.ToAccessionString());
        }

        [Fact]
        public void GetRelation_MatchesWithoutCaseAndIsEmptyWhenNothingMatches()
        {
            var relations = Unit.MASS_UNIT.GetRelation("IS_UNIT_OF").ToList();

            Assert.Equal(new[] { 125, 128 }, relations.Select(r => r.Accession).OrderBy(a => a));
            Assert.All(relations, r => Assert.Equal("PATO", r.Namespace));
            Assert.Empty(Unit.UNIT.GetRelation("is_a"));
        }
    }
}
