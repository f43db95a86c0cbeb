/*
 * Builds IonAccountingParameters with fixed values, has ExecuteWithTmpParamsFile write them into a
 * temporary XML workflow template, and reads that template back to check where each value lands.
 * WrittenTemplate loads the root element inside the callback, while the file is there, and
 * afterwards checks that the temporary file is gone. One test checks the filled template in
 * detail; the other checks that an empty modification list removes the MODIFICATIONS element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.Rothbury.Core;
using Xunit;

namespace SyreVik.Tests
{
    public class IonAccountingParametersTests
    {
        /// <summary>
        /// This is the parameter set both tests share; only the modifications differ. Each value is
        /// distinct, so every attribute can be matched to the property it came from, for example
        /// the tolerance of -1 and the mass of 250 kDa.
        /// </summary>
        private static IonAccountingParameters Parameters(IEnumerable<PostTranslationalModification> modifications)
        {
            return new IonAccountingParameters
            {
                Database = new FastaDatabase("Yeast", FastaParsingRules.StandardSpaced, "/data/yeast.fasta", false),
                DigestReagent = new DigestReagent("Trypsin", "/K-\\P/R-\\P", true),
                MaxMissedCleavages = 2,
                Modifications = modifications,
                MinimumFragmentsPerPeptide = 2,
                MinimumFragmentsPerProtein = 5,
                MinimumPeptidesPerProtein = 1,
                PeptideMassTolerance = 10.5,
                FragmentIonMassTolerance = -1,
                MaximumProteinMass = 250,
                MaximumProteinMassUnit = MassUnit.KiloDalton,
                FalseDiscoveryRate = 4
            };
        }

        private static XElement WrittenTemplate(IonAccountingParameters parameters)
        {
            XElement written = null;
            IFileInfo temporaryFile = null;
            // The callback returns true, and the call's own result must also be true.
            Assert.True(parameters.ExecuteWithTmpParamsFile(file =>
            {
                temporaryFile = file;
                // The template is parsed inside the callback, because the file no longer exists
                // once the call returns.
                written = XDocument.Load(file.FullName).Root;
                return true;
            }));
            // Refresh comes before reading Exists, so the check sees the file's state after the
            // call returned, namely that the temporary file was deleted.
            temporaryFile.Refresh();
            Assert.False(temporaryFile.Exists);
            return written;
        }

        [Fact]
        public void ExecuteWithTmpParamsFile_FillsTheDefaultTemplate()
        {
            var modifications = new DefaultPostTranslationalModifications().CreateDefaultModifications()
                .Where(m => m.Name == "Carbamidomethyl C" || m.Name == "Oxidation M").ToList();

            var template = WrittenTemplate(Parameters(modifications));

            Assert.Equal("WORKFLOW_TEMPLATE", template.Name.LocalName);
            // Only the template id's length of 32 characters is asserted, not its value.
            Assert.Equal(32, ((string)template.Attribute("WORKFLOW_TEMPLATE_ID")).Length);
            var query = template.Element("PROTEINLYNX_QUERY").Element("DATABANK_SEARCH_QUERY_PARAMETERS");
            Assert.Equal("Yeast", (string)query.Element("SEARCH_DATABASE").Attribute("NAME"));
            var ia = query.Element("IA_PARAMS");
            string Value(string name) => (string)ia.Element(name).Attribute("VALUE");
            // FastaParsingRules.StandardSpaced is written under the name STANDARD_SPACED.
            Assert.Equal("STANDARD_SPACED", Value("FASTA_FORMAT"));
            Assert.Equal("10.5", Value("PRECURSOR_MHP_WINDOW_PPM"));
            // A tolerance of -1 is written as is, as "-1".
            Assert.Equal("-1", Value("PRODUCT_MHP_WINDOW_PPM"));
            Assert.Equal("2", Value("NUM_BY_MATCH_FOR_PEPTIDE_MINIMUM"));
            Assert.Equal("5", Value("NUM_BY_MATCH_FOR_PROTEIN_MINIMUM"));
            Assert.Equal("1", Value("NUM_PEPTIDE_FOR_PROTEIN_MINIMUM"));
            // A mass of 250 with MassUnit.KiloDalton is written in amu: 250 × 1000 = 250000.
            Assert.Equal("250000", Value("PROTEIN_MASS_MAXIMUM_AMU"));
            Assert.Equal("4", Value("FALSE_POSITIVE_RATE"));
            var digestor = ia.Element("DIGESTS").Element("ANALYSIS_DIGESTOR");
            Assert.Equal("2", (string)digestor.Attribute("MISSED_CLEAVAGES"));
            var trypsin = digestor.Element("AMINO_ACID_SEQUENCE_DIGESTOR");
            Assert.Equal("Trypsin", (string)trypsin.Attribute("NAME"));
            // The rule "/K-\\P/R-\\P" gives one CLEAVES_AT element per residue. K and R each
            // cleave at the C-terminus, each with an EXCLUDES for P at the N-terminus.
            Assert.Equal(new[] { "K C-TERM P N-TERM", "R C-TERM P N-TERM" }, trypsin.Elements("CLEAVES_AT").Select(c =>
                string.Join(" ", (string)c.Attribute("AMINO_ACID"), (string)c.Attribute("POSITION"),
                    (string)c.Element("EXCLUDES").Attribute("AMINO_ACID"), (string)c.Element("EXCLUDES").Attribute("POSITION"))));
            var modifiers = ia.Element("MODIFICATIONS").Elements("ANALYSIS_MODIFIER").ToList();
            // Carbamidomethyl C is written as FIXED and Oxidation M as VARIABLE, in that order.
            // Only the variable one carries ENRICHED="FALSE".
            Assert.Equal(new[] { "FIXED", "VARIABLE" }, modifiers.Select(m => (string)m.Attribute("STATUS")));
            Assert.Equal(new[] { null, "FALSE" }, modifiers.Select(m => (string)m.Attribute("ENRICHED")));
            var oxidation = modifiers[1].Element("MODIFIER");
            Assert.Equal("Oxidation M", (string)oxidation.Attribute("NAME"));
            Assert.Equal("M", (string)oxidation.Element("MODIFIES").Attribute("APPLIES_TO"));
            Assert.Equal("SIDECHAIN", (string)oxidation.Element("MODIFIES").Attribute("TYPE"));
        }

        [Fact]
        public void Write_WithoutModificationsRemovesTheModificationsElement()
        {
            var template = WrittenTemplate(Parameters(Enumerable.Empty<PostTranslationalModification>()));

            // With no modifications the whole MODIFICATIONS element is gone rather than left
            // empty.
            Assert.Null(template.Descendants("MODIFICATIONS").SingleOrDefault());
        }
    }
}
