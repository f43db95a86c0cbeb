using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BinaryFormat;
using Talrelor.Schema;
using Xunit;

// IADBs keeps its registries in static members, one search per process, so the tests that run
// its Main take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IADBs.Tests
{
    /// <summary>
    /// Writes a small search: a FASTA file, the Peptide3D output of its tryptic peptides (one
    /// precursor per peptide with its b and y ions as products, binary and XML) and a params file.
    /// </summary>
    public class SearchSample
    {
        public const string Alpha = "MGLSDGEWQQVLNVWGKVEADIAGHGQEVLIRLFTGHPETLEKFDKFK";
        public const string Beta = "MQIFVKTLTGKTITLEVEPSDTIENVKAKIQDKEGIPPDQQRLIFAGKQLEDGR";
        public const string Delta = "GDVEKGKKIFVQKCAQCHTVEKGGKHKTGPNLHGLFGRKTGQAPGFSYTDANKNKGITWGEETLMEYLENPK";
        public const string Absent = "MSTNPKPQRKTKRNTNRRPQDVKFPGGGQIVGGVYLLPRRGPRLGVRATRKTSER";
        /// <summary>A homolog made only of Alpha peptides.</summary>
        public const string AlphaPart = "GLSDGEWQQVLNVWGKVEADIAGHGQEVLIR";

        private static readonly Dictionary<char, double> Residue = new Dictionary<char, double>
        {
            { 'G', 57.021464 }, { 'A', 71.037114 }, { 'S', 87.032028 }, { 'P', 97.052764 }, { 'V', 99.068414 },
            { 'T', 101.047679 }, { 'C', 103.009185 }, { 'L', 113.084064 }, { 'I', 113.084064 }, { 'N', 114.042927 },
            { 'D', 115.026943 }, { 'Q', 128.058578 }, { 'K', 128.094963 }, { 'E', 129.042593 }, { 'M', 131.040485 },
            { 'H', 137.058912 }, { 'F', 147.068414 }, { 'R', 156.101111 }, { 'Y', 163.06332 }, { 'W', 186.079313 }
        };
        private const double Proton = 1.007276;
        private const double Water = 18.010565;

        public string Dir;
        public string Fasta;
        public string Params;
        public string Binary;
        public string Xml;

        /// <summary>
        /// Peptides of the spectrum; the cysteines of CAQCHTVEK carry carbamidomethyl and the
        /// methionine of GITWGEETLMEYLENPK is oxidised.
        /// </summary>
        public static IEnumerable<string> Peptides(bool withBeta = true)
        {
            var peptides = new List<string> { "GLSDGEWQQVLNVWGK", "VEADIAGHGQEVLIR", "LFTGHPETLEK", "IFVQK", "TGPNLHGLFGR", "CAQCHTVEK", "GITWGEETLMEYLENPK" };
            if (withBeta)
            {
                peptides.AddRange(new[] { "TITLEVEPSDTIENVK", "EGIPPDQQR", "LIFAGK", "QLEDGR" });
            }
            return peptides;
        }

        private static double[] ResidueMasses(string peptide)
        {
            var masses = peptide.Select(c => Residue[c]).ToArray();
            for (int i = 0; i < peptide.Length; i++)
            {
                if (peptide[i] == 'C') masses[i] += 57.021464;
                if (peptide == "GITWGEETLMEYLENPK" && peptide[i] == 'M') masses[i] += 15.994915;
            }
            return masses;
        }

        public static double MHPlus(string peptide)
        {
            return ResidueMasses(peptide).Sum() + Water + Proton;
        }

        /// <summary>
        /// The retention time of a peptide of the spectrum.
        /// </summary>
        public static float RetT(string peptide)
        {
            return 1.0f + 0.3f * Peptides().ToList().IndexOf(peptide);
        }

        /// <summary>
        /// The b and y ions of a peptide of the spectrum.
        /// </summary>
        public static double[] FragmentIons(string peptide)
        {
            var masses = ResidueMasses(peptide);
            return Enumerable.Range(1, peptide.Length - 1).SelectMany(i => new[]
                { masses.Take(i).Sum() + Proton, masses.Skip(peptide.Length - i).Sum() + Water + Proton }).ToArray();
        }

        /// <param name="precursorPpm">error added to every precursor mass</param>
        /// <param name="maxFragments">b and y ions kept per peptide</param>
        /// <param name="betaOnly">when set, the two options apply only to the Beta peptides</param>
        /// <param name="extraPrecursors">more precursors: MH+, retention time and the MH+ of their products</param>
        public SearchSample(string name, double precursorPpm = 0, int maxFragments = 100, bool betaOnly = false,
            string extraProteins = "", string iaParams = "", bool withBetaProtein = true,
            IEnumerable<Tuple<double, float, double[]>> extraPrecursors = null, int falsePositiveRate = 4)
        {
            Dir = Path.Combine(Path.GetTempPath(), "iadbs_tests", name);
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
            Fasta = Path.Combine(Dir, "db.fasta");
            File.WriteAllText(Fasta, ">ALPHA Alpha protein\n" + Alpha + (withBetaProtein ? "\n>BETA Beta protein\n" + Beta : "") + "\n>DELTA Delta protein\n" + Delta +
                "\n>ABSENT Absent protein\n" + Absent + "\n" + extraProteins);
            Params = Path.Combine(Dir, "params.xml");
            File.WriteAllText(Params, ParamsText(iaParams, falsePositiveRate));

            var le = new List<AMRT>();
            var he = new List<AMRT>();
            var bins = new List<ProductSpectrum>();
            var betaPeptides = Peptides().Except(Peptides(false)).ToList();
            foreach (var peptide in Peptides())
            {
                bool changed = !betaOnly || betaPeptides.Contains(peptide);
                var masses = ResidueMasses(peptide);
                float rt = 1.0f + 0.3f * le.Count;
                double mh = MHPlus(peptide);
                le.Add(Amrt(le.Count, true, mh * (1 + (changed ? precursorPpm : 0) * 1e-6), rt, 20000f + 1000f * le.Count));
                var products = new List<int>();
                int keep = changed ? maxFragments : 100;
                for (int i = 1; i < peptide.Length && products.Count < keep; i++)
                {
                    double error = ((i % 3) - 1) * 2e-6;
                    he.Add(Amrt(he.Count, false, (masses.Take(i).Sum() + Proton) * (1 + error), rt, 3000f + 100f * i));
                    products.Add(he.Count - 1);
                    if (products.Count == keep) break;
                    he.Add(Amrt(he.Count, false, (masses.Skip(peptide.Length - i).Sum() + Water + Proton) * (1 - error), rt, 4000f + 100f * i));
                    products.Add(he.Count - 1);
                }
                bins.Add(new ProductSpectrum { precursorAmrtID = le.Count - 1, productIDs = products.ToArray() });
            }
            foreach (var extra in extraPrecursors ?? new Tuple<double, float, double[]>[0])
            {
                le.Add(Amrt(le.Count, true, extra.Item1, extra.Item2, 20000f + 1000f * le.Count));
                var products = extra.Item3.Select((mh, i) => Amrt(he.Count + i, false, mh, extra.Item2, 3000f + 100f * i)).ToList();
                he.AddRange(products);
                bins.Add(new ProductSpectrum { precursorAmrtID = le.Count - 1, productIDs = products.Select(a => a.amrtID).ToArray() });
            }
            WriteBinary(le, he, bins);
            WriteXml(le, he, bins);
        }

        private static AMRT Amrt(int id, bool precursor, double mh, float rt, float counts)
        {
            return new AMRT
            {
                amrtID = id, isPrecursor = precursor, mhPlus = mh, aveCharge = 1, fidCharge = 1, counts = counts, response = counts,
                rt = rt, fwhm = 0.1f, liftOffRT = rt - 0.1f, inflectionUpRT = rt - 0.05f, inflectionDownRT = rt + 0.05f,
                touchdownRT = rt + 0.1f, sigmaAMU = 0.002
            };
        }

        private void WriteBinary(List<AMRT> le, List<AMRT> he, List<ProductSpectrum> bins)
        {
            Binary = Path.Combine(Dir, "run_Pep3D_Spectrum.bin");
            var schema = new DbSchema("Spectrum", 1, 0);
            schema.AddTableSchema(typeof(AMRT));
            schema.AddTableSchema(typeof(ProductSpectrum));
            schema.AddTableSchema(typeof(ProcessingProgram));
            using (var writer = new BinaryFileWriter(Binary, schema))
            {
                var program = new ProcessingProgram { ProcessorID = Guid.NewGuid(), program = "Peptide3D", version = "1", cmdline = "", overrideCmdline = "" };
                writer.AddTable<ProcessingProgram>(new[] { program.ToBinary() }, 1);
                writer.AddFixedTable(le.Concat(he), (uint)(le.Count + he.Count));
                writer.AddTable<ProductSpectrum>(bins.Select(b => b.ToBinary()), (uint)bins.Count);
            }
        }

        private void WriteXml(List<AMRT> le, List<AMRT> he, List<ProductSpectrum> bins)
        {
            Xml = Path.Combine(Dir, "xml", "run_Pep3D_Spectrum.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(Xml));
            var inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder("<?xml version=\"1.0\"?>\n<MASS_SPECTRUM>\n");
            string fields = string.Join("", new[] { "Mass", "Intensity", "MassSD", "IntensitySD", "{0}", "AverageCharge", "Z", "RT", "RTSD", "FWHM" }
                .Select((f, i) => string.Format("<FIELD POSITION=\"{0}\" NAME=\"{1}\" />", i + 1, f)));
            sb.AppendFormat("<FORMAT FRAGMENTATION_LEVEL=\"0\">{0}</FORMAT>\n", string.Format(fields, "LE_ID"));
            sb.AppendFormat("<FORMAT FRAGMENTATION_LEVEL=\"1\">{0}</FORMAT>\n<MS>\n", string.Format(fields, "HE_ID"));
            foreach (var part in new[] { Tuple.Create("DATA", le), Tuple.Create("HE_DATA", he) })
            {
                sb.AppendFormat("<{0}>\n", part.Item1);
                foreach (var a in part.Item2)
                {
                    sb.AppendLine(string.Format(inv, "{0:F5} {1:F0} 0.001 10 {2} 1.00 1 {3:F4} 0.01 {4:F4}", a.mhPlus, a.counts, a.amrtID, a.rt, a.fwhm));
                }
                sb.AppendFormat("</{0}>\n", part.Item1);
            }
            sb.Append("<PRECURSOR_PRODUCT_BINS>\n");
            foreach (var bin in bins)
            {
                sb.AppendFormat("<PRECURSOR_BIN LE_ID=\"{0}\" HE_ID=\"{1}\" />\n", bin.precursorAmrtID, string.Join(",", bin.productIDs));
            }
            sb.Append("</PRECURSOR_PRODUCT_BINS>\n</MS>\n</MASS_SPECTRUM>\n");
            File.WriteAllText(Xml, sb.ToString());
        }

        private static string ParamsText(string iaParams, int falsePositiveRate)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<WORKFLOW_TEMPLATE TITLE=\"t\" WORKFLOW_TEMPLATE_ID=\"abc123\">" +
                "<PROTEINLYNX_QUERY TYPE=\"Databank-search\"><DATABANK_SEARCH_QUERY_PARAMETERS>" +
                "<SEARCH_DATABASE NAME=\"db\" /><SEARCH_TYPE NAME=\"Electrospray-Shotgun\" /><IA_PARAMS>" +
                "<FASTA_FORMAT VALUE=\"AUTO\" /><PRECURSOR_MHP_WINDOW_PPM VALUE=\"-1\" /><PRODUCT_MHP_WINDOW_PPM VALUE=\"-1\" />" +
                "<NUM_BY_MATCH_FOR_PEPTIDE_MINIMUM VALUE=\"3\" /><NUM_BY_MATCH_FOR_PROTEIN_MINIMUM VALUE=\"7\" />" +
                "<NUM_PEPTIDE_FOR_PROTEIN_MINIMUM VALUE=\"1\" /><PROTEIN_MASS_MAXIMUM_AMU VALUE=\"250000\" />" +
                "<FALSE_POSITIVE_RATE VALUE=\"" + falsePositiveRate + "\" /><DIGESTS><ANALYSIS_DIGESTOR MISSED_CLEAVAGES=\"1\">" +
                "<AMINO_ACID_SEQUENCE_DIGESTOR NAME=\"Trypsin\" /></ANALYSIS_DIGESTOR></DIGESTS>" + iaParams +
                "</IA_PARAMS></DATABANK_SEARCH_QUERY_PARAMETERS></PROTEINLYNX_QUERY></WORKFLOW_TEMPLATE>";
        }

        /// <summary>
        /// Runs IADBs.exe's Main with the plug-in's switches and returns its exit code.
        /// </summary>
        public int Run(string spectrum, string writeBinary = "0", string outDir = "out", params string[] options)
        {
            OutDir = Path.Combine(Dir, outDir);
            var args = new[] { "-paraXMLFileName", Params, "-pep3DFileName", spectrum, "-proteinFASTAFileName", Fasta,
                "-outPutDirName", OutDir, "-outputUserDirName", OutDir, "-WriteBinary", writeBinary, "-WriteXML", "1" };
            return Program.Main(args.Concat(options).ToArray());
        }

        public string OutDir;

        public string Output(string suffix)
        {
            return Path.Combine(OutDir, "run" + suffix);
        }

        /// <summary>
        /// Entries of the proteins in _IA_final_protein.csv.
        /// </summary>
        public string[] ProteinsFound()
        {
            return File.ReadAllLines(Output("_IA_final_protein.csv")).Skip(1).Select(l => l.Split(',')[1].Trim('"')).ToArray();
        }
    }

    internal static class Program
    {
        public static int Main(string[] args)
        {
            var main = typeof(Talrelor.IADBs.InputParams).Assembly.EntryPoint;
            return (int)main.Invoke(null, new object[] { args });
        }
    }
}
