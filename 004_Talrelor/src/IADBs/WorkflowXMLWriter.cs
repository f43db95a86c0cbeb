/*
 * Serializes search results as PLGS-style workflow XML, either as a standalone RESULT file
 * (WriteXML) or as a zipped export that holds a full WORKFLOW document and a mass spectrum file
 * (WritePLGSExport, then WriteScaffoldXML). Both routes go through WriteWorkflowResult. It writes
 * the RESULT sections in a fixed order because the product and peptide passes store IDs on the
 * shared match objects (prodIndex, queryID) and build the LE-to-ID map that the query mass and hit
 * sections read later. The constructor caches the ion maps, proteins and input parameters, and
 * derives the fraction, mobility, labeling and phospho flags that switch optional attributes on.
 * Some text is spliced in raw by flushing the XmlWriter and writing straight to its underlying
 * StreamWriter, and the protein entry "Possible Phosphopeptides" is left out of products,
 * peptides, query masses and hits.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using System.Xml;
using System.IO.Compression;

namespace Talrelor.IADBs
{
    class WorkflowXMLWriter
    {
        /// <summary>
        /// Wraps the caller's reporter; each large writing pass resets its description and
        /// progress, then steps it once per item processed.
        /// </summary>
        private readonly Talrelor.Utilities.StatusReporterAdapter _progReporter;
        private readonly Stopwatch _sw = new Stopwatch();

        private readonly InputParams                     _params;
        private readonly InputParams.InputOutputParameters _ioParams;
        private readonly InputParams.ProcessingParameters  _processingParams;
        /// <summary>
        /// The full protein list; only its Count is used, as ENTRIES_SEARCHED and as the starting
        /// representative key in WriteHit.
        /// </summary>
        private readonly List<ProteinData>               _proteins;
        /// <summary>
        /// Low-energy ions; their enumeration order fixes the numbering of PEPTIDE and QUERY_MASS
        /// IDs, and null entries are skipped by every loop over them.
        /// </summary>
        private readonly Dictionary<int, AmrtData>       _le;
        /// <summary>
        /// High-energy ions, passed only to the spectrum writer in WritePLGSExport.
        /// </summary>
        private readonly Dictionary<int, AmrtData>       _he;
        /// <summary>
        /// Like _he, used only by the spectrum writer.
        /// </summary>
        private readonly ParentChild[]                   _parentChildren;

        /// <summary>
        /// Read once from the spectrum reader; it decides whether FRACTION and NUM_FRAC are written
        /// on query masses and products.
        /// </summary>
        private readonly bool                            _hasFractionData;
        /// <summary>
        /// Decides whether DRIFT is written on query masses and whether DRIFT and DRIFT_ERROR are
        /// written on products.
        /// </summary>
        private readonly bool                            _hasMobilityData;
        /// <summary>
        /// Enables the interference TYPE, PAIR_INTEN and PAIR_ID attributes.
        /// </summary>
        private readonly bool                            _isLabeled;

        /// <summary>
        /// Only when this is set does WriteQueryMassesToXML scan a peptide's modifications to
        /// decide whether to label it a PTM.
        /// </summary>
        private readonly bool _bHasPhosphoVarmod;

        public WorkflowXMLWriter(Dictionary<int, AmrtData> le,
            Dictionary<int, AmrtData> he,
            ParentChild[] parentChildren,
            List<ProteinData> proteins,
            InputParams paramsIn, ISpectrumReader reader,
            Talrelor.Utilities.IStatusReporter progReporter)
        {
            _progReporter = new Talrelor.Utilities.StatusReporterAdapter(progReporter);
            _params = paramsIn;
            _ioParams = paramsIn.InputOutputParams;
            _processingParams = paramsIn.Parameters;
            _hasFractionData = reader.HasFraction;
            _hasMobilityData = reader.HasMobilityData;
            // An empty LabeledModifications list means unlabeled data.
            _isLabeled = (_processingParams.LabeledModifications.Count > 0);
            _le = le;
            _he = he;
            _proteins = proteins;
            _parentChildren = parentChildren;

            // A single phospho variable modification is enough to set the flag, and nothing clears
            // it, so the order of the list does not matter.
            foreach (int mod in _processingParams.VariableModifications)
            {
                ModificationDescription curMod = ModificationDescription.GetMod(mod);
                if (curMod.IsPhosphoMod)
                {
                    _bHasPhosphoVarmod = true;
                }
            }
        }

        /// <summary>
        /// Writes nothing, not even an empty Fractions element, when the list is null or empty;
        /// otherwise it writes one Fraction per name in list order, encoded with PLGSEncoder.
        /// </summary>
        void WriteFractionsToXML(XmlWriter writer)
        {
            if (_ioParams.Fractions != null && _ioParams.Fractions.Count > 0)
            {
                PLGSEncoder encoder = new PLGSEncoder();

                writer.WriteStartElement("Fractions");
                foreach (String name in _ioParams.Fractions)
                {
                    writer.WriteStartElement("Fraction");
                    writer.WriteAttributeString("MS_DATA_NAME", encoder.Encode(name));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The compile date and time are written in the current culture's short formats.
        /// CommandLine is always written; OverrideCommandLine is written only when that string is
        /// non-empty.
        /// </summary>
        void WriteGeneratedByToXML(XmlWriter writer)
        {
            writer.WriteStartElement("GeneratedBy");
            writer.WriteAttributeString("Program", _params.Progname);
            writer.WriteAttributeString("Version", _params.Version);
            DateTime buildDateTime = _params.BuildDateTime;
            writer.WriteAttributeString("CompileDate", buildDateTime.ToShortDateString());
            writer.WriteAttributeString("CompileTime", buildDateTime.ToShortTimeString());
            // write out command line

            writer.WriteStartElement("CommandLine");
            writer.WriteString(_params.CommandLine);
            writer.WriteEndElement(); // End CommandLine

            if (!String.IsNullOrEmpty(_params.OverrideCommandLine))
            {
                writer.WriteStartElement("OverrideCommandLine");
                writer.WriteString(_params.OverrideCommandLine);
                writer.WriteEndElement(); // End OverrideCommandLine
            }
            writer.WriteEndElement(); // End GeneratedBy
        }

        void WriteParamsToXML(XmlWriter writer)
        {
            // Seven fixed PARAM entries are written in this order; RawFile always gets an empty
            // value.
            List<Pair<string, string>> aParams = new List<Pair<string, string>>
            {
                new Pair<string, string>() { First="InstrumentModel", Second=_ioParams.InstrumentModel },
                new Pair<string, string>() { First="InstrumentSerialNumber", Second=_ioParams.InstrumentSerialNumber },
                new Pair<string, string>() { First="RawFile", Second=""},
                new Pair<string, string>() { First="AcquiredName", Second=_ioParams.AcquiredName },
                new Pair<string, string>() { First="AcquiredDate", Second=_ioParams.AcquiredDate },
                new Pair<string, string>() { First="AcquiredTime", Second=_ioParams.AcquiredTime },
                new Pair<string, string>() { First="SampleDescription", Second=_ioParams.SampleDescription }
            };

            writer.WriteStartElement("PARAMS");
            foreach (Pair<string,string> param in aParams)
            {
                writer.WriteStartElement("PARAM");
                writer.WriteAttributeString("NAME", param.First);
                writer.WriteAttributeString("VALUE", param.Second);
                writer.WriteEndElement(); // End PARAM
            }
            writer.WriteEndElement(); // End PARAMS
        }

        void WriteCalculatedToXML(XmlWriter writer, double responseFactor)
        {
            // The written value is the reciprocal of responseFactor, so 0.25 is written as 4; a
            // zero factor gives an infinite double rather than an exception.
            List<Pair<string, string>> aParams = new List<Pair<string, string>>
            {
                new Pair<string, string>() { First="AbsQuanResponseFactor", Second=(1/responseFactor).ToString() },
            };

            writer.WriteStartElement("CALCULATED");
            foreach (Pair<string, string> param in aParams)
            {
                writer.WriteStartElement("OUTPUT");
                writer.WriteAttributeString("NAME", param.First);
                writer.WriteAttributeString("VALUE", param.Second);
                writer.WriteEndElement(); // End OUTPUT
            }
            writer.WriteEndElement(); // End CALCULATED
        }

        public void WritePLGSExport(double responseFactor, Dictionary<int, ProteinMatched> protDictionary,
            List<ProteinMatched> matchedProts, Dictionary<int, Set< int > > homologListPerProteinKey)
        {
            DateTime curTime = DateTime.Now;
            string name = String.Format( "_{0}_{1}", curTime.ToFileTime(), _sw.ElapsedTicks );

            string exportPath = Path.Combine(_ioParams.OutputDir, name);
            Directory.CreateDirectory(exportPath);

            string resultsPath = Path.Combine(exportPath, name + "_WorkflowResults");
            Directory.CreateDirectory(resultsPath);

            string workflowPath = Path.Combine(resultsPath, name + ".xml");

            // With Fragment conformance the XmlWriter writes no XML declaration of its own;
            // WriteScaffoldXML writes one directly to the stream.
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.Default };
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            try
            {
                // A failure here is reported and the export continues, so the zip can still be
                // built with a partial or missing workflow file.
                WriteScaffoldXML(workflowPath, settings, responseFactor, protDictionary, matchedProts, homologListPerProteinKey);
            }
            catch (Exception x)
            {
                _progReporter.ReportError(string.Format("Error writing scaffold workflow.xml \"{0}\": {1}", workflowPath, x.Message));
            }

            string massSpecPath = Path.Combine(exportPath, "MassSpectrum.xml");

            // Text spectrum input is copied as it is, while binary input is rendered to XML from
            // the LE, HE and parent-child data.
            if (_ioParams.IsBinary == false)
            {
                File.Copy(_ioParams.SpectrumFile, massSpecPath);
            }
            else
            {
                SpectrumXMLWriter spectrumWriter = new SpectrumXMLWriter(_progReporter, _params);
                spectrumWriter.WriteSpectrumXML(massSpecPath, _le, _he, _parentChildren);
            }

            // The zip is placed beside the other outputs and named after Basefile, not after the
            // temporary folder.
            StringBuilder exportZipBuilder = new StringBuilder();
            exportZipBuilder.Append(Path.Combine(_ioParams.OutputDir, _ioParams.Basefile));
            exportZipBuilder.Append("_Export.zip");
            string exportZipFile = exportZipBuilder.ToString();

            try
            {
                // An older zip of the same name is deleted first because CreateFromDirectory
                // throws when the target file exists.
                if (File.Exists(exportZipFile))
                {
                    File.Delete(exportZipFile);
                }

                ZipFile.CreateFromDirectory(exportPath, exportZipFile, CompressionLevel.Fastest, true);
            }
            catch (Exception x)
            {
                _progReporter.ReportError(string.Format("Error creating exportZipFile \"{0}\": {1}", exportZipFile, x.Message));
            }

            try
            {
                // The cleanup order matters: Directory.Delete without the recursive flag throws on
                // a non-empty folder, so each file is removed before the folder that holds it, and
                // the results folder goes before the export folder.
                if (File.Exists(workflowPath))
                {
                    File.Delete(workflowPath);
                }

                if (Directory.Exists(resultsPath))
                {
                    Directory.Delete(resultsPath);
                }

                if (File.Exists(massSpecPath))
                {
                    File.Delete(massSpecPath);
                }

                if (Directory.Exists(exportPath))
                {
                    Directory.Delete(exportPath);
                }
            }
            catch (Exception x)
            {
                _progReporter.ReportError(string.Format("Error destroying export directory \"{0}\": {1}", exportPath, x.Message));
            }
        }

        /// <summary>
        /// Writes a hand-made UTF-8 declaration, then WORKFLOW containing PROTEINLYNX_QUERY (search
        /// parameters plus the RESULT from WriteWorkflowResult) and TEMPLATE_REF. Exceptions are
        /// left to the caller, and progress is set to 100 only after the file has closed without
        /// error.
        /// </summary>
        public void WriteScaffoldXML(string workflowName, XmlWriterSettings settings, double responseFactor, Dictionary<int, ProteinMatched> protDictionary, 
            List<ProteinMatched> matchedProts, Dictionary<int, Set< int > > homologListPerProteinKey)
        {
            _progReporter.ReportDescription("{0}", "Writing Scaffold Workflow");
            _progReporter.ReportProgress(0);

            // The StreamWriter overwrites any existing file and fixes UTF-8 as the file encoding;
            // the XmlWriter below writes into it, so both share one stream.
            StreamWriter swriter = new StreamWriter(workflowName, false, Encoding.UTF8, 4096);
            using (swriter)
            {
                // Flushed before the XmlWriter is created so that the declaration is the first
                // line of the file.
                swriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                swriter.Flush();

                using (XmlWriter writer = XmlWriter.Create(swriter, settings))
                {
                    writer.WriteStartElement("WORKFLOW");
                    DateTime curTime = DateTime.Now;
                    // WORKFLOW, PROTEINLYNX_QUERY and RESULT each get their own ID built from the
                    // current file time and the stopwatch ticks.
                    string name = String.Format( "_{0}_{1}", curTime.ToFileTime(), _sw.ElapsedTicks );
                    writer.WriteAttributeString("ID", name);
                    writer.WriteAttributeString("STATUS", "Finished");
                    writer.WriteAttributeString("TITLE", "Unknown");

                    // write out DatabankSearchResult
                    writer.WriteStartElement("PROTEINLYNX_QUERY");
                    writer.WriteAttributeString("TYPE", "Databank-search");
                    curTime = DateTime.Now;
                    string queryID = String.Format( "_{0}_{1}", curTime.ToFileTime(), _sw.ElapsedTicks );
                    writer.WriteAttributeString("ID", queryID);

                    // write database search
                    writer.WriteStartElement("DATABANK_SEARCH_QUERY_PARAMETERS");

                    //SEARCH_ENGINE_TYPE
                    writer.WriteStartElement("SEARCH_ENGINE_TYPE");
                    writer.WriteAttributeString("VALUE", "PLGS");
                    writer.WriteEndElement();

                    writer.WriteStartElement("SEARCH_DATABASE");
                    // The database name is the FASTA file name without folder or extension; a path
                    // ending in "human.fasta" gives "human".
                    writer.WriteAttributeString("NAME", Path.GetFileNameWithoutExtension(_ioParams.ProteinReaderParams.ProteinFastAFile));
                    writer.WriteEndElement();

                    writer.WriteStartElement("SEARCH_TYPE");
                    writer.WriteAttributeString("NAME", "Electrospray-Shotgun");
                    writer.WriteEndElement();

                    // Splices the parameters file text in verbatim. The XmlWriter is flushed so
                    // that SEARCH_TYPE is fully on the stream, then the raw text goes straight to
                    // the StreamWriter without escaping, and that is flushed before the XmlWriter
                    // writes again. The text must therefore be well-formed XML content in itself.
                    writer.Flush();
                    swriter.WriteLine();
                    swriter.Write(_ioParams.ParamsFileContents);
                    swriter.Flush();

                    writer.WriteEndElement(); //DATABANK_SEARCH_QUERY_PARAMETERS

                    // write results for search
                    WriteWorkflowResult(writer, swriter, responseFactor, protDictionary, matchedProts, homologListPerProteinKey);

                    writer.WriteEndElement(); //PROTEINLYNX_QUERY

                    writer.WriteStartElement("TEMPLATE_REF");
                    {
                        writer.WriteStartElement("ELEMENT_REF");
                        // A configured template ID is used as it is; otherwise a freshly generated
                        // ID fills ELEMENT_REF.
                        if (_ioParams.WorkflowTemplateID != null)
                        {
                            writer.WriteAttributeString("ID", _ioParams.WorkflowTemplateID);
                        }
                        else
                        {
                            curTime = DateTime.Now;
                            string tmpID = String.Format("_{0}_{1}", curTime.ToFileTime(), _sw.ElapsedTicks);
                            writer.WriteAttributeString("ID", tmpID);
                        }
                        writer.WriteAttributeString("NAME", "WORKFLOW_TEMPLATE");
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement(); //TEMPLATE_REF

                    // end of xml
                    writer.WriteEndElement(); // End Workflow
                }
            }
            _progReporter.ReportProgress(100);        
        }

        /// <summary>
        /// Writes only the RESULT section, as the root of "&lt;Basefile&gt;_IA_workflow.xml", after
        /// a plain declaration with no encoding attribute. Errors are reported rather than thrown,
        /// and progress reaches 100 only when writing completes.
        /// </summary>
        public void WriteXML(double responseFactor, Dictionary<int, ProteinMatched> protDictionary, 
            List<ProteinMatched> matchedProts, Dictionary<int, Set< int > > homologListPerProteinKey)
        {
            StringBuilder fileBuilder = new StringBuilder();
            fileBuilder.Append(Path.Combine(_ioParams.OutputDir, _ioParams.Basefile));
            fileBuilder.Append("_IA_workflow.xml");

            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.Default };
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            try
            {
                _progReporter.ReportDescription("{0}", "Writing Workflow");
                _progReporter.ReportProgress(0);
                using (StreamWriter swriter = new StreamWriter(fileBuilder.ToString(), false, Encoding.UTF8, 4096))
                {
                    swriter.WriteLine("<?xml version=\"1.0\"?>");
                    swriter.Flush();
                    using (XmlWriter writer = XmlWriter.Create(swriter, settings))
                    {
                        WriteWorkflowResult(writer, swriter, responseFactor, protDictionary, matchedProts, homologListPerProteinKey);
                    }
                }
                _progReporter.ReportProgress(100);
            }
            catch (Exception x)
            {
                _progReporter.ReportError(string.Format("Error writing workflow.xml \"{0}\": {1}", fileBuilder.ToString(), x.Message));
            }
        }

        /// <summary>
        /// The call order is required. WriteProductsToXML stores each matched product's prodIndex,
        /// and WritePeptidesToXML stores each match's queryID and returns the LE-to-ID map.
        /// WriteQueryMassesToXML then reads that map and the buddy queryIDs, and WriteHits reads
        /// queryID and prodIndex for each SEQUENCE_MATCH. Moving either of those ahead of the two
        /// numbering passes would write stale IDs.
        /// </summary>
        void WriteWorkflowResult(XmlWriter writer, StreamWriter swriter, double responseFactor, 
            Dictionary<int, ProteinMatched> protDictionary, List<ProteinMatched> matchedProts, 
            Dictionary<int, Set< int > > homologListPerProteinKey)
        {
            writer.WriteStartElement("RESULT");
            writer.WriteAttributeString("ENTRIES_SEARCHED", _proteins.Count.ToString());

            DateTime curTime = DateTime.Now;
            string name = String.Format( "_{0}_{1}", curTime.ToFileTime(), _sw.ElapsedTicks);
            writer.WriteAttributeString("ID", name);
            // TIME_CALCULATED is the raw file-time tick count of the same instant used in the ID.
            writer.WriteAttributeString("TIME_CALCULATED", curTime.ToFileTime().ToString());
            
            WriteGeneratedByToXML(writer);
            WriteFractionsToXML(writer);
            WriteParamsToXML(writer);
            WriteCalculatedToXML(writer, responseFactor);
            WriteModifiersToXML(writer);
            WriteProductsToXML(writer, matchedProts);
            Dictionary< int, List< Pair< int, PepPrecursorProductMatch > > > aLeToPeptideID;
            WritePeptidesToXML(writer, matchedProts, out aLeToPeptideID);
            // The RESULT ID is reused as QUERY_ID on every MASS_MATCH.
            WriteQueryMassesToXML(writer, aLeToPeptideID, name);                    
            WriteHits(writer, swriter, protDictionary, matchedProts, homologListPerProteinKey);
            writer.WriteEndElement(); // End Result
        }

        void WriteHits(XmlWriter writer, StreamWriter sWriter, Dictionary<int, ProteinMatched> protDictionary, 
            List<ProteinMatched> matchedProts, Dictionary<int, Set< int > > homologListPerProteinKey)
        {
            _progReporter.ReportDescription("{0}: {1}", "Writing Workflow", "WriteHits");
            _progReporter.ReportProgress(0);
            // Progress counts every protein, skipped ones included.
            int numProts = matchedProts.Count;
            _progReporter.SetupProgressIteration(1, numProts);

            foreach (ProteinMatched matchedProt in matchedProts)
            {
                _progReporter.IncrementProgress();
                // The "Possible Phosphopeptides" entry and proteins whose stats say they are not a
                // hit produce no HIT.
                if (matchedProt.protein.Entry == "Possible Phosphopeptides" || !matchedProt.stats.IsHit)
                    continue;

                WriteHit(writer,sWriter,protDictionary,matchedProt,homologListPerProteinKey);
            }
            _progReporter.ReportProgress(100);
        }


        /// <summary>
        /// Writes one HIT: the hit protein first, then each homolog that has no evidence of its own
        /// and for which this hit is the chosen representative.
        /// </summary>
        void WriteHit(XmlWriter writer, StreamWriter sWriter, Dictionary<int, ProteinMatched> protDictionary, 
            ProteinMatched protMatched, Dictionary<int, Set< int > > homologListPerProteinKey)
        {
            int hitKey = protMatched.protein.Key;

            Set< int > homologList;
            // A missing key leaves homologList null, and the HIT then contains only the hit
            // protein.
            homologListPerProteinKey.TryGetValue( hitKey, out homologList );
            
            writer.WriteStartElement("HIT");
            WriteProtein(writer, sWriter, protMatched);

            
            if (homologList != null)
            {
                foreach (int proteinKey in homologList)
                {
                    ProteinMatched curProt;
                    if (!protDictionary.TryGetValue(proteinKey, out curProt))
                        continue;

                    if (proteinKey == hitKey)
                        continue;

                    // Homologs with unique peptides or any top-3 precursor intensity are skipped,
                    // so only proteins without evidence of their own are nested under a hit.
                    if (curProt.stats.hasUniquePeptides || curProt.stats.sumTop3PrecursorIntensity != 0.0)
                        continue;

                    Set< int> curHomologPerProteinList;
                    homologListPerProteinKey.TryGetValue(proteinKey, out curHomologPerProteinList);
                    // Candidates are the homolog's own group members that are still in
                    // protDictionary and that have unique peptides or nonzero top-3 intensity. If
                    // there are none, every group member still in protDictionary is used, so the
                    // lookup at the next loop always finds its key.
                    List<int> uniqueHomologsSatisfyingReq = curHomologPerProteinList.Where(hKey => protDictionary.ContainsKey(hKey))
                        .Select(hKey => new { hKey, homolog = protDictionary[hKey] })
                        .Where(a => a.homolog.stats.hasUniquePeptides || a.homolog.stats.sumTop3PrecursorIntensity != 0.0 )
                        .Select( a => a.hKey ).ToList();

                    // Starts at the protein count, which stays the result if no candidate wins; a
                    // candidate needs a score above 0, or a score of 0 with a lower key, so
                    // negative scores never win.
                    int groupRepresentative = _proteins.Count;
                    IEnumerable< int > representativesToUse;
                    if ( uniqueHomologsSatisfyingReq.Count > 0 )
                        representativesToUse = uniqueHomologsSatisfyingReq;
                    else
                        representativesToUse = curHomologPerProteinList.Where(hKey => protDictionary.ContainsKey(hKey));

                    float bestProtScore = 0.0f;
                    // The highest protScore wins and ties go to the lower key. Example: candidates
                    // 7 (12.5), 3 (12.5), 9 (8.0) in that order: 7 takes the lead, 3 ties with a
                    // lower key and replaces it, 9 scores lower, so the result is 3.
                    foreach ( int curGroupMember in representativesToUse )
                    {
                        ProteinMatched curMatch = protDictionary[curGroupMember];
                        float curProtScore = curMatch.stats.protScore;
                        if ( curProtScore > bestProtScore )
                        {
                            bestProtScore = curProtScore;
                            groupRepresentative = curGroupMember;
                        }
                        else if ( curProtScore == bestProtScore 
                            && curGroupMember < groupRepresentative )
                        {
                            groupRepresentative = curGroupMember; // should match group member with lower entry number.
                        }
                    }
                    // The choice depends only on the homolog's group and on protDictionary, so
                    // every hit computes the same representative for a given homolog; the homolog
                    // is nested under the HIT with that key and no other.
                    if ( groupRepresentative == hitKey ) // if this subset is the representative group, then
                    {
                        WriteProtein( writer, sWriter, curProt ); // print all these counts for this subset.
                    }
                   
                }
            }

            writer.WriteEndElement(); // End Hit
        }

        /// <summary>
        /// Writes one PROTEIN with its statistics, its text fields encoded with PLGSEncoder, and
        /// one SEQUENCE_MATCH per peptide match. The fixed-decimal numbers (F2, F4) follow the
        /// current culture's format.
        /// </summary>
        void WriteProtein(XmlWriter writer, StreamWriter sWriter, ProteinMatched protMatched)
        {
            writer.WriteStartElement("PROTEIN");
            writer.WriteAttributeString("ID", protMatched.protein.Key.ToString());
            // AUTO_QC is always "2" and CONFIDENCE_LEVEL is always empty.
            writer.WriteAttributeString("AUTO_QC", "2");
            writer.WriteAttributeString("CURATED", protMatched.stats.autoCurate.ToString());
            writer.WriteAttributeString("CONFIDENCE_LEVEL", "");
            writer.WriteAttributeString("COVERAGE", protMatched.stats.sequenceCoverage.ToString("F2"));         
            writer.WriteAttributeString("SCORE", protMatched.stats.protScore.ToString("F4"));
            writer.WriteAttributeString("PEP_MATCHES", protMatched.stats.numPepMatches.ToString());
            writer.WriteAttributeString("VAR_MOD_MATCHES", protMatched.stats.numVarModMatches.ToString());
            writer.WriteAttributeString("FRAG_MATCHES", protMatched.stats.numFragMatches.ToString());
            writer.WriteAttributeString("PEP_TOTAL", protMatched.protein.NumRawTargets.ToString());
            writer.WriteAttributeString("RMS_MASS_ERROR_PREC", protMatched.stats.rmsMassErrPrec.ToString("F4"));
            writer.WriteAttributeString("RMS_MASS_ERROR_FRAG", protMatched.stats.rmsMassErrProd.ToString("F4"));
            writer.WriteAttributeString("RMS_RT_ERROR_FRAG", protMatched.stats.rmsRTErrProd.ToString());

            PLGSEncoder encoder = new PLGSEncoder();

            writer.WriteStartElement("ENTRY");
            writer.WriteString(encoder.Encode(protMatched.protein.Entry));
            writer.WriteEndElement(); // End ENTRY

            writer.WriteStartElement("ACCESSION");
            writer.WriteString(encoder.Encode(protMatched.protein.Accession));
            writer.WriteEndElement(); // End ACCESSION

            writer.WriteStartElement("DESCRIPTION");
            writer.WriteString(encoder.Encode(protMatched.protein.Description));
            writer.WriteEndElement(); // End DESCRIPTION

            writer.WriteStartElement("MW");
            writer.WriteString(protMatched.protein.Mass.ToString("F4"));
            writer.WriteEndElement(); // End MW

            writer.WriteStartElement("AQ_FMOLES");
            writer.WriteString(protMatched.stats.absQuan.ToString("F4"));
            writer.WriteEndElement(); // End AQ_FMOLES

            // Example: absQuan 50 and Mass 25000 give 50 × 25000 × 0.000001 = 1.25; a zero or
            // negative absQuan writes 0.0000.
            double aqNGrams = 0.0;
            if (protMatched.stats.absQuan > 0)
            {
                aqNGrams = protMatched.stats.absQuan * protMatched.protein.Mass * 0.000001;
            }

            writer.WriteStartElement("AQ_NGRAMS");
            writer.WriteString(aqNGrams.ToString("F4"));
            writer.WriteEndElement(); // End AQ_NGRAMS

            writer.WriteStartElement("PI");
            writer.WriteString(protMatched.protein.PI.ToString("F2"));
            writer.WriteEndElement(); // End PI

            writer.WriteStartElement("SEQUENCE");
            // The sequence is written without PLGSEncoder, unlike entry, accession and
            // description.
            writer.WriteString(protMatched.protein.Sequence);
            writer.WriteEndElement(); // End SEQUENCE

            foreach (PepPrecursorProductMatch pepMatch in protMatched.matches)
            {
                WriteSequenceMatchToXML(writer, sWriter, pepMatch);
            }

            writer.WriteEndElement(); // End Protein
        }

        void WriteSequenceMatchToXML(XmlWriter writer, StreamWriter sWriter, PepPrecursorProductMatch pep)
        {
            writer.WriteStartElement("SEQUENCE_MATCH");
            // queryID was assigned in WritePeptidesToXML, so it equals the ID of this match's
            // PEPTIDE element.
            writer.WriteAttributeString("ID", pep.queryID.ToString());
            // Start is zero-based; START becomes one-based and END is the one-based last residue,
            // so Start 10 with Length 8 gives START 11 and END 18.
            writer.WriteAttributeString("START", (pep.pepData.sequence.Start + 1).ToString());
            writer.WriteAttributeString("END", ((pep.pepData.sequence.Start + pep.pepData.sequence.Length)).ToString());
            // The intensity ratio becomes a percentage capped at 100, so 1.3 writes 100.0000 and
            // 0.42 writes 42.0000.
            float coverage = pep.statistics.ratioIntenProdPrec * 100.0f;
            if (coverage > 100.0) coverage = 100.0f;
            writer.WriteAttributeString("COVERAGE", coverage.ToString("F4"));
            // fragmentStr goes into the attribute raw. The XmlWriter is flushed after FRAG_STRING
            // is opened, the text is written straight to the StreamWriter without escaping, and
            // then the writer closes the attribute. The string must hold no quote, '<' or '&' for
            // the output to stay well formed.
            writer.WriteStartAttribute("FRAG_STRING");
            writer.Flush();
            sWriter.Write(pep.statistics.fragmentStr);
            sWriter.Flush();
            writer.WriteEndAttribute();

            writer.WriteAttributeString("RMS_MASS_ERROR_PROD", pep.statistics.rmsMassErr.ToString("F4"));
            writer.WriteAttributeString("RMS_RT_ERROR_PROD", pep.statistics.rmsRTErr.ToString("F4"));

            StringBuilder builder = new StringBuilder();
            // Joins the prodIndex values of the matched products, set earlier by
            // WriteProductsToXML. Indices 4 and 7 build ", 4, 7", and dropping the first two
            // characters leaves "4, 7".
            var matched = pep.products.Where(prod => prod.Status == PepPrecursorProductMatch.State.Matched);
            matched.Aggregate(builder, (curStr, prod) => curStr.Append(", " + prod.prodIndex.ToString()));
            string products = builder.ToString();
            if (products.Length > 0)
                products = products.Substring(2);

            // With no matched products the FRAGMENT_ION element is left out.
            if (!string.IsNullOrEmpty(products))
            {
                writer.WriteStartElement("FRAGMENT_ION");
                writer.WriteAttributeString("IDS", products);
                writer.WriteEndElement();
            }

            writer.WriteEndElement(); // End SEQUENCE_MATCH
        }

        /// <summary>
        /// Walks _le in the same order as WritePeptidesToXML, writing one QUERY_MASS per reserved
        /// ID. An LE with matches yields one QUERY_MASS with one MASS_MATCH per match; an LE
        /// without matches yields a single QUERY_MASS with no MASS_MATCH.
        /// </summary>
        void WriteQueryMassesToXML(XmlWriter writer, 
            Dictionary<int, List< Pair< int, PepPrecursorProductMatch > > > leIDToPeptideID, 
            string queryID )
        {
            _progReporter.ReportDescription("Writing Workflow: WriteQueryMasses");
            _progReporter.ReportProgress(0);
            int numLEs = _le.Count;
            int curLE = 0;
            _progReporter.SetupProgressIteration(1, numLEs);
            foreach (AmrtData leData in _le.Values)
            {
                _progReporter.IncrementProgress();
                curLE++;
                if (leData == null)
                    continue;
                PepPrecursorProductMatch pepPrec = null;
                List< Pair< int, PepPrecursorProductMatch > > peptideIDList = null;
                if (!leIDToPeptideID.TryGetValue(leData.ID, out peptideIDList))
                    continue;

                for ( int index = 0; index < peptideIDList.Count; index++ )
                {
                    int pepID = peptideIDList[index].First;
                    pepPrec = peptideIDList[index].Second;
                    // A null match marks an LE with no peptide; its QUERY_MASS still carries the
                    // reserved ID.
                    if ( pepPrec != null )
                    {
                        ProteinData matchedProt = pepPrec.pepData.sequence.Protein;
                        // Matches whose protein is "Possible Phosphopeptides" get no QUERY_MASS.
                        if (matchedProt.Entry == "Possible Phosphopeptides")
                        {
                            continue;
                        }
                    }
                    writer.WriteStartElement("QUERY_MASS");
                    writer.WriteAttributeString("ID", pepID.ToString());
                    writer.WriteAttributeString("LE_ID", leData.ID.ToString());
                    // The charge is written as a float with two decimals, so 2 becomes "2.00".
                    writer.WriteAttributeString("CHARGE", ((float)(leData.Charge)).ToString("F2"));
                    writer.WriteAttributeString("INTENSITY", leData.Counts.ToString());
                    writer.WriteAttributeString("MASS", leData.MassOrig.ToString("F4"));
                    writer.WriteAttributeString("RETENTION_TIME", ((float)(leData.RetT)).ToString("F4"));

                    if (_hasMobilityData)
                    {
                        writer.WriteAttributeString("DRIFT", ((float)(leData.Mobility)).ToString("F4"));
                    }

                    if (_hasFractionData)
                    {
                        writer.WriteAttributeString("FRACTION", leData.iFrac.ToString());
                        writer.WriteAttributeString("NUM_FRAC", leData.numFrac.ToString());
                    }

                    // Interference attributes appear only for labeled runs and only when the LE
                    // has a match; correction states other than Removed and Inferred write no
                    // TYPE.
                    if (_isLabeled && pepPrec != null)
                    {
                        if (pepPrec.InterferrenceCorrection == PepPrecursorProductMatch.InterferenceCorrectionType.Removed)
                        {
                            writer.WriteAttributeString("TYPE", "REMOVED");
                        }
                        else if (pepPrec.InterferrenceCorrection == PepPrecursorProductMatch.InterferenceCorrectionType.Inferred)
                        {
                            writer.WriteAttributeString("TYPE", "INFERRED");
                            writer.WriteAttributeString("PAIR_INTEN", "0");
                        }

                        if (pepPrec.HasBuddyMatch)
                        {
                            // PAIR_ID is the queryID of the first buddy match, which is already
                            // set because WritePeptidesToXML numbered the matches before this
                            // method runs.
                            int buddyQueryID = pepPrec.BuddyMatch[0].queryID;
                            writer.WriteAttributeString("PAIR_ID", buddyQueryID.ToString());
                        }
                    }

                    if (pepPrec != null)
                    {
                        bool bGlyco = false;
                        bool bPhospho = false;
                        // Glyco match types mark the peptide as a PTM. Otherwise the modifications
                        // are scanned for a phosphorylation, but only when a phospho variable
                        // modification is configured, and the scan stops at the first one found.
                        if (pepPrec.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide ||
                            pepPrec.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide)
                        {
                            bGlyco = true;
                        }
                        else if (_bHasPhosphoVarmod)
                        {
                            if (pepPrec.pepData.Modifications.Count > 0)
                            {
                                foreach (Modification curMod in pepPrec.pepData.Modifications)
                                {
                                    ModificationDescription curModDescription = ModificationDescription.GetMod(curMod.iModDescription);
                                    if (curModDescription.IsPhosphoMod)
                                    {
                                        bPhospho = true;
                                        break;
                                    }
                                }
                            }
                        }


                        writer.WriteStartElement("MASS_MATCH");
                        writer.WriteAttributeString("ID", pepID.ToString());
                        writer.WriteAttributeString("AUTO_QC", "2");
                        writer.WriteAttributeString("CURATED", pepPrec.statistics.autoCurate.ToString());
                        writer.WriteAttributeString("CALC_INTEN", pepPrec.fractionalIntensity.ToString());
                        writer.WriteAttributeString("CALC_MASS", leData.MassCal.ToString("F4"));
                        writer.WriteAttributeString("MASS_ERROR", pepPrec.statistics.massErrDA.ToString("F4"));
                        writer.WriteAttributeString("MASS_ERROR_PPM", pepPrec.statistics.massErrPPM.ToString("F4"));
                        writer.WriteAttributeString("QUERY_ID", queryID);

                        // A match that has a parent match gets a fixed SCORE of 0.0 instead of its
                        // own peptide score.
                        if (pepPrec.ParentMatch != null)
                        {
                            writer.WriteAttributeString("SCORE", "0.0");
                        }
                        else
                        {
                            writer.WriteAttributeString("SCORE", pepPrec.statistics.pepScore.ToString("F4"));
                        }

                        string curType;

                        // The listed special types keep their own type string, glyco types become
                        // "PTM", and any other type becomes "PTM" only when a phosphorylation was
                        // found above.
                        switch (pepPrec.pepMatchType)
                        {
                            case PepPrecursorProductMatch.MatchType.DiSulfide:
                            case PepPrecursorProductMatch.MatchType.InSource:
                            case PepPrecursorProductMatch.MatchType.NeutralLoss_H2O:
                            case PepPrecursorProductMatch.MatchType.NeutralLoss_NH3:
                            case PepPrecursorProductMatch.MatchType.NeutralLoss_H3PO4:
                            case PepPrecursorProductMatch.MatchType.NeutralLoss_Phos:
                                curType = PepPrecursorProductMatch.MatchTypeToString(pepPrec.pepMatchType);
                                break;

                            case PepPrecursorProductMatch.MatchType.N_GlycoPeptide:
                            case PepPrecursorProductMatch.MatchType.O_GlycoPeptide:
                                curType = "PTM";
                                break;

                            default:
                                if (bGlyco || bPhospho)
                                {
                                    curType = "PTM";
                                }
                                else
                                {
                                    curType = PepPrecursorProductMatch.MatchTypeToString(pepPrec.pepMatchType);
                                }
                                break;
                        }

                        writer.WriteAttributeString("TYPE", curType);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement(); // End QUERY_MASS
                }
            }

            _progReporter.ReportProgress(100);
        }

        /// <summary>
        /// Numbers peptides in two passes. The first pass groups each match, except those of
        /// "Possible Phosphopeptides", under its precursor LE ID with a placeholder ID of 0. The
        /// second walks _le in enumeration order with a counter starting at 1: each match of an LE
        /// takes the next ID, stored in both the pair and the match's queryID, and is written as a
        /// PEPTIDE. An LE without matches still consumes one ID, recorded with a null match, but
        /// writes no PEPTIDE.
        /// </summary>
        void WritePeptidesToXML(XmlWriter writer, List<ProteinMatched> matchedProts, out Dictionary< int, List< Pair< int, PepPrecursorProductMatch > > > leIDToPeptideID )
        {
            _progReporter.ReportDescription("Writing Workflow: WritePeptides");
            _progReporter.ReportProgress(0);
            leIDToPeptideID = new Dictionary< int, List< Pair< int, PepPrecursorProductMatch > > >();

            // Progress steps once per protein in the first pass and once per LE in the second.
            int numProts = matchedProts.Count + _le.Count;
            _progReporter.SetupProgressIteration(1, numProts);

            foreach (ProteinMatched matchedProt in matchedProts)
            {
                _progReporter.IncrementProgress();
                if (matchedProt.protein.Entry == "Possible Phosphopeptides")
                    continue;

                foreach (PepPrecursorProductMatch pepPrecMatch in matchedProt.matches)
                {
                    List< Pair< int, PepPrecursorProductMatch > > pepList;
                    if ( !leIDToPeptideID.TryGetValue( pepPrecMatch.parentChild.Parent.ID, out pepList ) )
                    {
                        pepList = new List<Pair<int,PepPrecursorProductMatch>>();
                        leIDToPeptideID[pepPrecMatch.parentChild.Parent.ID] = pepList;
                    }
                    pepList.Add(PairUtil.MakePair( 0, pepPrecMatch ));
                }
            }

            // Example: LE A with two matches, LE B with none and LE C with one give A the IDs 1
            // and 2 (two PEPTIDEs), B the ID 3 (no PEPTIDE) and C the ID 4, so PEPTIDE and
            // QUERY_MASS IDs line up.
            int curPepMatchID = 1;
            foreach (AmrtData leData in _le.Values)
            {
                _progReporter.IncrementProgress();
                if ( leData == null )
                    continue;

                List< Pair< int, PepPrecursorProductMatch > > pepList;
                if ( leIDToPeptideID.TryGetValue( leData.ID, out pepList ) )
                {
                    foreach ( var tuple in pepList )
                    {
                        tuple.First = curPepMatchID;
                        PepPrecursorProductMatch pepMatch = tuple.Second;
                        pepMatch.queryID = curPepMatchID;
                        WritePeptideToXML(writer, pepMatch);
                        curPepMatchID++;
                    }
                }
                else
                {
                    pepList = new List<Pair<int, PepPrecursorProductMatch>>();
                    leIDToPeptideID[leData.ID] = pepList;
                    pepList.Add( new Pair<int, PepPrecursorProductMatch>( curPepMatchID, null ) );
                    curPepMatchID++;
                }

            }
            _progReporter.ReportProgress(100);
        }

        void WritePeptideToXML(XmlWriter writer, PepPrecursorProductMatch pep)
        {
            writer.WriteStartElement("PEPTIDE");   
            string pepMatchID = pep.queryID.ToString();
            writer.WriteAttributeString("ID", pepMatchID);
            writer.WriteAttributeString("PROT_ID", pep.pepData.sequence.Protein.Key.ToString());
            // QUERY_MASS_ID equals the peptide ID because PEPTIDE and QUERY_MASS entries are
            // numbered from the same counter.
            writer.WriteAttributeString("QUERY_MASS_ID", pepMatchID);

            // Glyco matches report rawPepMass; all other matches report the mass from pepData.
            if (pep.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide ||
                pep.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide)
            {
                writer.WriteAttributeString("MASS", pep.rawPepMass.ToString("F4"));
            }
            else
            {
                writer.WriteAttributeString("MASS", pep.pepData.Mass.ToString("F4"));
            }
            ProteinData.SubSequence peptide = pep.pepData.sequence;
            writer.WriteAttributeString("SEQUENCE", peptide.ToString());

            // TYPE is "PTM" when the match statistics flag it, otherwise the match type's string.
            string curType = pep.statistics.isPTM ? "PTM" : PepPrecursorProductMatch.MatchTypeToString(pep.pepMatchType);

            writer.WriteAttributeString("TYPE", curType);

            foreach (Modification pepMod in pep.pepData.Modifications)
            {
                writer.WriteStartElement("MATCH_MODIFIER");
                {
                    writer.WriteAttributeString("NAME", ModificationDescription.GetMod(pepMod.iModDescription).Name);
                    int position = pepMod.position;
                    // A negative position holds the bitwise complement of the index, so it is
                    // restored first and then made one-based: -3 becomes 2 and is written as 3,
                    // while 0 is written as 1.
                    if (position < 0) position = ~position;
                    writer.WriteAttributeString("POS", (position + 1).ToString());
                }
                writer.WriteEndElement(); // End MATCH_MODIFIER
            }
            writer.WriteEndElement(); // End PEPTIDE
        }

        /// <summary>
        /// Writes one PRODUCT for each distinct matched fragment and stores its ID in every matched
        /// ProductMatch's prodIndex, for SEQUENCE_MATCH to reference. Fragments are grouped by HE
        /// ion ID, and within one ion they count as the same when kind, position and loss all
        /// agree. IDs count up from 1 in order of first appearance; the "Possible Phosphopeptides"
        /// entry is skipped.
        /// </summary>
        void WriteProductsToXML(XmlWriter writer, List<ProteinMatched> matchedProts)
        {
            _progReporter.ReportDescription("Writing Workflow: WriteProducts");
            _progReporter.ReportProgress(0);
            Dictionary<int, List<PepPrecursorProductMatch.ProductMatch>> heEMRTIDtoProdMatches = new Dictionary<int, List<PepPrecursorProductMatch.ProductMatch>>();
            int curProdID = 1;

            int numProts = matchedProts.Count;
            _progReporter.SetupProgressIteration(1, numProts);

            foreach (ProteinMatched matchedProt in matchedProts)
            {
                _progReporter.IncrementProgress();
                if (matchedProt.protein.Entry == "Possible Phosphopeptides")
                    continue;

                foreach (PepPrecursorProductMatch pepMatch in matchedProt.matches)
                {
                    foreach (PepPrecursorProductMatch.ProductMatch prodMatch in pepMatch.products)
                    {
                        if (prodMatch.Status == PepPrecursorProductMatch.State.Matched)
                        {
                            bool alreadyWritten = false;
                            List<PepPrecursorProductMatch.ProductMatch> prodList;
                            if (!heEMRTIDtoProdMatches.TryGetValue(prodMatch.product.ID, out prodList))
                            {
                                prodMatch.prodIndex = curProdID;
                                prodList = new List<PepPrecursorProductMatch.ProductMatch>();
                                heEMRTIDtoProdMatches[prodMatch.product.ID] = prodList;
                            }
                            else
                            {
                                // Example: HE ion 42 matched as y5 in one peptide and as y5 again
                                // in another yields one PRODUCT whose ID both share; a third match
                                // that reads it as b3 gets a new PRODUCT.
                                foreach (PepPrecursorProductMatch.ProductMatch tmpMatch in prodList)
                                {
                                    if (tmpMatch.fragment.Kind == prodMatch.fragment.Kind &&
                                        tmpMatch.fragment.position == prodMatch.fragment.position &&
                                        tmpMatch.fragment.Loss == prodMatch.fragment.Loss)
                                    {
                                        alreadyWritten = true;
                                        prodMatch.prodIndex = tmpMatch.prodIndex;
                                        break;
                                    }
                                }
                            }

                            // Only a new fragment is stored, written and given an ID.
                            if (!alreadyWritten)
                            {
                                prodMatch.prodIndex = curProdID;
                                prodList.Add(prodMatch);
                                WriteProductToXML(writer, pepMatch, prodMatch, curProdID);
                                curProdID++;
                            }
                        }
                    }
                }
            }
            _progReporter.ReportProgress(100);
        }

        void WriteProductToXML(XmlWriter writer, PepPrecursorProductMatch pepMatch,
            PepPrecursorProductMatch.ProductMatch prodMatch, int prodID)
        {
            writer.WriteStartElement("PRODUCT");
            AmrtData fragData = prodMatch.product;
            writer.WriteAttributeString("ID", prodID.ToString());
            writer.WriteAttributeString("HE_EMRT_ID", fragData.ID.ToString());
            writer.WriteAttributeString("BY_TYPE", prodMatch.fragment.Kind.ToString());
            writer.WriteAttributeString("BY_INDEX", prodMatch.fragment.position.ToString());
            writer.WriteAttributeString("DB_MHPLUS", prodMatch.fragment.Mass.ToString("F4"));
            writer.WriteAttributeString("CHARGE", ((float)(fragData.Charge)).ToString("F2"));
            writer.WriteAttributeString("INTENSITY", fragData.Counts.ToString());
            writer.WriteAttributeString("MASS", fragData.MassOrig.ToString("F4"));

            // The errors compare the calibrated HE mass with the theoretical fragment mass: 1000.5
            // against 1000.0 gives 0.5 Da and 500 ppm.
            double massErrDA = fragData.MassCal - prodMatch.fragment.Mass;
            double massErrPPM = 1000000 * massErrDA / prodMatch.fragment.Mass;

            writer.WriteAttributeString("MASS_ERROR", massErrDA.ToString("F4"));
            writer.WriteAttributeString("MASS_ERROR_PPM", massErrPPM.ToString("F4"));

            // Both errors are precursor minus fragment, so a fragment that elutes later than its
            // precursor gives a negative RT_ERROR.
            float fragRTErr = pepMatch.parentChild.Parent.RetT - fragData.RetT;
            writer.WriteAttributeString("RT_ERROR", fragRTErr.ToString("F4"));
            writer.WriteAttributeString("RETENTION_TIME", fragData.RetT.ToString("F4"));

            float fragMobErr = pepMatch.parentChild.Parent.Mobility - fragData.Mobility;
            if (_hasMobilityData)
            {
                writer.WriteAttributeString("DRIFT_ERROR", fragMobErr.ToString("F4"));
                writer.WriteAttributeString("DRIFT", fragData.Mobility.ToString("F4"));
            }

            if (_hasFractionData)
            {
                writer.WriteAttributeString("FRACTION", fragData.iFrac.ToString());
                writer.WriteAttributeString("NUM_FRAC", fragData.numFrac.ToString());
            }

            string lossType;
            // LOSS_TYPE appears only for a real neutral loss whose string is non-empty.
            if (prodMatch.fragment.Loss != Neutral.LossType.None)
            {
                lossType = Neutral.LossTypeToString(prodMatch.fragment.Loss);
                if (!String.IsNullOrEmpty(lossType))
                {
                    writer.WriteAttributeString("LOSS_TYPE", lossType);
                }
            }

            // Uses the same interference labels as QUERY_MASS, applied to the product's own
            // correction state.
            if (_isLabeled)
            {
                if (prodMatch.InterferrenceCorrection == PepPrecursorProductMatch.InterferenceCorrectionType.Removed)
                {
                    writer.WriteAttributeString("TYPE", "REMOVED");
                }
                else if (prodMatch.InterferrenceCorrection == PepPrecursorProductMatch.InterferenceCorrectionType.Inferred)
                {
                    writer.WriteAttributeString("TYPE", "INFERRED");
                    writer.WriteAttributeString("PAIR_INTEN", "0");
                }
            }

            writer.WriteEndElement(); // End PRODUCT
        }

        /// <summary>
        /// Writes every fixed modification and then every variable one, each as an
        /// ANALYSIS_MODIFIER; STATUS comes from the modification's own IsFixed flag, not from which
        /// list held it.
        /// </summary>
        void WriteModifiersToXML(XmlWriter writer)
        {
            foreach (int mod in _processingParams.FixedModifications)
            {
                WriteModifierToXML(writer, ModificationDescription.GetMod( mod ));
            }
            foreach (int mod in _processingParams.VariableModifications)
            {
                WriteModifierToXML(writer, ModificationDescription.GetMod( mod ));
            }
        }

        void WriteModifierToXML(XmlWriter writer, ModificationDescription mod)
        {
            writer.WriteStartElement("ANALYSIS_MODIFIER");
            writer.WriteAttributeString("ENRICHED", ((mod.IsEnriched) ? "TRUE" : "FALSE"));
            writer.WriteAttributeString("STATUS", ((mod.IsFixed) ? "FIXED" : "VARIABLE"));

            writer.WriteStartElement("MODIFIER");
            writer.WriteAttributeString("MCAT_REAGENT", mod.McatReagent);
            writer.WriteAttributeString("NAME", mod.Name);
            writer.WriteStartElement("MODIFIES");
            // APPLIES_TO is "ALL" when the modification applies to every residue, otherwise its
            // residue list; DELTA_MASS uses the default numeric format rather than F4.
            writer.WriteAttributeString("APPLIES_TO", ((mod.AppliesToAll) ? "ALL" : mod.AacidsAppliesTo));
            writer.WriteAttributeString("DELTA_MASS", mod.MassDifference.ToString());
            writer.WriteAttributeString("TYPE", ModificationDescription.ModPosTypeToString(mod.Type));
            writer.WriteEndElement(); // End MODIFIES

            writer.WriteEndElement(); // End MODIFIER
            writer.WriteEndElement(); // End ANALYSIS_MODIFIER
        }
    }
}
