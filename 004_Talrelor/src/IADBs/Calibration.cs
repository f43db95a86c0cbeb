/*
 * Builds retention-time, mass and fragmentation calibration models from peptide matches, and a
 * drift model when mobility data is present, then writes them to and reads them from XML.
 * Calibrate takes the search results, keeps only high-scoring matches, and feeds that same list to
 * the RT, fragmentation and mass models. The drift model is fed separately from every matched
 * regular-database peptide. Save nests the three non-drift models under one Calibration root, and
 * Load sends each known child element back to its model. MatchesFromFile builds the same three
 * models from a GoodMatches XML file, rebuilding match objects from attributes.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;

namespace Talrelor.IADBs
{
    public class Calibration
    {
        private FragmentationModel _fragModel;
        private RTModel _rtModel;
        /// <summary>
        /// Copied from the processing parameters; only Calibrate reads it, to decide whether the
        /// drift model gets built.
        /// </summary>
        private bool _hasMobilityData;
        private MassCalibration _massCal;
        private DriftModel _driftModel;

        /// <summary>
        /// Kept so ReadMatch can turn a ProteinKey attribute into a peptide sequence by indexing
        /// this list.
        /// </summary>
        readonly private List<ProteinData> _proteins;

        /// <summary>
        /// Counts the total number of good matches found which is then go through
        /// the selection process which is also counted and this number provides a count
        /// of the total good matches which were filtered.
        /// </summary>
        int _numInputMatches = 0;

        /// <summary>
        /// Every model except drift is built from the protein list here. The drift model starts
        /// empty and is only filled by Calibrate when mobility data is on.
        /// </summary>
        public Calibration(bool bIsEnriched, List<ProteinData> proteins, InputParams.ProcessingParameters processinParams)
        {
            _massCal = new MassCalibration(proteins);
            _fragModel = new FragmentationModel(proteins);
            _rtModel = new RTModel(bIsEnriched,proteins, processinParams.ChromFWHMMin);
            if(processinParams.UseOldRTModel)
                _rtModel.SetStrategy(RTModel.Strategy.AdditiveLinear);
            _hasMobilityData = processinParams.HasMobilityData;
            _proteins = proteins;

            _driftModel = new DriftModel();
        }
        public void Calibrate(List<ProteinMatched> allMatches, Peptide.FragLimits limits, int maxFragLength)
        {
            #region Select Great Matches
            // Select only good matches to use for calibration
            List<PepPrecursorProductMatch> goodMatches = new List<PepPrecursorProductMatch>();
            // The count taken next is after the 5000 cap, so it can never exceed 5000.
            GetGoodMatches(allMatches, goodMatches);
            _numInputMatches = goodMatches.Count;
            #endregion

            _rtModel.CreateModel(goodMatches);
            _fragModel.CreateModel(goodMatches, limits, maxFragLength);
            _massCal.CreateModel(goodMatches);

            // Unlike the good matches, this keeps every Matched regular-database peptide
            // regardless of match type or score. The query is lazy and is only run by ToList when
            // mobility data is present.
            var allMatchedPeps = allMatches.SelectMany(protMatch => protMatch.matches, (protMatch, match) => new { protMatch, match })
                .Where(a => a.match.Status == PepPrecursorProductMatch.State.Matched
                    && a.match.pepData.sequence.Protein.Type == ProteinData.DBType.Regular).Select(a => a.match);

            if (_hasMobilityData)
                // calibrate the im model with the matched peptides
                _driftModel.CreateModel(allMatchedPeps.ToList());
        }

        /// <summary>
        /// Keeps matches that are Matched, of type PepFrag1, from a regular database and scoring
        /// strictly above 75, then takes the 5000 best. For example, 7000 qualifying matches yield
        /// the top 5000, and a score of exactly 75 is dropped. Results are appended, not replacing
        /// what the list already holds.
        /// </summary>
        private void GetGoodMatches(List<ProteinMatched> allMatches, List<PepPrecursorProductMatch> goodMatches)
        {
            // Select only good matches to use for calibration
            var goodMatchesAux = allMatches.SelectMany(protMatch => protMatch.matches, (protMatch, match) => new { protMatch, match })
                .Where(a => a.match.Status == PepPrecursorProductMatch.State.Matched && a.match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag1
                && a.match.pepData.sequence.Protein.Type == ProteinData.DBType.Regular
                && a.match.statistics.pepBinomialScore > 75)
                .Select(a => a.match);

            // OrderByDescending is a stable sort, so matches with equal scores keep their input
            // order when the cap cuts between them.
            var orderedMatchResults = goodMatchesAux.OrderByDescending(match => match.statistics.pepBinomialScore);
            int maxResults = 5000;

            // pre-allocate list size to speed things up
            goodMatches.Capacity = maxResults;

            // Just take the top N ordered matches
            goodMatches.AddRange(orderedMatchResults.Take(maxResults));
        }

        public MassCalibration MassCal { get { return _massCal; } }
        public FragmentationModel FragModel { get { return _fragModel; } }
        public RTModel RtModel { get { return _rtModel; } }

        public DriftModel DriftModel { get { return _driftModel; } }

        /// <summary>
        /// Only the RT, mass and fragmentation models are written. The drift model is not stored,
        /// so Load never changes it. When given a TextWriter, XmlWriter uses that writer's
        /// encoding.
        /// </summary>
        public void Save(string filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.Default;
            using (StreamWriter writer = new StreamWriter(filename, false, Encoding.Default))
            using (XmlWriter xmlWrite = XmlWriter.Create(writer, settings))
            {
                xmlWrite.WriteStartDocument();
                xmlWrite.WriteStartElement("Calibration");

                _rtModel.Save(xmlWrite);
                _massCal.Save(xmlWrite);
                _fragModel.Save(xmlWrite);

                xmlWrite.WriteEndElement();
                xmlWrite.WriteEndDocument();
            }

        }

        /// <summary>
        /// A missing file returns silently and leaves the current models unchanged.
        /// </summary>
        public void Load(string filename)
        {
            if (!File.Exists(filename))
                return;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = false;

            using (XmlReader xmlReader = XmlReader.Create(filename, settings))
            {
                // Scans forward to the Calibration element and steps inside it. If there is none,
                // the reader reaches EOF and the second loop does nothing.
                xmlReader.MoveToContent();

                // Move to the calibration element
                while (!xmlReader.EOF)
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "Calibration")
                    {
                        // Read inside the element
                        xmlReader.Read();
                        break;
                    }
                    xmlReader.Read();
                }

                // Now look for calibration elements
                while (!xmlReader.EOF)
                {
                    // No Read follows the three known cases, so each model's Load must move the
                    // reader past its own element or this loop would not advance. Unknown elements
                    // are skipped whole. Other nodes, including whitespace kept because
                    // IgnoreWhitespace is false, advance one at a time until EOF.
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        switch (xmlReader.LocalName)
                        {
                            case "RTModel":
                                _rtModel.Load(xmlReader);
                                break;
                            case "MassCal":
                                _massCal.Load(xmlReader);
                                break;
                            case "FragmentationModel":
                                _fragModel.Load(xmlReader);
                                break;
                            default:
                                xmlReader.Skip();
                                break;
                        }
                        
                    }
                    else
                        xmlReader.Read();
                }
            }
        }

        /// <summary>
        /// Reads a match from the xml file.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="goodMatches"></param>
        private void ReadMatch(XmlReader reader, List<PepPrecursorProductMatch> goodMatches)
        {
            // Read match attributes
            var protKey = reader.GetAttribute("ProteinKey");
            // Failed or missing parses leave 0 without any error, so a missing ProteinKey picks
            // the first protein. The number overloads parse with the current culture.
            int.TryParse(protKey, out int proteinKey);

            var start = reader.GetAttribute("SeqStart");
            int.TryParse(start, out int seqStart);

            var length = reader.GetAttribute("SeqLength");
            int.TryParse(length, out int seqLength);

            var mass = reader.GetAttribute("PepMass");
            double.TryParse(mass, out double pepMass);

            var preInd = reader.GetAttribute("PrecursorIndex");
            int.TryParse(preInd, out int precursorIndex);

            var binomScore = reader.GetAttribute("PepBinomialScore");
            float.TryParse(binomScore, out float pepBinomialScore);

            var prodSum = reader.GetAttribute("ProdIntenSum");
            int.TryParse(prodSum, out int prodIntenSum);

            // The rebuilt match is marked Matched and PepFrag1 with no modifications, the same
            // shape GetGoodMatches selects from live results.
            PepPrecursorProductMatch match = new PepPrecursorProductMatch();

            match.Status = PepPrecursorProductMatch.State.Matched;
            match.pepMatchType = PepPrecursorProductMatch.MatchType.PepFrag1;
            match.pepData = new PepPrecursorProductMatch.PepDescription();
            match.pepData.Mass = pepMass;
            // A proteinKey outside the list range throws ArgumentOutOfRangeException.
            match.pepData.sequence = _proteins[proteinKey].GetPepSequence(seqStart, seqLength);
            match.pepData.Modifications = new List<Modification>();

            match.statistics = new PepPrecursorProductMatch.MatchStatistics();
            match.statistics.prodIntensitySum = prodIntenSum;
            match.statistics.pepBinomialScore = pepBinomialScore;

            // The match is added before its products are read; ReadProduct appends to this same
            // object afterward.
            goodMatches.Add(match);

            // An empty element has no children or end tag, so one Read moves past it.
            if (reader.IsEmptyElement)
            {
                // Jumps over the empty element read
                reader.Read();
                return;
            }

            // Saved so the loop below stops at this element's own end tag.
            string matchName = reader.LocalName;

            // move to next node
            reader.Read();

            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == matchName)
                {
                    // move past this node
                    reader.Read();
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "Product":
                            // ReadProduct only reads attributes and does not move the reader, so
                            // this Read steps past the Product start tag. Any child elements are
                            // then skipped by the default case.
                            ReadProduct(reader, match);
                            reader.Read();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }

                }
                else
                    reader.Read();
            }
        }
        /// <summary>
        /// Reads a product node from the xml. Products are the fragment ion matches to a given peptide.
        /// They are supposed to all be within the node defined by ending with the avoid "match" node 
        /// above.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="match"></param>
        private void ReadProduct(XmlReader reader, PepPrecursorProductMatch match)
        {
            // Only "b" becomes a B fragment; any other value, or a missing attribute, becomes Y.
            var fragType = reader.GetAttribute("FragType");
            var pos = reader.GetAttribute("Position");
            int.TryParse(pos, out int position);

            var loss = reader.GetAttribute("LossType");
            int.TryParse(loss, out int lossType);

            var fragMass = reader.GetAttribute("FragMass");
            double.TryParse(fragMass, out double mass);

            PepPrecursorProductMatch.ProductMatch prod = new PepPrecursorProductMatch.ProductMatch();

            prod.Status = PepPrecursorProductMatch.State.Matched;

            prod.fragment = new Fragment();
            prod.fragment.Mass = mass;
            // The cast wraps values outside the ushort range; for example, -1 becomes 65535.
            prod.fragment.position = (ushort)position;
            prod.fragment.Kind = (fragType == "b") ? Fragment.Type.B : Fragment.Type.Y;
            // The byte cast keeps only the low 8 bits, so 257 becomes loss type 1.
            prod.fragment.Loss = (Neutral.LossType)(byte)lossType;

            match.products.Add(prod);

        }
        /// <summary>
        /// Reads a file with good matches and returns all those matches as a list of objects.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="goodMatches"></param>
        private void ReadMatches(string filename, List<PepPrecursorProductMatch> goodMatches)
        {
            // The list is cleared first so it holds only what this file supplies; a missing file
            // leaves it empty.
            goodMatches.Clear();

            if (!File.Exists(filename))
                return;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = false;

            using (XmlReader xmlReader = XmlReader.Create(filename, settings))
            {
                xmlReader.MoveToContent();

                // Move to the good matches element
                while (!xmlReader.EOF)
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "GoodMatches")
                    {
                        // Read inside the element
                        xmlReader.Read();
                        break;
                    }
                    xmlReader.Read();
                }

                // Now look for match elements
                while (!xmlReader.EOF)
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        switch (xmlReader.LocalName)
                        {
                            // ReadMatch moves the reader past the whole Match element itself, so
                            // no Read is needed here.
                            case "Match":
                                ReadMatch(xmlReader, goodMatches);
                                break;
                            default:
                                xmlReader.Skip();
                                break;
                        }

                    }
                    else
                        xmlReader.Read();
                }
            }

        }

        /// <summary>
        /// No score filter or 5000 cap is applied here, so the count is every Match element read.
        /// Fragment limits are fixed at start 3 and end -1 on both termini, with a max fragment
        /// length of 60. The drift model is not built on this path.
        /// </summary>
        public void MatchesFromFile(string filename)
        {
            // Select only good matches to use for calibration
            List<PepPrecursorProductMatch> goodMatches = new List<PepPrecursorProductMatch>();
            ReadMatches(filename, goodMatches);

            _numInputMatches = goodMatches.Count;

            _rtModel.CreateModel(goodMatches);
            _fragModel.CreateModel(goodMatches, 
                new Peptide.FragLimits() { cTermFragStart = 3, cTermFragEnd = -1, nTermFragStart = 3, nTermFragEnd = -1 }, 60);
            _massCal.CreateModel(goodMatches);
        }
    }
}
