using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using BinaryFormat;
using Talrelor.Schema;
using Xunit;

namespace IADBs.Tests
{
    /// <summary>
    /// One test per job of IADBs.exe, each through the program's Main.
    /// </summary>
    public class IADBsProgramTests
    {
        private static readonly string[] Found = { "ALPHA", "BETA", "DELTA" };

        /// <summary>
        /// The plug-in's command line on a binary Peptide3D output names the proteins of the
        /// spectrum, with their peptides and matched fragments, in the workflow XML and the three
        /// final CSV files; the protein with no ions in the spectrum is not reported.
        /// </summary>
        [Fact]
        public void PluginCommandLineIdentifiesTheProteins()
        {
            var sample = new SearchSample("plugin");
            Assert.Equal(0, sample.Run(sample.Binary));

            var workflow = XDocument.Load(sample.Output("_IA_workflow.xml"));
            var entries = workflow.Descendants("HIT").Select(h => h.Element("PROTEIN").Element("ENTRY").Value).ToArray();
            Assert.Equal(Found, entries.OrderBy(e => e));
            var sequences = workflow.Descendants("PEPTIDE").Select(p => (string)p.Attribute("SEQUENCE")).ToList();
            Assert.Contains("GLSDGEWQQVLNVWGK", sequences);
            Assert.Contains("TITLEVEPSDTIENVK", sequences);
            Assert.DoesNotContain("CAQCHTVEK", sequences);
            Assert.True(workflow.Descendants("PRODUCT").Count() > 50);

            Assert.Equal(Found, sample.ProteinsFound().OrderBy(e => e));
            var peptides = File.ReadAllLines(sample.Output("_IA_final_peptide.csv"));
            Assert.Contains(peptides, l => l.Contains(",LFTGHPETLEK,"));
            var fragments = File.ReadAllLines(sample.Output("_IA_final_fragment.csv"));
            Assert.Contains(fragments, l => l.Contains(",LFTGHPETLEK,") && l.Contains(",y5,"));
            Assert.False(File.Exists(sample.Output("_IA_workflow.bin")));
        }

        [Fact]
        public void XmlSpectrumInputIdentifiesTheSameProteins()
        {
            var sample = new SearchSample("xml");
            Assert.Equal(0, sample.Run(sample.Xml));
            Assert.Equal(Found, sample.ProteinsFound().OrderBy(e => e));
        }

