using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MsmsImportExport;
using Nonlinear.Lcms.Search;
using Nonlinear.Rothbury.Core;
using TorneVex.BinaryFormat;

namespace SyreVik
{
    /// <summary>
    /// Reads the hits of one run's Ion Accounting results (the RESULT element of
    /// &lt;run&gt;_IA_workflow.xml): each protein of each HIT, and each peptide matched to it with its
    /// precursor and fragments. The charge and drift of the precursors and fragments come from the
    /// run's Peptide3D output, looked up by the LE and HE AMRT IDs; the database name from the
    /// parameters file the search was run with.
    /// </summary>
    public class IonAccountingXmlReader
    {
        private const string WorkflowFileSuffix = "_IA_workflow.xml";
        private readonly string runName;
        private readonly XElement result;
        private readonly string database;
        private readonly Peptide3DAmrtReader amrtReader;

        private IonAccountingXmlReader(string runName, XElement result, string database, Peptide3DAmrtReader amrtReader)
        {
            this.runName = runName;
            this.result = result;
            this.database = database;
            this.amrtReader = amrtReader;
        }

        /// <summary>
        /// A null parameters stream leaves the database unnamed; a null Peptide3D stream takes the
        /// charges (rounded averages) and drift from the results file. The Peptide3D stream is read
        /// by ReadHits, so it must stay open until then.
        /// </summary>
        public static IonAccountingXmlReader Load(string runName, Stream resultsXml, Stream parametersXml, Stream peptide3DOutput)
        {
            string database = parametersXml == null
                ? null
                : LoadRoot(parametersXml).Descendants("SEARCH_DATABASE").Select(element => (string)element.Attribute("NAME")).FirstOrDefault();
            return new IonAccountingXmlReader(runName, LoadRoot(resultsXml), database,
                peptide3DOutput == null ? null : Peptide3DAmrtReader.Initialise(new BinaryFileReader(peptide3DOutput)));
        }

        /// <summary>
        /// Reads a results file found on disk: the run is named by the file, and its Peptide3D
        /// output is read from the same folder when it is there.
        /// </summary>
        public static void ReadHits(string filename, ISearchResultsBuilder builder)
        {
            string fileName = Path.GetFileName(filename);
            string run = fileName.Substring(0, fileName.Length - WorkflowFileSuffix.Length);
            IFileInfo peptide3DOutput = new MseDataProcessingFiles(new DiskDirectoryInfo(Path.GetDirectoryName(Path.GetFullPath(filename))), run).Peptide3DOutput;
            using (var resultsStream = File.OpenRead(filename))
            using (var peptide3DStream = peptide3DOutput.Exists ? peptide3DOutput.OpenRead() : null)
            {
                Load(run, resultsStream, null, peptide3DStream).ReadHits(builder);
            }
        }

        /// <summary>
        /// Each protein is added once per HIT it stands in; a peptide matched to several proteins is
        /// added once, with all their accessions.
        /// </summary>
        public void ReadHits(ISearchResultsBuilder builder)
        {
            var peptides = result.Elements("PEPTIDE").ToDictionary(element => (string)element.Attribute("ID"));
            var queryMasses = result.Elements("QUERY_MASS").ToDictionary(element => (string)element.Attribute("ID"));
            var products = result.Elements("PRODUCT").ToDictionary(element => (string)element.Attribute("ID"));
            var matchedPeptides = new List<SearchResultPeptide>();
            var matchedPeptidesById = new Dictionary<string, SearchResultPeptide>();

            foreach (XElement protein in result.Elements("HIT").Elements("PROTEIN"))
            {
                string accession = ((string)protein.Element("ACCESSION")).UnescapeDataString();
                builder.AddProtein(new SearchResultProtein
                {
                    Accession = accession,
                    Description = ((string)protein.Element("DESCRIPTION")).UnescapeDataString(),
                    Database = database,
                    Score = (double)protein.Attribute("SCORE")
                });

                foreach (XElement sequenceMatch in protein.Elements("SEQUENCE_MATCH"))
                {
                    string id = (string)sequenceMatch.Attribute("ID");
                    SearchResultPeptide peptide;
                    if (!matchedPeptidesById.TryGetValue(id, out peptide))
                    {
                        peptide = Peptide(peptides[id], queryMasses[id],
                            sequenceMatch.Elements("FRAGMENT_ION").SelectMany(ions => ((string)ions.Attribute("IDS")).Split(','))
                                .Select(productId => Fragment(products[productId.Trim()])));
                        matchedPeptidesById.Add(id, peptide);
                        matchedPeptides.Add(peptide);
                    }
                    peptide.ProteinAccessions.Add(accession);
                }
            }

            foreach (SearchResultPeptide peptide in matchedPeptides)
            {
                builder.AddPeptide(peptide);
            }
        }

        private SearchResultPeptide Peptide(XElement peptide, XElement queryMass, IEnumerable<SearchResultFragment> fragments)
        {
            Amrt? precursor = amrtReader?.Read((int)queryMass.Attribute("LE_ID"), true);
            int charge = Charge(precursor, queryMass);
            return new SearchResultPeptide
            {
                Run = runName,
                Sequence = (string)peptide.Attribute("SEQUENCE"),
                Modifications = peptide.Elements("MATCH_MODIFIER")
                    .Select(modifier => new SearchResultModification { Name = (string)modifier.Attribute("NAME"), Position = (int)modifier.Attribute("POS") })
                    .ToList(),
                Score = (double)queryMass.Element("MASS_MATCH").Attribute("SCORE"),
                ProteinAccessions = new List<string>(),
                Mz = MassCharge.FromMHPlus((double)queryMass.Attribute("MASS"), charge).MZ,
                Charge = charge,
                RetentionTime = TimeSpan.FromMinutes((double)queryMass.Attribute("RETENTION_TIME")),
                Drift = precursor?.MostIntenseIonDriftTime ?? (double?)queryMass.Attribute("DRIFT") ?? -1,
                Intensity = (double)queryMass.Attribute("INTENSITY"),
                Fragments = fragments.ToList()
            };
        }

        private SearchResultFragment Fragment(XElement product)
        {
            int charge = Charge(amrtReader?.Read((int)product.Attribute("HE_EMRT_ID"), false), product);
            return new SearchResultFragment
            {
                IonType = (string)product.Attribute("BY_TYPE"),
                Position = (int)product.Attribute("BY_INDEX"),
                Mz = MassCharge.FromMHPlus((double)product.Attribute("MASS"), charge).MZ,
                Charge = charge,
                Intensity = (double)product.Attribute("INTENSITY")
            };
        }

        /// <summary>
        /// The results file holds the average charge of an ion's clusters (1.77, say); the charge of
        /// its most intense cluster is in the Peptide3D output.
        /// </summary>
        private static int Charge(Amrt? amrt, XElement element)
        {
            return amrt?.MostIntenseIonCharge ?? Math.Max(1, (int)Math.Round((double)element.Attribute("CHARGE")));
        }

        /// <summary>
        /// IADBs writes its files as fragments after a hand-written declaration, so the first
        /// element is read as the document and anything after it is left.
        /// </summary>
        private static XElement LoadRoot(Stream stream)
        {
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return XDocument.Load(new EmbeddedXmlReader(reader)).Root;
            }
        }
    }
}
