/*
 * Builds the run's settings from command-line switches, a workflow parameters XML, an optional
 * glycosylation XML and, for XML spectrum input, the spectrum file's PARAM header. The constructor
 * runs MapArgs to pair each switch with the next argument, then ParseCommandLine. That applies
 * search options, checks required switches and files, creates the output directories and reads the
 * XML files. Every problem is appended to one error buffer instead of being thrown.
 * ApplyAcquisitionParams turns ParamMap text into ProcessingParameters values; it is called here
 * for XML spectra and by the binary spectrum reader for binary ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Parses the command line and the WORKFLOW_TEMPLATE parameters file. Construction does all the
    /// work: afterwards IsValid and Errors tell the outcome.
    /// </summary>
    public class InputParams
    {
        /// <summary>
        /// Accepted switches, matched ignoring case; the spelling here becomes the argMap key, so
        /// later lookups must use exactly these spellings. Every switch takes a value, flags
        /// included.
        /// </summary>
        private static readonly string[] Switches =
        {
            "-paraXMLFileName", "-pep3DFileName", "-proteinFASTAFileName", "-outPutDirName",
            "-outputUserDirName", "-WriteBinary", "-WriteXML", "-searchAdducts", "-adducts", "-noAdductsAbovePrecursorZ",
            "-proteinForAbsQuan", "-proteinAmtForAbsQuan", "-responseFactor", "-includeOnlySILACPrecursorPairs",
            "-includeOnlySILACFragmentPairs", "-findInternalDiSulfides", "-disablePass2", "-disablePass3", "-saveDebug",
            "-outputDistractionProteins", "-useOldRTModel", "-glycosylationFileName"
        };

        /// <summary>
        /// One message per line; any text here makes IsValid false.
        /// </summary>
        private readonly StringBuilder _errors = new StringBuilder();
        /// <summary>
        /// Set by -help, -? or /?; it skips ParseCommandLine and makes IsValid false, so a help
        /// request never starts a search.
        /// </summary>
        private bool _bHelp;

        public InputParams(string[] args)
        {
            Progname = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The build time shown in the banner is the assembly file's last-write time.
            BuildDateTime = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
            // Arguments holding a space are quoted so the line can be shown as one string; e.g.
            // -outPutDirName and my out give -outPutDirName "my out".
            CommandLine = string.Join(" ", args.Select(a => a.IndexOf(' ') >= 0 ? "\"" + a + "\"" : a));
            OverrideCommandLine = string.Empty;
            Parameters = new ProcessingParameters();
            InputOutputParams = new InputOutputParameters();

            // Keys are the canonical names from Switches; a switch given twice keeps its last
            // value.
            var argMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            MapArgs(args, argMap);
            // A help request leaves all parameters at their defaults and adds no further errors.
            if (!_bHelp)
            {
                ParseCommandLine(argMap);
            }
        }

        public ProcessingParameters Parameters { get; private set; }
        public InputOutputParameters InputOutputParams { get; private set; }
        public string Progname { get; private set; }
        public string Version { get; private set; }
        public DateTime BuildDateTime { get; private set; }
        public string CommandLine { get; private set; }
        public string OverrideCommandLine { get; private set; }
        /// <summary>
        /// False on a help request or when any error was recorded.
        /// </summary>
        public bool IsValid { get { return !_bHelp && _errors.Length == 0; } }
        public string Errors { get { return _errors.ToString(); } }

        public void ProgBanner(TextWriter writer)
        {
            writer.WriteLine("{0} {1} ({2})", Progname, Version, BuildDateTime.ToString(CultureInfo.InvariantCulture));
        }

        public void Usage(TextWriter writer)
        {
            writer.WriteLine("Usage: {0} -paraXMLFileName <params.xml> -pep3DFileName <run>_Pep3D_Spectrum.bin|.xml", Progname);
            writer.WriteLine("       -proteinFASTAFileName <db.fasta> -outPutDirName <dir> [-outputUserDirName <dir>]");
            writer.WriteLine("       [-WriteBinary 0|1] [-WriteXML 0|1]");
            writer.WriteLine("       [-searchAdducts 0|1] [-adducts <name>:<mass>[,<name>:<mass>...]] [-noAdductsAbovePrecursorZ 0|1]");
            writer.WriteLine("       [-proteinForAbsQuan <header text>] [-proteinAmtForAbsQuan <fmol>] [-responseFactor <counts per fmol>]");
            writer.WriteLine("       [-includeOnlySILACPrecursorPairs 0|1] [-includeOnlySILACFragmentPairs 0|1] [-findInternalDiSulfides 0|1]");
            writer.WriteLine("       [-disablePass2 0|1] [-disablePass3 0|1] [-saveDebug 0|1] [-outputDistractionProteins 0|1]");
            writer.WriteLine("       [-useOldRTModel 0|1] [-glycosylationFileName <GLYCOSYLATION_MODIFIERS.xml>]");
            writer.WriteLine("       The glycosylation file's N-LINKED entry turns on the N-linked search, its O-LINKED entry the O-linked one.");
        }

        public void LogParameters(TextWriter writer)
        {
            var io = InputOutputParams;
            writer.WriteLine("Parameters file:    {0}", io.ParamsFile);
            writer.WriteLine("Spectrum file:      {0}", io.SpectrumFile);
            writer.WriteLine("Protein database:   {0}", io.ProteinReaderParams.ProteinFastAFile);
            writer.WriteLine("Output directory:   {0}", io.OutputDir);
            writer.WriteLine("Precursor window:   {0} ppm", Parameters.PrecMuWindowPPM);
            writer.WriteLine("Product window:     {0} ppm", Parameters.ProdMuWindowPPM);
            writer.WriteLine("Protein FDR:        {0} %", Parameters.ProtFalsePositiveRateMax);
        }

        /// <summary>
        /// Each recognised switch consumes the next argument as its value, whatever it looks like.
        /// E.g. -WriteXML -saveDebug 1 gives -WriteXML the value -saveDebug, and the lone 1 is then
        /// reported as unrecognised.
        /// </summary>
        private void MapArgs(string[] args, Dictionary<string, string> argMap)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (string.Equals(arg, "-help", StringComparison.OrdinalIgnoreCase) || arg == "-?" || arg == "/?")
                {
                    _bHelp = true;
                    continue;
                }
                string name = Switches.FirstOrDefault(s => string.Equals(s, arg, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    _errors.AppendLine("Unrecognized argument: " + arg);
                    continue;
                }
                // A switch at the very end has no value; it is reported and not stored.
                if (i + 1 >= args.Length)
                {
                    _errors.AppendLine("Missing value for " + arg);
                    continue;
                }
                // The pre-increment skips the value so the loop resumes at the next switch.
                argMap[name] = args[++i];
            }
        }

        private void ParseCommandLine(Dictionary<string, string> argMap)
        {
            var io = InputOutputParams;
            string value;
            // Runs first, so a bad flag or number also stops the required-argument and file checks
            // below.
            ParseSearchOptions(argMap);
            foreach (var required in new[] { "-paraXMLFileName", "-pep3DFileName", "-proteinFASTAFileName", "-outPutDirName" })
            {
                if (!argMap.ContainsKey(required))
                {
                    _errors.AppendLine("Missing required argument " + required);
                }
            }
            // Any error so far stops here, before files are touched or directories created.
            if (_errors.Length > 0)
            {
                return;
            }

            io.ParamsFile = argMap["-paraXMLFileName"];
            io.SpectrumFile = argMap["-pep3DFileName"];
            io.ProteinReaderParams.ProteinFastAFile = argMap["-proteinFASTAFileName"];
            io.OutputDir = argMap["-outPutDirName"];
            // When no user directory is given, user output goes to OutputDir and
            // IsUserOutputEnabled stays false.
            io.UserOutputDir = argMap.TryGetValue("-outputUserDirName", out value) ? value : string.Empty;
            io.IsUserOutputEnabled = !string.IsNullOrEmpty(io.UserOutputDir);
            if (!io.IsUserOutputEnabled)
            {
                io.UserOutputDir = io.OutputDir;
            }
            // Off unless the switch is exactly 1.
            io.WriteBinary = argMap.TryGetValue("-WriteBinary", out value) && ParseFlag("-WriteBinary", value);
            // On unless the switch is given with a value other than 1; 0 turns it off, and any
            // other value turns it off and records an error.
            io.WriteXML = !argMap.TryGetValue("-WriteXML", out value) || ParseFlag("-WriteXML", value);
            // Any extension other than .xml, including none, is treated as the binary format.
            io.IsBinary = !string.Equals(Path.GetExtension(io.SpectrumFile), ".xml", StringComparison.OrdinalIgnoreCase);
            // E.g. run42_Pep3D_Spectrum.bin gives run42; RawFile takes the same name.
            io.Basefile = BaseName(io.SpectrumFile);
            io.RawFile = io.Basefile;

            string glycosylationFile;
            argMap.TryGetValue("-glycosylationFileName", out glycosylationFile);
            // The glycosylation file is checked only when its switch was given.
            foreach (var file in new[] { io.ParamsFile, io.SpectrumFile, io.ProteinReaderParams.ProteinFastAFile, glycosylationFile }.Where(file => file != null))
            {
                if (!File.Exists(file))
                {
                    _errors.AppendLine("File not found: " + file);
                }
            }
            if (_errors.Length > 0)
            {
                return;
            }
            // Exceptions from creating directories or reading the XML files become error messages;
            // the steps after a failing one are skipped.
            try
            {
                Directory.CreateDirectory(io.OutputDir);
                Directory.CreateDirectory(io.UserOutputDir);
                ReadParamsFile(io.ParamsFile);
                if (glycosylationFile != null)
                {
                    ReadGlycosylationFile(glycosylationFile);
                }
                // Binary spectra get their acquisition values later, when the binary reader
                // applies them.
                if (!io.IsBinary)
                {
                    ReadSpectrumParams(io.SpectrumFile);
                }
            }
            catch (Exception e)
            {
                _errors.AppendLine(e.Message);
            }
        }

        /// <summary>
        /// The search settings of the command line; each one not given keeps its default.
        /// </summary>
        private void ParseSearchOptions(Dictionary<string, string> argMap)
        {
            var p = Parameters;
            var io = InputOutputParams;
            string value;
            // A switch that is absent keeps the current default; a present one must be 0 or 1.
            Func<string, bool, bool> flag = (name, current) => argMap.TryGetValue(name, out value) ? ParseFlag(name, value) : current;
            p.SearchAdducts = flag("-searchAdducts", p.SearchAdducts);
            p.NoAdductsAbovePrecursorZ = flag("-noAdductsAbovePrecursorZ", p.NoAdductsAbovePrecursorZ);
            p.IncludeOnlySILACPrecursorPairs = flag("-includeOnlySILACPrecursorPairs", p.IncludeOnlySILACPrecursorPairs);
            p.IncludeOnlySILACFragmentPairs = flag("-includeOnlySILACFragmentPairs", p.IncludeOnlySILACFragmentPairs);
            p.FindInternalDiSulfides = flag("-findInternalDiSulfides", p.FindInternalDiSulfides);
            p.DisablePass2 = flag("-disablePass2", p.DisablePass2);
            p.DisablePass3 = flag("-disablePass3", p.DisablePass3);
            p.UseOldRTModel = flag("-useOldRTModel", p.UseOldRTModel);
            io.SaveDebug = flag("-saveDebug", io.SaveDebug);
            io.OutputDistractionProteins = flag("-outputDistractionProteins", io.OutputDistractionProteins);
            // E.g. Na:21.98,K:37.96 adds two adducts; each bad entry records an error while the
            // good ones are still added.
            if (argMap.TryGetValue("-adducts", out value))
            {
                foreach (var adduct in value.Split(','))
                {
                    var parts = adduct.Split(':');
                    double mass;
                    if (parts.Length == 2 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out mass))
                    {
                        p.Adducts.Add(new Adduct { Name = parts[0], Mass = mass });
                    }
                    else
                    {
                        _errors.AppendLine(string.Format("-adducts takes <name>:<mass>, not {0}", adduct));
                    }
                }
            }
            if (argMap.TryGetValue("-proteinForAbsQuan", out value))
            {
                p.ProteinForAbsQuan = value;
            }
            // Both must be positive numbers when given; anything else records an error.
            p.ProteinAmtForAbsQuan = ParseNumber(argMap, "-proteinAmtForAbsQuan", p.ProteinAmtForAbsQuan);
            p.ResponseFactor = ParseNumber(argMap, "-responseFactor", p.ResponseFactor);
        }

        private double ParseNumber(Dictionary<string, string> argMap, string name, double current)
        {
            string value;
            // An absent switch returns the current value unchanged.
            if (!argMap.TryGetValue(name, out value))
            {
                return current;
            }
            double number;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || number <= 0)
            {
                _errors.AppendLine(string.Format("{0} takes a positive number, not {1}", name, value));
            }
            return number;
        }

        /// <summary>
        /// Only "1" is true and "0" false; anything else, e.g. "true", records an error and yields
        /// false.
        /// </summary>
        private bool ParseFlag(string name, string value)
        {
            if (value == "1")
            {
                return true;
            }
            if (value != "0")
            {
                _errors.AppendLine(string.Format("{0} takes 0 or 1, not {1}", name, value));
            }
            return false;
        }

        /// <summary>
        /// The run name: the spectrum file name without "_Pep3D_Spectrum" and its extension.
        /// </summary>
        private static string BaseName(string spectrumFile)
        {
            string name = Path.GetFileNameWithoutExtension(spectrumFile);
            const string suffix = "_Pep3D_Spectrum";
            // The suffix match ignores case; a name without it is returned unchanged apart from
            // the dropped extension.
            if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - suffix.Length);
            }
            return name;
        }

        /// <summary>
        /// Returns null for a missing element as well as a missing attribute, so callers can chain
        /// Element lookups.
        /// </summary>
        private static string Attribute(XElement element, string name)
        {
            var attribute = element == null ? null : element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// Reads the VALUE attribute of the named child; false, with value 0, when the child or
        /// attribute is missing or not a number.
        /// </summary>
        private static bool TryValue(XElement parent, string name, out double value)
        {
            value = 0;
            var text = Attribute(parent.Element(name), "VALUE");
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private void ReadParamsFile(string file)
        {
            var io = InputOutputParams;
            var p = Parameters;
            var root = XDocument.Load(file).Root;
            io.WorkflowTemplateID = Attribute(root, "WORKFLOW_TEMPLATE_ID");
            // The query section may be the document root itself or nested anywhere below it.
            var query = root.Name.LocalName == "DATABANK_SEARCH_QUERY_PARAMETERS"
                ? root
                : root.Descendants("DATABANK_SEARCH_QUERY_PARAMETERS").FirstOrDefault();
            if (query == null)
            {
                throw new InvalidDataException("No DATABANK_SEARCH_QUERY_PARAMETERS in " + file);
            }
            // ParamsFileContents keeps the query's children as XML text, one per line, minus these
            // three elements.
            var kept = query.Elements().Where(e => e.Name.LocalName != "SEARCH_ENGINE_TYPE"
                && e.Name.LocalName != "SEARCH_DATABASE" && e.Name.LocalName != "SEARCH_TYPE");
            io.ParamsFileContents = string.Join(Environment.NewLine, kept.Select(e => e.ToString()));

            // Settings are read from IA_PARAMS when present, otherwise straight from the query
            // element.
            var ia = query.Element("IA_PARAMS") ?? query;
            double value;
            var format = Attribute(ia.Element("FASTA_FORMAT"), "VALUE");
            if (!string.IsNullOrEmpty(format))
            {
                io.ProteinReaderParams.FastAFormat = format;
            }
            // Only positive windows replace the defaults.
            if (TryValue(ia, "PRECURSOR_MHP_WINDOW_PPM", out value) && value > 0)
            {
                p.PrecMuWindowPPM = (float)value;
            }
            if (TryValue(ia, "PRODUCT_MHP_WINDOW_PPM", out value) && value > 0)
            {
                p.ProdMuWindowPPM = (float)value;
                p.ProdMuWindowPPMIsUserSet = true;
            }
            // Recomputed even when neither window was given; with the defaults 10 and 20 this
            // gives 40.
            p.MaxMuWindowPPM = Math.Max(p.PrecMuWindowPPM, p.ProdMuWindowPPM) * 2;
            if (TryValue(ia, "NUM_BY_MATCH_FOR_PEPTIDE_MINIMUM", out value))
            {
                // Fractional values are truncated, e.g. 3.9 becomes 3.
                p.NumBYLMin = (int)value;
            }
            if (TryValue(ia, "NUM_BY_MATCH_FOR_PROTEIN_MINIMUM", out value))
            {
                p.NumBYLOfProtMin = (int)value;
            }
            if (TryValue(ia, "NUM_PEPTIDE_FOR_PROTEIN_MINIMUM", out value))
            {
                p.NumPepMin = (int)value;
            }
            if (TryValue(ia, "PROTEIN_MASS_MAXIMUM_AMU", out value) && value > 0)
            {
                p.MaxProteinMass = value;
            }
            if (TryValue(ia, "FALSE_POSITIVE_RATE", out value))
            {
                p.ProtFalsePositiveRateMax = (float)value;
            }
            // A parsable type other than Regular becomes the decoy type. Regular, or an unparsable
            // name, keeps the default type and sets DoNotProduceRandomProteins. With no element,
            // both keep their defaults.
            var distraction = Attribute(ia.Element("DISTRACTION_TYPE"), "VALUE");
            if (distraction != null)
            {
                ProteinData.DBType dbType;
                if (Enum.TryParse(distraction, true, out dbType) && dbType != ProteinData.DBType.Regular)
                {
                    io.ProteinReaderParams.dbType = dbType;
                }
                else
                {
                    io.ProteinReaderParams.DoNotProduceRandomProteins = true;
                }
            }
            // Export is on only for a VALUE of exactly 1.
            io.WritePLGSExport = Attribute(ia.Element("PLGS_EXPORT"), "VALUE") == "1";

            // Digests take their peptide length limits from Parameters as they stand at this
            // point.
            ReadDigests(ia.Element("DIGESTS"));
            ReadModifications(ia.Element("MODIFICATIONS"));
        }

        private void ReadGlycosylationFile(string file)
        {
            var p = Parameters;
            using (var reader = XmlReader.Create(file))
            {
                foreach (var glycosylation in GlycosylationParameters.FromXML(reader))
                {
                    // Any entry not N-linked is taken as O-linked; a second entry of one kind
                    // replaces the first.
                    if (glycosylation.GType == GlycoDB.GlycoType.N_LINKED)
                    {
                        p.NLinkedParams = glycosylation;
                        p.FindNGlycoIons = true;
                    }
                    else
                    {
                        p.OLinkedParams = glycosylation;
                        p.FindOGlycoIons = true;
                    }
                }
            }
        }

        private void ReadDigests(XElement digests)
        {
            var p = Parameters;
            if (digests != null)
            {
                foreach (var analysis in digests.Elements("ANALYSIS_DIGESTOR"))
                {
                    var reagent = analysis.Element("AMINO_ACID_SEQUENCE_DIGESTOR");
                    var digestion = new DigestDescription { Name = Attribute(reagent, "NAME") ?? string.Empty };
                    // A digestor without a reagent element gets no cleavage rules.
                    var cleaves = reagent == null ? new XElement[0] : reagent.Elements("CLEAVES_AT").ToArray();
                    // Trypsin is built from its preset only when the file lists no cleavage sites
                    // for it; listed sites are used as given.
                    if (cleaves.Length == 0 && string.Equals(digestion.Name, "Trypsin", StringComparison.OrdinalIgnoreCase))
                    {
                        Digest.CreateTrypsin(digestion);
                    }
                    foreach (var cleave in cleaves)
                    {
                        var cleavage = new CleavageDescription { CleaveAAcid = ReadPosition(cleave) };
                        // Each EXCLUDES child becomes an exception to this cleavage site.
                        cleavage.ExcludeAAcids.AddRange(cleave.Elements("EXCLUDES").Select(ReadPosition));
                        digestion.Cleavages.Add(cleavage);
                    }
                    int missed;
                    // A missing or non-integer MISSED_CLEAVAGES keeps the default of zero.
                    if (int.TryParse(Attribute(analysis, "MISSED_CLEAVAGES"), out missed))
                    {
                        digestion.missedCleavages = (byte)missed;
                    }
                    digestion.minAAcids = (byte)p.PepMinNumAAcids;
                    digestion.maxAAcids = (byte)p.PepMaxNumAAcids;
                    p.Digests.Add(digestion);
                }
            }
            // When the file names no digest, trypsin with one missed cleavage is used.
            if (p.Digests.Count == 0)
            {
                var trypsin = new DigestDescription();
                Digest.CreateTrypsin(trypsin);
                trypsin.missedCleavages = 1;
                p.Digests.Add(trypsin);
            }
        }

        private static AAcidPosition ReadPosition(XElement element)
        {
            var aa = Attribute(element, "AMINO_ACID") ?? string.Empty;
            var position = Attribute(element, "POSITION") ?? string.Empty;
            // A missing amino acid gives '\0'. POSITION starting with N, in any case, gives NTERM;
            // anything else, including none, gives CTERM.
            return new AAcidPosition
            {
                AAcid = aa.Length > 0 ? char.ToUpperInvariant(aa[0]) : '\0',
                Side = position.StartsWith("N", StringComparison.OrdinalIgnoreCase) ? AAcidPosition.TermSide.NTERM : AAcidPosition.TermSide.CTERM
            };
        }

        private static ModificationDescription.ModPositionType ReadModType(string type)
        {
            // Matching ignores case; a missing or unknown type falls to SIDE_CHAIN.
            switch ((type ?? string.Empty).ToUpperInvariant())
            {
                case "N-TERM":
                    return ModificationDescription.ModPositionType.N_TERM;
                case "C-TERM":
                    return ModificationDescription.ModPositionType.C_TERM;
                case "N-TERM-SIDECHAIN":
                    return ModificationDescription.ModPositionType.PROTEIN_NTERM;
                case "C-TERM-SIDECHAIN":
                    return ModificationDescription.ModPositionType.PROTEIN_CTERM;
                default:
                    return ModificationDescription.ModPositionType.SIDE_CHAIN;
            }
        }

        private void ReadModifications(XElement modifications)
        {
            if (modifications == null)
            {
                return;
            }
            var p = Parameters;
            foreach (var analysis in modifications.Elements("ANALYSIS_MODIFIER"))
            {
                var modifier = analysis.Element("MODIFIER");
                var modifies = modifier == null ? null : modifier.Element("MODIFIES");
                // Entries without MODIFIER and MODIFIES are skipped.
                if (modifies == null)
                {
                    continue;
                }
                string name = Attribute(modifier, "NAME") ?? string.Empty;
                string mcat = Attribute(modifier, "MCAT_REAGENT") ?? string.Empty;
                bool isFixed = string.Equals(Attribute(analysis, "STATUS"), "FIXED", StringComparison.OrdinalIgnoreCase);
                bool isEnriched = string.Equals(Attribute(analysis, "ENRICHED"), "TRUE", StringComparison.OrdinalIgnoreCase);
                // A modifier counts as a label when its MCAT_REAGENT is Heavy.
                bool isLabeled = string.Equals(mcat, "Heavy", StringComparison.OrdinalIgnoreCase);
                string appliesTo = Attribute(modifies, "APPLIES_TO") ?? string.Empty;
                // ALL applies to every residue, and the residue list passed on is then empty;
                // otherwise the letters are upper-cased.
                bool appliesToAll = string.Equals(appliesTo, "ALL", StringComparison.OrdinalIgnoreCase);
                double delta;
                // TryParse leaves delta at 0 when DELTA_MASS is missing or not a number.
                double.TryParse(Attribute(modifies, "DELTA_MASS"), NumberStyles.Float, CultureInfo.InvariantCulture, out delta);
                // Phosphorylation is recognised from the name alone, ignoring case.
                bool isPhospho = name.IndexOf("Phospho", StringComparison.OrdinalIgnoreCase) >= 0;
                // The fixed flag is passed only for unlabeled modifiers, matching the list choice
                // below.
                int key = ModificationDescription.NewModificationDescription(name, mcat, isLabeled, isFixed && !isLabeled,
                    ReadModType(Attribute(modifies, "TYPE")), appliesToAll, appliesToAll ? string.Empty : appliesTo.ToUpperInvariant(),
                    delta, isPhospho, isEnriched);
                // Each key goes to exactly one list: a label wins over FIXED, and anything else is
                // variable.
                if (isLabeled)
                {
                    p.LabeledModifications.Add(key);
                }
                else if (isFixed)
                {
                    p.FixedModifications.Add(key);
                }
                else
                {
                    p.VariableModifications.Add(key);
                }
            }
        }

        /// <summary>
        /// Reads the PARAMS section of a Peptide3D spectrum XML into ParamMap and the acquisition
        /// values the search uses.
        /// </summary>
        private void ReadSpectrumParams(string file)
        {
            // Only the header is scanned: the first DATA or HE_DATA element ends the loop, so the
            // spectrum body is not read here.
            using (var reader = XmlReader.Create(file, new XmlReaderSettings { IgnoreComments = true }))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (reader.LocalName == "PARAM")
                    {
                        var name = reader.GetAttribute("NAME");
                        if (name != null)
                        {
                            // A repeated NAME keeps its last value; a missing VALUE is stored as
                            // an empty string.
                            InputOutputParams.ParamMap[name] = reader.GetAttribute("VALUE") ?? string.Empty;
                        }
                    }
                    else if (reader.LocalName == "DATA" || reader.LocalName == "HE_DATA")
                    {
                        break;
                    }
                }
            }
            ApplyAcquisitionParams();
        }

        /// <summary>
        /// Takes the acquisition values found in ParamMap.
        /// </summary>
        public void ApplyAcquisitionParams()
        {
            var map = InputOutputParams.ParamMap;
            var p = Parameters;
            string value;
            double number = 0;
            // get stores the parsed number in the captured variable, so each test below reads
            // number right after its own lookup.
            Func<string, bool> get = key => map.TryGetValue(key, out value)
                && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            // Resolution, chromatographic width and bin fraction are taken only when positive.
            if (get("ChromFWHM_Min") && number > 0) p.ChromFWHMMin = (float)number;
            if (get("msResolution") && number > 0) p.Resolution = number;
            // Thresholds are truncated to whole counts with no range check.
            if (get("ionDetectionThresholdCountsLE")) p.LeIonThreshold = (int)number;
            if (get("ionDetectionThresholdCountsHE")) p.HeIonThreshold = (int)number;
            if (get("BinFractionFWHM") && number > 0) p.BinFractionFWHM = (float)number;
            // Any non-zero number means true.
            if (get("IsADC")) p.IsADC = number != 0;
            // Text values are copied as they stand.
            if (map.TryGetValue("AcquiredName", out value)) InputOutputParams.AcquiredName = value;
            if (map.TryGetValue("AcquiredDate", out value)) InputOutputParams.AcquiredDate = value;
            if (map.TryGetValue("AcquiredTime", out value)) InputOutputParams.AcquiredTime = value;
            if (map.TryGetValue("SampleDescription", out value)) InputOutputParams.SampleDescription = value;
        }

        public class Adduct
        {
            public string Name { get; set; }
            public double Mass { get; set; }
        }

        public class AAcidPosition
        {
            public enum TermSide
            {
                NTERM,
                CTERM
            }

            public char AAcid { get; set; }
            public TermSide Side { get; set; }
        }

        public class CleavageDescription
        {
            public CleavageDescription()
            {
                ExcludeAAcids = new List<AAcidPosition>();
                CommonMissedCleavages = new List<AAcidPosition>();
            }

            public AAcidPosition CleaveAAcid { get; set; }
            public List<AAcidPosition> ExcludeAAcids { get; private set; }
            public List<AAcidPosition> CommonMissedCleavages { get; private set; }
        }

        /// <summary>
        /// The 6 and 60 residue limits are defaults; ReadDigests overwrites them with the current
        /// Parameters limits.
        /// </summary>
        public class DigestDescription
        {
            public DigestDescription()
            {
                Name = string.Empty;
                Cleavages = new List<CleavageDescription>();
                minAAcids = 6;
                maxAAcids = 60;
            }

            public string Name { get; set; }
            public List<CleavageDescription> Cleavages { get; private set; }
            /// <summary>
            /// Decided by name alone, ignoring case.
            /// </summary>
            public bool IsTrypsin { get { return string.Equals(Name, "Trypsin", StringComparison.OrdinalIgnoreCase); } }
            public byte minAAcids;
            public byte maxAAcids;
            public byte missedCleavages;
        }

        public class InputOutputParameters
        {
            public InputOutputParameters()
            {
                ProteinReaderParams = new ProteinReaderParams();
                // Holds name/value text from the spectrum file's PARAM elements or the binary
                // file's settings. It starts with four keys mapped to empty strings, which fail
                // any numeric parse until a real value replaces them.
                ParamMap = new Dictionary<string, string>
                {
                    { "MinLEMHPlus", string.Empty },
                    { "MinHEMHPlus", string.Empty },
                    { "MinLEIntenThresh", string.Empty },
                    { "MinHEIntenThresh", string.Empty }
                };
                Fractions = new List<string>();
                AcquiredName = AcquiredDate = AcquiredTime = SampleDescription = string.Empty;
                InstrumentModel = InstrumentSerialNumber = string.Empty;
            }

            public string ParamsFile { get; set; }
            public string SpectrumFile { get; set; }
            public bool IsBinary { get; set; }
            public string Basefile { get; set; }
            public string OutputDir { get; set; }
            public string UserOutputDir { get; set; }
            public bool IsUserOutputEnabled { get; set; }
            public bool SaveDebug { get; set; }
            public bool WriteBinary { get; set; }
            public bool WriteXML { get; set; }
            public bool WritePLGSExport { get; set; }
            public bool OutputDistractionProteins { get; set; }
            public string ParamsFileContents { get; set; }
            public Dictionary<string, string> ParamMap { get; private set; }
            public string WorkflowTemplateID { get; set; }
            public string RawFile { get; set; }
            public string AcquiredName { get; set; }
            public string AcquiredDate { get; set; }
            public string AcquiredTime { get; set; }
            public string InstrumentModel { get; set; }
            public string InstrumentSerialNumber { get; set; }
            public string SampleDescription { get; set; }
            public List<string> Fractions { get; private set; }
            public ProteinReaderParams ProteinReaderParams { get; private set; }
        }

        /// <summary>
        /// Search settings; the params file sets those it names, the others keep these values.
        /// </summary>
        public class ProcessingParameters
        {
            public ProcessingParameters()
            {
                // Only b and y ions are scored unless something enables more.
                EnabledFragmentTypes = Fragment.Type.B | Fragment.Type.Y;
                FixedModifications = new List<int>();
                VariableModifications = new List<int>();
                LabeledModifications = new List<int>();
                Digests = new List<DigestDescription>();
                Adducts = new List<Adduct>();
            }

            public float PrecMuWindowPPM = 10f;
            public float ProdMuWindowPPM = 20f;
            public bool ProdMuWindowPPMIsUserSet;
            /// <summary>
            /// Default equals twice the larger default window (2 × 20), the same rule
            /// ReadParamsFile applies.
            /// </summary>
            public float MaxMuWindowPPM = 40f;
            public float MinPass3PrecPPM = 10f;
            public float MinPass3ProdPPM = 20f;
            public int NumBYLMin = 3;
            public int NumPepMin = 1;
            public int NumBYLOfProtMin = 7;
            public bool UseNonRedundantBYMin = true;
            public bool NoLossScoring;
            public float MinRatioTheoreticalBY;
            public float MaxSumProdIntenToPrec = float.MaxValue;
            public float MinSumProdIntenToPrec;
            public double IonLeMuMin;
            public double MaxProteinMass = 250000;
            public float ProtFalsePositiveRateMax = 4f;
            public float FalsePositiveRatePass1 = 100f;
            public int PepMinNumAAcids = 6;
            public int PepMaxNumAAcids = 60;
            public int MaxVarMods = 2;
            public Fragment.Type EnabledFragmentTypes;
            public bool DepleteFragments = true;
            public bool DisablePass2;
            public bool DisablePass3;
            public bool DisableShortPepFrag1;
            public bool MatchPass2Randoms = true;
            public bool FindProcessedPeptides = true;
            public bool FindInternalDiSulfides;
            public bool FindNGlycoIons;
            public bool FindOGlycoIons;
            public bool SearchAdducts;
            public bool NoAdductsAbovePrecursorZ;
            public bool IncludeOnlySILACPrecursorPairs;
            public bool IncludeOnlySILACFragmentPairs;
            public bool UseOldRTModel;
            public bool IsADC;
            public bool HasMobilityData;
            public int MobilityChannels = 200;
            public float DriftBinFractionFWHM = 0.5f;
            public float DriftFWHMStart = 1f;
            public float DriftFWHMEnd = 1f;
            public float ChromFWHMMin = 0.1f;
            public float BinFractionFWHM = 0.5f;
            public double Resolution = 10000;
            public int LeIonThreshold = 250;
            public int HeIonThreshold = 100;
            public float CuratePepGreenGT = 8f;
            public float CuratePepRedLT = 4f;
            public float RedToYellowStds = 1f;
            public float YellowToGreenStds = 2f;
            public float GlycoScoreBoost = 14f;
            public float GlycoStds = 2f;
            public double ScoreFactorA = 1;
            public double ScoreFactorB = 1;
            public double ScoreFactorC = 1;
            public double ScoreFactorD = 1;
            public double ScoreFactorE = 1;
            public double ScoreFactorF = 1;
            public double ScoreFactorG = 1;
            public double ScoreFactorH = 1;
            public double ResponseFactor = 1;
            public double UsedResponseFactor = 1;
            public string ProteinForAbsQuan = string.Empty;
            public double ProteinAmtForAbsQuan;
            public GlycosylationParameters NLinkedParams;
            public GlycosylationParameters OLinkedParams;

            public List<int> FixedModifications { get; private set; }
            public List<int> VariableModifications { get; private set; }
            public List<int> LabeledModifications { get; private set; }
            public List<DigestDescription> Digests { get; private set; }
            public List<Adduct> Adducts { get; private set; }
        }
    }

    /// <summary>
    /// How the protein database is read and which decoys are added to it.
    /// </summary>
    public class ProteinReaderParams
    {
        /// <summary>
        /// Defaults: format detected automatically, reversed sequences as decoys, one decoy per
        /// protein.
        /// </summary>
        public ProteinReaderParams()
        {
            FastAFormat = "AUTO";
            dbType = ProteinData.DBType.Reverse;
            RandomMultipler = 1;
        }

        public string ProteinFastAFile { get; set; }
        public string FastAFormat { get; set; }
        public ProteinData.DBType dbType;
        public int RandomMultipler { get; set; }
        public bool DoNotProduceRandomProteins { get; set; }
    }
}