        /// <summary>
        /// Under a culture that writes a decimal comma, the XML spectrum is read as it is written:
        /// the sample's own, and the MassSpectrum.xml that the export writes from the binary one.
        /// </summary>
        [Fact]
        public void XmlSpectrumInputIsReadTheSameUnderACommaDecimalCulture()
        {
            var sample = new SearchSample("xml_culture", iaParams: "<PLGS_EXPORT VALUE=\"1\" />");
            var exported = Path.Combine(sample.Dir, "exported", "run_Pep3D_Spectrum.xml");
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal(0, sample.Run(sample.Xml));
                Assert.Equal(Found, sample.ProteinsFound().OrderBy(e => e));

                Assert.Equal(0, sample.Run(sample.Binary, "0", "export"));
                Directory.CreateDirectory(Path.GetDirectoryName(exported));
                using (var zip = ZipFile.OpenRead(sample.Output("_Export.zip")))
                {
                    zip.Entries.First(e => e.Name == "MassSpectrum.xml").ExtractToFile(exported);
                }
                Assert.Equal(0, sample.Run(exported, "0", "reread"));
                Assert.Equal(Found, sample.ProteinsFound().OrderBy(e => e));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// With FASTA_FORMAT UNIPROT, "sp|accession|entry description" headers give the
        /// accession, entry and description of the proteins found.
        /// </summary>
        [Fact]
        public void UniProtHeadersGiveTheAccessionAndEntry()
        {
            var sample = new SearchSample("uniprot");
            File.WriteAllText(sample.Fasta, File.ReadAllText(sample.Fasta)
                .Replace(">ALPHA ", ">sp|P01001|ALPHA ").Replace(">BETA ", ">sp|P01002|BETA ")
                .Replace(">DELTA ", ">sp|P01003|DELTA ").Replace(">ABSENT ", ">sp|P01004|ABSENT "));
            File.WriteAllText(sample.Params, File.ReadAllText(sample.Params).Replace("FASTA_FORMAT VALUE=\"AUTO\"", "FASTA_FORMAT VALUE=\"UNIPROT\""));
            Assert.Equal(0, sample.Run(sample.Binary));

            var proteins = File.ReadAllLines(sample.Output("_IA_final_protein.csv")).Skip(1).Select(l => string.Join(",", l.Split(',').Skip(1).Take(3)));
            Assert.Equal(new[] { "\"ALPHA\",\"P01001\",\"Alpha protein\"", "\"BETA\",\"P01002\",\"Beta protein\"", "\"DELTA\",\"P01003\",\"Delta protein\"" },
                proteins.OrderBy(p => p));
        }

        /// <summary>
        /// Random decoys as the params ask, and -WriteBinary 1: the binary result names the decoy
        /// type and holds one protein match per protein found, each within the false-positive
        /// rate.
        /// </summary>
        [Fact]
        public void RandomDecoysAndBinaryResult()
        {
            var sample = new SearchSample("binary", iaParams: "<DISTRACTION_TYPE VALUE=\"Random\" />");
            Assert.Equal(0, sample.Run(sample.Binary, "1"));

            var reader = new BinaryFileReader(sample.Output("_IA_workflow.bin"));
            Assert.Equal((int)Talrelor.IADBs.ProteinData.DBType.Random, reader.ReadTable<DbSource>().Single().DistractionType);
            Assert.Equal(3, reader.ReadTable<ProteinMatch>().Count());
            Assert.True(reader.ReadTable<ProductMatch>().Count() > 50);
            var fpr = File.ReadAllLines(sample.Output("_IA_final_protein.csv")).Skip(1).Select(l => l.Split(',')[7]);
            Assert.All(fpr, rate => Assert.Equal("0.00", rate));
        }

        /// <summary>
        /// Fixed carbamidomethyl cysteine and variable methionine oxidation from the params find
        /// the two modified peptides of the spectrum; the params also ask for the export zip.
        /// </summary>
        [Fact]
        public void ModificationsAndExportZip()
        {
            var mods = "<MODIFICATIONS>" +
                "<ANALYSIS_MODIFIER STATUS=\"FIXED\"><MODIFIER NAME=\"Carbamidomethyl C\" MCAT_REAGENT=\"None\">" +
                "<MODIFIES APPLIES_TO=\"C\" DELTA_MASS=\"57.021464\" TYPE=\"SIDECHAIN\" /></MODIFIER></ANALYSIS_MODIFIER>" +
                "<ANALYSIS_MODIFIER STATUS=\"VARIABLE\" ENRICHED=\"FALSE\"><MODIFIER NAME=\"Oxidation M\" MCAT_REAGENT=\"None\">" +
                "<MODIFIES APPLIES_TO=\"M\" DELTA_MASS=\"15.994915\" TYPE=\"SIDECHAIN\" /></MODIFIER></ANALYSIS_MODIFIER>" +
                "</MODIFICATIONS><PLGS_EXPORT VALUE=\"1\" />";
            var sample = new SearchSample("mods", iaParams: mods);
            Assert.Equal(0, sample.Run(sample.Binary));

            var peptides = File.ReadAllLines(sample.Output("_IA_final_peptide.csv"));
            Assert.Contains(peptides, l => l.Contains(",CAQCHTVEK,") && l.Contains("Carbamidomethyl C(1)"));
            Assert.Contains(peptides, l => l.Contains(",GITWGEETLMEYLENPK,") && l.Contains("Oxidation M(10)"));
            var modifiers = XDocument.Load(sample.Output("_IA_workflow.xml")).Descendants("ANALYSIS_MODIFIER")
                .Select(m => (string)m.Attribute("STATUS") + " " + (string)m.Element("MODIFIER").Attribute("NAME"));
            Assert.Equal(new[] { "FIXED Carbamidomethyl C", "VARIABLE Oxidation M" }, modifiers);

            using (var zip = ZipFile.OpenRead(sample.Output("_Export.zip")))
            {
                Assert.Contains(zip.Entries, e => e.Name == "MassSpectrum.xml");
                Assert.Contains(zip.Entries, e => e.FullName.Contains("_WorkflowResults/") && e.Name.EndsWith(".xml"));
            }
        }

        /// <summary>
        /// The spectrum holds LFTGHPETLEK also as its sodium adduct at the same retention time;
        /// the adduct pass reports that precursor as an adduct match of the peptide.
        /// </summary>
        [Fact]
        public void AdductPassFindsTheSodiumAdduct()
        {
            const string peptide = "LFTGHPETLEK";
            var sodium = Tuple.Create(SearchSample.MHPlus(peptide) + 21.981945, SearchSample.RetT(peptide), SearchSample.FragmentIons(peptide));
            var sample = new SearchSample("adduct", extraPrecursors: new[] { sodium });
            Assert.Equal(0, sample.Run(sample.Binary, "0", "out", "-searchAdducts", "1", "-adducts", "Na:22.989221"));

            var peptides = File.ReadAllLines(sample.Output("_IA_final_peptide.csv"));
            Assert.Contains(peptides, l => l.Contains("," + peptide + ",") && l.Contains(",ADDUCT,"));
        }

        /// <summary>
        /// DELTA is the reference at 50 fmol: it comes back at 50 fmol, and every other protein's
        /// amount is its top-3 precursor intensity over the reference's intensity per fmol, in
        /// the final protein CSV and the workflow XML alike.
        /// </summary>
        [Fact]
        public void AbsoluteQuantitationAgainstAReferenceProtein()
        {
            var sample = new SearchSample("absquan");
            Assert.Equal(0, sample.Run(sample.Binary, "0", "out", "-proteinForAbsQuan", "DELTA", "-proteinAmtForAbsQuan", "50"));

            var rows = File.ReadAllLines(sample.Output("_IA_final_protein.csv")).Skip(1).Select(l => l.Split(','))
                .ToDictionary(r => r[1].Trim('"'));
            Func<string, int, double> value = (entry, column) => double.Parse(rows[entry][column], System.Globalization.CultureInfo.InvariantCulture);
            double countsPerFmol = value("DELTA", 11) / 50;
            Assert.Equal(50.0, value("DELTA", 12), 3);
            Assert.Equal(value("ALPHA", 11) / countsPerFmol, value("ALPHA", 12), 3);
            Assert.Equal(value("ALPHA", 12) * value("ALPHA", 4) * 1e-6, value("ALPHA", 13), 3);
            var proteins = XDocument.Load(sample.Output("_IA_workflow.xml")).Descendants("PROTEIN")
                .ToDictionary(p => p.Element("ENTRY").Value, p => p.Element("AQ_FMOLES").Value);
            Assert.Equal("50.0000", proteins["DELTA"]);
            Assert.Equal(rows["BETA"][12], proteins["BETA"]);
        }

        /// <summary>
        /// The database holds its own decoy, and the spectrum one of its peptides: the decoy is
        /// reported only with -outputDistractionProteins, and the debug CSV files are written only
        /// with -saveDebug.
        /// </summary>
        [Fact]
        public void DecoyAndDebugSwitchesChangeTheOutput()
        {
            const string decoyPeptide = "DLGEAPSVFNK";
            var sample = new SearchSample("switches", extraProteins: ">REVERSE1 Decoy protein\nMK" + decoyPeptide + "R\n",
                iaParams: "<DISTRACTION_TYPE VALUE=\"Regular\" />", falsePositiveRate: 100,
                extraPrecursors: new[] { Tuple.Create(SearchSample.MHPlus(decoyPeptide), 5.0f, SearchSample.FragmentIons(decoyPeptide)) });
            Assert.Equal(0, sample.Run(sample.Binary));
            Assert.DoesNotContain("REVERSE1", sample.ProteinsFound());
            Assert.False(File.Exists(sample.Output("pass1raw.csv")));

            Assert.Equal(0, sample.Run(sample.Binary, "0", "out", "-outputDistractionProteins", "1", "-saveDebug", "1"));
            Assert.Contains("REVERSE1", sample.ProteinsFound());
            Assert.True(File.Exists(sample.Output("pass0raw.csv")));
            Assert.True(File.Exists(sample.Output("Pass2MissedPrecursors.csv")));
        }

        [Fact]
        public void HelpAndBadArgumentsPrintTheUsageAndFail()
        {
            var error = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                Assert.NotEqual(0, Program.Main(new[] { "-help" }));
                Assert.NotEqual(0, Program.Main(new[] { "-pep3DFileName", "missing.bin", "-unknown" }));
                Assert.NotEqual(0, Program.Main(new[] { "-searchAdducts", "2", "-adducts", "Na", "-responseFactor", "x" }));
            }
            finally
            {
                Console.SetError(error);
            }
            var text = captured.ToString();
            Assert.Contains("Usage:", text);
            Assert.Contains("Unrecognized argument: -unknown", text);
            Assert.Contains("Missing required argument -paraXMLFileName", text);
            Assert.Contains("-searchAdducts takes 0 or 1, not 2", text);
            Assert.Contains("-adducts takes <name>:<mass>, not Na", text);
            Assert.Contains("-responseFactor takes a positive number, not x", text);
        }
    }
}
