using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IADBs.Tests
{
    /// <summary>
    /// The glycosylation search of IADBs.exe, started with -glycosylationFileName and the settings
    /// files of 004_Talrelor/params.
    /// </summary>
    public class GlycosylationSearchTests
    {
        private const string NGlycoPeptide = "LNGTSEVDYK";
        private const string OGlycoPeptide = "TPEAVSGK";
        private const double HexNAc = 203.0794;
        private const double Man = 162.0528;
        private const double H = 1.0078250321;

        /// <summary>
        /// GLYCO is found by two plain peptides; the spectrum holds LNGTSEVDYK carrying HexNAc2 and
        /// the given number of Man and TPEAVSGK carrying HexNAc-Hex, each with the oxonium ions and
        /// the peptide plus sugar ions among its fragments; the last of LNGTSEVDYK's is no peptide
        /// tell, only a glycan delta away from the others.
        /// </summary>
        private static SearchSample Sample(string name, int mannoses = 5, params Tuple<double, float, double[]>[] more)
        {
            const string glyco = ">GLYCO Glyco protein\nMKDAGLSPEVWR" + NGlycoPeptide + "VAEFGPLHQR" + OGlycoPeptide + "\n";
            Func<string, float, double, double[], Tuple<double, float, double[]>> precursor = (peptide, rt, glycan, tells) =>
                Tuple.Create(SearchSample.MHPlus(peptide) + glycan, rt, glycan == 0 ? SearchSample.FragmentIons(peptide) : tells);
            double n = SearchSample.MHPlus(NGlycoPeptide);
            double o = SearchSample.MHPlus(OGlycoPeptide);
            var precursors = new[]
            {
                precursor("DAGLSPEVWR", 5.0f, 0, new double[0]),
                precursor("VAEFGPLHQR", 5.5f, 0, new double[0]),
                precursor(NGlycoPeptide, 6.0f, 2 * HexNAc + mannoses * Man,
                    new[] { HexNAc + H, HexNAc + Man + H, 2 * HexNAc + H, n + HexNAc, n + 2 * HexNAc, n + 2 * HexNAc + Man, n + 2 * HexNAc + 4 * Man }),
                precursor(OGlycoPeptide, 6.5f, HexNAc + Man, new[] { HexNAc + H, HexNAc + Man + H, o + HexNAc })
            };
            return new SearchSample(name, extraProteins: glyco, extraPrecursors: precursors.Concat(more));
        }

        private static string Settings(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        private static void AssertGlycopeptide(SearchSample sample, string peptide, string glycan, string modifier)
        {
            var peptides = File.ReadAllLines(sample.Output("_IA_final_peptide.csv"));
            Assert.Contains(peptides, l => l.Contains("," + peptide + ",") && l.Contains(modifier) && l.EndsWith(",\"" + glycan + "\""));
            var match = XDocument.Load(sample.Output("_IA_workflow.xml")).Descendants("PEPTIDE")
                .Single(p => (string)p.Attribute("SEQUENCE") == peptide);
            Assert.Contains(match.Elements("MATCH_MODIFIER"), m => (string)m.Attribute("NAME") == modifier);
        }

        /// <summary>
        /// Man5HexNAc2 and the high-mannose Man9HexNAc2.
        /// </summary>
        [Theory]
        [InlineData(5, "Man2+Man3HexNAc2")]
        [InlineData(9, "Man6+Man3HexNAc2")]
        public void NLinkedSearchReportsTheGlycopeptide(int mannoses, string glycan)
        {
            var sample = Sample("nlinked" + mannoses, mannoses);
            Assert.Equal(0, sample.Run(sample.Binary, "0", "out", "-glycosylationFileName", Settings("glycosylation_nlinked.xml")));
            AssertGlycopeptide(sample, NGlycoPeptide, glycan, "N-Glycosylation");
            double yIon = SearchSample.MHPlus(NGlycoPeptide) + 2 * HexNAc + 4 * Man;
            Assert.Contains(XDocument.Load(sample.Output("_IA_workflow.xml")).Descendants("PRODUCT"),
                p => (string)p.Attribute("BY_TYPE") == "GD" && Math.Abs((double)p.Attribute("MASS") - yIon) < 0.01);
        }

        /// <summary>
        /// Two more glyco candidates after LNGTSEVDYK's, one of them with a peptide plus HexNAc ion
        /// a little lighter than LNGTSEVDYK's: their product ranges come in mass order, not by
        /// start.
        /// </summary>
        [Fact]
        public void NLinkedSearchWithOverlappingCandidates()
        {
            double n = SearchSample.MHPlus(NGlycoPeptide);
            var sample = Sample("nlinked_overlap", 5,
                Tuple.Create(1800.0, 6.2f, new[] { HexNAc + H, HexNAc + Man + H, n + HexNAc - 0.005 }),
                Tuple.Create(1900.0, 6.4f, new[] { HexNAc + H, HexNAc + Man + H, 700.0 }));
            Assert.Equal(0, sample.Run(sample.Binary, "0", "out", "-glycosylationFileName", Settings("glycosylation_nlinked.xml")));
            AssertGlycopeptide(sample, NGlycoPeptide, "Man2+Man3HexNAc2", "N-Glycosylation");
        }

        [Fact]
        public void OLinkedSearchReportsTheGlycopeptide()
        {
            var sample = Sample("olinked");
            Assert.Equal(0, sample.Run(sample.Binary, "0", "out", "-glycosylationFileName", Settings("glycosylation_olinked.xml")));
            AssertGlycopeptide(sample, OGlycoPeptide, "Man1+HexNAc", "O-Glycosylation");
        }

        /// <summary>
        /// A settings file with no GLYCOSYLATION entry runs the search without the glycosylation
        /// passes; a missing one is an argument error.
        /// </summary>
        [Fact]
        public void SettingsWithoutGlycosylationOrMissing()
        {
            var sample = Sample("noglyco");
            var empty = Path.Combine(sample.Dir, "none.xml");
            File.WriteAllText(empty, "<GLYCOSYLATION_MODIFIERS />");
            Assert.Equal(0, sample.Run(sample.Binary, "0", "out", "-glycosylationFileName", empty));
            Assert.Contains("GLYCO", sample.ProteinsFound());
            Assert.DoesNotContain(File.ReadAllLines(sample.Output("_IA_final_peptide.csv")), l => l.Contains("Glycosylation"));

            Assert.Equal(255, sample.Run(sample.Binary, "0", "out", "-glycosylationFileName", Path.Combine(sample.Dir, "missing.xml")) & 255);
        }
    }
}
