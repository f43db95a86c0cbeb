/*
 * Writes a protein search result into a binary table file. A schema is built first, and then every
 * table is added through one BinaryFileWriter. When an input reader is given, a fixed set of its
 * peak-detection, deisotoping, binning and acquisition tables is copied through, and its
 * ProcessingProgram rows are kept with a new row appended. Without a reader, a default set of
 * table schemas is declared. Lookup tables for enum codes, the search parameters and the database
 * description follow, and last come the calibration, protein, homolog, peptide, precursor,
 * fragment and product-match tables, whose cross-references rely on counters that walk the matches
 * in one shared order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelor.Schema;
using Talrelor.Utilities;
using BinaryFormat;
using System.IO;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Holds the run parameters and the full protein list; each call to Write produces one file
    /// from them.
    /// </summary>
    class BinarySearchResultWriter
    {
        /// <summary>
        /// proteins is the whole protein list, not only the matched ones; WriteParams filters it by
        /// the matched keys and also searches it for the absolute-quantitation protein.
        /// </summary>
        public BinarySearchResultWriter(InputParams inParams, List<ProteinData> proteins)
        {
            _inParams = inParams;
            _proteins = proteins;
        }
        /// <summary>
        /// homologListPerProteinKey maps a protein key to the keys of proteins grouped with it, and
        /// is consulted only when building the HomologMatch table. The steps run in a fixed order:
        /// schema, copied tables, ProcessingProgram, enum lookups, parameters, results.
        /// </summary>
        public void Write(string filename, BinaryFileReader reader, List<ProteinMatched> matched, Calibration cal, Dictionary<int, Set<int>> homologListPerProteinKey)
        {
            // The schema is built from the same reader before the writer is opened, so it already
            // declares each table the copy loop below pulls across.
            var schema = CreateSchema(reader);
            using (var writer = new BinaryFileWriter(filename, schema))
            {
                List<ProcessingProgram> programs;
                // reader may be null, in which case no tables are copied and the program history
                // starts empty.
                if (reader != null)
                {
                    foreach (var name in reader.TableNames)
                    {
                        // ProcessingProgram is left out of the copy because its rows are written
                        // again below with a new entry appended.
                        if (string.CompareOrdinal(name, "ProcessingProgram") != 0)
                        {
                            // This name list must stay identical to the one in CreateSchema, since
                            // the tables copied here are exactly those whose schemas CreateSchema
                            // copied from the reader.
                            if (string.CompareOrdinal(name, "PeakDetectResult") == 0
                                || string.CompareOrdinal(name, "PeakDetectParameter") == 0 || string.CompareOrdinal(name, "BinParameter") == 0
                                || string.CompareOrdinal(name, "DeIsotopeParameter") == 0 || string.CompareOrdinal(name, "DeIsotopeResult") == 0
                                || string.CompareOrdinal(name, "CSOffset") == 0 || string.CompareOrdinal(name, "InstrumentInfo") == 0
                                || string.CompareOrdinal(name, "AcquisitionParameter") == 0 || string.CompareOrdinal(name, "AmrtAcquisition") == 0
                                || string.CompareOrdinal(name, "BinResult") == 0)
                            {
                                writer.CopyTable(reader, name);
                            }
                        }
                    }
                    // Existing rows are kept, so each program that processes the file adds one
                    // more row to the history.
                    programs = new List<ProcessingProgram>(reader.GetRecords<ProcessingProgram>());
                }
                else
                {
                    programs = new List<ProcessingProgram>();
                }

                var buildDateTime = _inParams.BuildDateTime;
                // This id is stored both on the new ProcessingProgram row and, through
                // WriteSearchResults, on the single SearchResult row, tying the results to this
                // run.
                var procId = Guid.NewGuid();

                programs.Add(new ProcessingProgram
                {
                    program = "IADBs",
                    version = _inParams.Version,
                    cmdline = _inParams.CommandLine,
                    overrideCmdline = _inParams.OverrideCommandLine,
                    compileTimeStamp = buildDateTime.ToUniversalTime(),
                    processDateTime = DateTime.Now.ToUniversalTime(),
                    ProcessorID = procId
                });

                var programsBinary = programs.Select(program => program.ToBinary());
                // The count is taken after the append, so it is the number of copied rows plus
                // one.
                writer.AddTable<ProcessingProgram>(programsBinary, (uint)programs.Count);

                // The enum lookup tables and the parameter tables are written before the result
                // tables whose columns hold their numeric codes and IDs.
                WriteEnumTables(writer);
                WriteParams(writer, matched);

                WriteSearchResults(writer, matched, cal, procId, homologListPerProteinKey);
            }
        }
        /// <summary>
        /// Declares every table the file will hold under the schema name "SearchResult", version
        /// 1.0. With a reader, the whitelisted schemas are copied from it, and ProcessingProgram's
        /// schema is added from the local type when the reader has that table. Without a reader, a
        /// fixed default set is declared. The enum, parameter and result schemas that follow are
        /// added in both cases.
        /// </summary>
        DbSchema CreateSchema(BinaryFileReader reader)
        {
            DbSchema schema = new DbSchema("SearchResult", 1, 0);
            if (reader != null)
            {
                foreach (var name in reader.TableNames)
                {
                    // In the else branch, ProcessingProgram's schema comes from the local type
                    // rather than the reader, matching the table that Write builds from
                    // ProcessingProgram objects.
                    if (string.CompareOrdinal(name, "ProcessingProgram") != 0)
                    {
                        if (string.CompareOrdinal(name, "PeakDetectResult") == 0
                            || string.CompareOrdinal(name, "PeakDetectParameter") == 0 || string.CompareOrdinal(name, "BinParameter") == 0
                            || string.CompareOrdinal(name, "DeIsotopeParameter") == 0 || string.CompareOrdinal(name, "DeIsotopeResult") == 0
                            || string.CompareOrdinal(name, "CSOffset") == 0 || string.CompareOrdinal(name, "InstrumentInfo") == 0
                            || string.CompareOrdinal(name, "AcquisitionParameter") == 0 || string.CompareOrdinal(name, "AmrtAcquisition") == 0
                            || string.CompareOrdinal(name, "BinResult") == 0)
                        {
                            schema.CopyTableSchema(reader, name);
                        }
                    }
                    else
                    {
                        schema.AddTableSchema(typeof(ProcessingProgram));
                    }
                }
            }
            else
            {
                // These are the default schemas declared when no input file is supplied.
                schema.AddTableSchema(typeof(PeakDetectParameter));
                schema.AddTableSchema(typeof(PeakDetectResult));
                schema.AddTableSchema(typeof(ProcessingProgram));
                schema.AddTableSchema(typeof(AMRT));
                schema.AddTableSchema(typeof(PrecursorProduct));
            }

            // Added for every file. Apart from the retention-time model tables, which no method
            // here writes directly, each of these is filled by a call in WriteEnumTables,
            // WriteParams, AddDigestTables or WriteSearchResults.
            schema.AddTableSchema(typeof(ParsingTypeEnum));
            schema.AddTableSchema(typeof(DistractionTypeEnum));
            schema.AddTableSchema(typeof(TermSideTypeEnum));
            schema.AddTableSchema(typeof(ModificationPositionTypeEnum));
            schema.AddTableSchema(typeof(PepMatchTypeEnum));
            schema.AddTableSchema(typeof(PeptideTypeEnum));
            schema.AddTableSchema(typeof(FragmentTypeEnum));
            schema.AddTableSchema(typeof(LossTypeEnum));
            schema.AddTableSchema(typeof(CuratedTypeEnum));
            schema.AddTableSchema(typeof(DbSource));
            schema.AddTableSchema(typeof(Talrelor.Schema.Digest));
            schema.AddTableSchema(typeof(Talrelor.Schema.CleavageDescription));
            schema.AddTableSchema(typeof(AAPosition));
            schema.AddTableSchema(typeof(ModificationType));
            schema.AddTableSchema(typeof(Talrelor.Schema.Protein));
            schema.AddTableSchema(typeof(SearchParam));
            schema.AddTableSchema(typeof(SearchModification));
            schema.AddTableSchema(typeof(SearchResult));
            schema.AddTableSchema(typeof(MassCal));
            schema.AddTableSchema(typeof(RTModelCalAdditiveLinear));
            schema.AddTableSchema(typeof(RTModelCalAdditiveModifiedLinearNTerm));
            schema.AddTableSchema(typeof(LinearFit));
            schema.AddTableSchema(typeof(Coef));
            schema.AddTableSchema(typeof(AACoef));
            schema.AddTableSchema(typeof(AACoefSet));
            schema.AddTableSchema(typeof(RTModelStats));
            schema.AddTableSchema(typeof(RTModelMedianDeltaT));
            schema.AddTableSchema(typeof(Talrelor.Schema.ProteinMatch));
            schema.AddTableSchema(typeof(Talrelor.Schema.PepsInProtein));
            schema.AddTableSchema(typeof(Component));
            schema.AddTableSchema(typeof(Talrelor.Schema.Modification));
            schema.AddTableSchema(typeof(Talrelor.Schema.Peptide));
            schema.AddTableSchema(typeof(PrecursorMatch));
            schema.AddTableSchema(typeof(Talrelor.Schema.Fragment));
            schema.AddTableSchema(typeof(Talrelor.Schema.ProductMatch));
            schema.AddTableSchema(typeof(HomologMatch));
            schema.AddTableSchema(typeof(Talrelor.Schema.ProteinPeptides));

            return schema;
        }

        /// <summary>
        /// Writes the result tables in a fixed sequence. Row IDs are counters that start at zero,
        /// and several tables are built by walking matched and each protein's matches in the same
        /// order. Because of this, PeptideID, PrecursorMatchID and a match's position line up
        /// across the Peptide, ProteinPeptides and PrecursorMatch tables, and FragmentID lines up
        /// with ProductMatchID. Reordering or filtering one of these walks without the others
        /// breaks those links.
        /// </summary>
        private void WriteSearchResults(BinaryFileWriter writer, List<ProteinMatched> matched, Calibration cal, Guid guid, Dictionary<int, Set<int>> homologListPerProteinKey)
        {
            // SearchResult
            var searchResult = new SearchResult { ProcessorID = guid, AbsQuanResponseFactor = (float)_inParams.Parameters.UsedResponseFactor };
            // The other tables set SearchResultID to 0, which refers to this single row.
            writer.AddFixedTable(searchResult.ToEnumerable(), 1);

            var massCal = cal.MassCal;
            // One row is written per charge state when the calibration is good and has per-charge
            // RMS errors. Otherwise an empty MassCal table is still written, so the table always
            // exists in the file.
            if (massCal.IsGood && massCal.Rms_error_in_slope != null)
            {
                int key = 0;

                // Array index i maps to charge i + 1. A three-element Rms_error_in_slope therefore
                // gives rows for charges 1, 2 and 3 with MassCalID 0, 1 and 2. ToList runs the
                // projection once, so key advances exactly once per row.
                var massCals = Enumerable.Range(0, massCal.Rms_error_in_slope.Length)
                    .Select(curIndex => new { curIndex, charge = curIndex + 1 }).Select(
                        a => new MassCal
                        {
                            MassCalID = key++,
                            SearchResultID = 0,
                            IsGood = massCal.IsZGood(a.charge),
                            Charge = a.charge,
                            PPMSlope = massCal.SlopePerZ(a.charge),
                            PPMOffset = massCal.OffsetPerZ(a.charge),
                            RmsErrorSlope = massCal.Rms_error_in_slope[a.curIndex]
                        }).ToList();
                writer.AddFixedTable(massCals, (uint)massCals.Count);
            }
            else
            {
                var massCals = new List<MassCal>();
                writer.AddFixedTable(massCals, 0);
            }
            var rtModel = cal.RtModel;
            // The retention-time model writes its own tables through the same writer.
            rtModel.WriteToBinaryFile(writer);

            // Produces one row per matched protein, keyed by its protein key. AbsQuanNGrams is
            // absQuan times the protein mass times 1e-6: 100 fmol of a 50000 Da protein gives 100
            // × 50000 × 1e-6 = 5.
            var protResults = matched.Select(matchedIn => new Talrelor.Schema.ProteinMatch
                {
                    ProteinMatchID = matchedIn.protein.Key,
                    Score = matchedIn.stats.protScore,
                    AbsQuanNGrams = (float)(matchedIn.stats.absQuan * matchedIn.protein.Mass * 1e-6),
                    AbsQuanFMoles = matchedIn.stats.absQuan,
                    Coverage = matchedIn.stats.sequenceCoverage,
                    CuratedType = matchedIn.stats.autoCurate,
                    PepMatches = matchedIn.stats.numPepMatches,
                    VarModMatches = matchedIn.stats.numVarModMatches,
                    FragMatches = matchedIn.stats.numFragMatches,
                    PepTotal = matchedIn.protein.NumRawTargets,
                    RmsMassErrPrec = matchedIn.stats.rmsMassErrPrec,
                    RmsMassErrProd = matchedIn.stats.rmsMassErrProd,
                    RmsRtErrProd = (float)matchedIn.stats.rmsRTErrProd
                }
            );

            writer.AddFixedTable(protResults, (uint)matched.Count);

            // build a dictionary of protResults
            var protResDict = new Dictionary<int, ProteinMatched>();
            // Dictionary.Add throws on a repeated key, so two matches with the same protein key
            // stop the write here.
            for (int i = 0; i < matched.Count; i++)
            {
                var pm = matched[i];
                protResDict.Add(pm.protein.Key, pm);
            }

            // write the homologs
            int homKey = 0;
            List<HomologMatch> homologList = new List<HomologMatch>();

            // HomologMatchID identifies a group, not a row. A group's first row names the protein
            // that heads it, and further rows with the same ID name its homologs that are in
            // matched and have no unique peptides.
            foreach (var pm in matched)
            {
                var protKey = pm.protein.Key;

                // if this protein does not contain unique peptides then check if it is contained within other proteins
                if (!pm.stats.hasUniquePeptides)
                {
                    if (homologListPerProteinKey.TryGetValue(protKey, out var homologous))
                    {
                        bool isSubsumed = false;

                        foreach (var otherProtKey in homologous)
                        {
                            // Homologs that are not in matched are ignored.
                            if (protResDict.TryGetValue(otherProtKey, out var protLarger))
                            {
                                if (protLarger.stats.hasUniquePeptides || (otherProtKey < protKey))
                                {
                                    isSubsumed = true;
                                    break;
                                }
                            }
                        }

                        if (isSubsumed)
                            continue;
                    }
                }

                // homKey is incremented here, so homKey - 1 below is this group's ID.
                homologList.Add(new HomologMatch { HomologMatchID = homKey++, SearchResultID = 0, ProteinMatchID = protKey });

                if (homologListPerProteinKey.ContainsKey(protKey))
                {
                    if (homologListPerProteinKey.TryGetValue(protKey, out var homologous))
                    {
                        foreach (var otherProtKey in homologous)
                        {
                            if (protResDict.TryGetValue(otherProtKey, out var protHom))
                            {
                                // Homologs with unique peptides head their own groups and are not
                                // listed as members.
                                if (!protHom.stats.hasUniquePeptides)
                                    homologList.Add(new HomologMatch() { HomologMatchID = homKey - 1, SearchResultID = 0, ProteinMatchID = protHom.protein.Key });
                            }
                        }
                    }
                }
            }

            writer.AddFixedTable(homologList, (uint)homologList.Count);

            // The sequence is materialised first so its count can be passed alongside it.
            var pepsInProtein = GetPepsInProtein(matched).ToList();
            writer.AddFixedTable(pepsInProtein, (uint)pepsInProtein.Count);


            // Component
            var components = matched.SelectMany(prot => prot.matches, (prot, pep) => new { prot, pep })
      .Where(pm => pm.pep.ParentMatch == null).Select(a => new Component { ComponentID = a.pep.componentID, AASequence = a.pep.pepData.sequence.ToString() }).ToList();
            var componentsBinary = components.Select(component => component.ToBinary());
            writer.AddTable<Component>(componentsBinary, (uint)components.Count);

            // Modification 
            int modKey = 0;
            // Uses the same filter as Component, so modifications are written only for the
            // components listed above. A negative position is stored as its bitwise complement: -1
            // becomes 0 and -3 becomes 2. Non-negative positions are kept as they are.
            var mods = matched.SelectMany(prot => prot.matches, (prot, pep) => new { prot, pep })
                .Where(pm => pm.pep.ParentMatch == null).SelectMany(a => a.pep.pepData.Modifications, (a, mod) =>
                   new Talrelor.Schema.Modification
                   {
                       ModificationID = modKey++,
                       ComponentID = a.pep.componentID,
                       SequencePosition = mod.position < 0 ? ~mod.position : mod.position,
                       ModificationTypeID = mod.iModDescription
                   }).ToList();

            writer.AddFixedTable(mods, (uint)mods.Count);

            // Peptide and ProteinPeptides
            int numPeptideMatches = matched.SelectMany(prot => prot.matches, (prot, pep) => pep).Count();
            // peptideKey is advanced inside CreatePeptideResult as the writer enumerates, so it is
            // reset before each walk. Both walks visit matches in the same order, which gives a
            // match's ProteinPeptides row the same PeptideID as its Peptide row.
            peptideKey = 0;
            var peptides = matched.SelectMany(prot => prot.matches, (prot, pep) => CreatePeptideResult(prot, pep));
            writer.AddFixedTable(peptides, (uint)numPeptideMatches);

            peptideKey = 0;
            var proteinPeptides = matched.SelectMany(prot => prot.matches, (prot, pep) => CreateProteinPeptideResult(prot, pep));
            writer.AddFixedTable(proteinPeptides, (uint)numPeptideMatches);

            // PrecursorMatch
            int precursorKey = 0;
            // PrecursorMatchID counts all peptide matches in the same order as PeptideID, so
            // precursor i and peptide i describe the same match. PercentIntenProdPrec is the ratio
            // times 100, capped at 100: a ratio of 0.42 gives 42, and 1.3 gives 100.
            var precursors = matched.SelectMany(prot => prot.matches, (prot, pep) => new { prot, pep })
                .Select(pm => new { pm, curKey = precursorKey++ }).Select(a =>
                    new PrecursorMatch()
                    {
                        PrecursorMatchID = a.curKey,
                        Score = a.pm.pep.statistics.pepScore,
                        PepMatchType = (byte)a.pm.pep.pepMatchType, // PepPrecursorProductMatch.MatchType 
                        IsPTM = a.pm.pep.statistics.isPTM,
                        CuratedType = a.pm.pep.statistics.autoCurate,
                        AmrtID = a.pm.pep.parentChild.Parent.ID,
                        DeIsotopeResultID = 0, // This table is no longer mandatory - or at all used.
                        MassErrorDa = a.pm.pep.statistics.massErrDA,
                        MassErrorPPM = a.pm.pep.statistics.massErrPPM,
                        RTError = a.pm.pep.statistics.rtError,
                        RmsRTError = (float)a.pm.pep.statistics.rmsRTErr,
                        RmsMassError = (float)a.pm.pep.statistics.rmsMassErr,
                        RmsFWHMDelta = (float)a.pm.pep.statistics.rmsFWHMDelta,
                        PercentIntenProdPrec = a.pm.pep.statistics.ratioIntenProdPrec > 1.0 ? 100.0f : a.pm.pep.statistics.ratioIntenProdPrec * 100.0f,
                        FragmentString = a.pm.pep.statistics.fragmentStr
                    }).Select(prec => prec.ToBinary());
            writer.AddTable<PrecursorMatch>(precursors, (uint)numPeptideMatches);

            // Fragment and ProductMatch
            int numProductMatches = matched.SelectMany(prot => prot.matches, (prot, pep) => pep).SelectMany(pep => pep.products).Where(prod => prod.Status == PepPrecursorProductMatch.State.Matched).Count();
            int fragmentKey = 0;
            // Resets the counter, which the precursor walk has already advanced during
            // enumeration.
            precursorKey = 0;
            peptideKey = 0;
            // FragmentID is a running count of matched products across all peptide matches, in
            // match order and then product order.
            var fragments = matched.SelectMany(prot => prot.matches, (prot, pep) => new { prot, pep })
                .Select(pm => new { pm, curKey = precursorKey++ }).SelectMany(numbered => numbered.pm.pep.products, (numbered, prod) => new { numbered, prod })
                .Where(a => a.prod.Status == PepPrecursorProductMatch.State.Matched)
                .Select(a => new Talrelor.Schema.Fragment()
                {
                    FragmentID = fragmentKey++,
                    ComponentID = a.numbered.pm.pep.componentID,
                    DbMHPlus = a.prod.fragment.Mass,
                    LossType = (byte)a.prod.fragment.Loss,
                    FragmentType = (byte)a.prod.fragment.Kind,
                    FragmentIndex = a.prod.fragment.position
                });
            writer.AddFixedTable(fragments, (uint)numProductMatches);

            precursorKey = 0;
            int productKey = 0;
            // Repeats the fragment walk with the same filter, so ProductMatchID k pairs with
            // FragmentID k. curPrecId is the peptide match's position, which equals its
            // PrecursorMatchID because precursorKey was reset to zero just before.
            var productMatches = matched.SelectMany(prot => prot.matches, (prot, pep) => new { prot, pep })
                .Select(a => new { pm = a, curPrecId = precursorKey++ }).SelectMany(prec => prec.pm.pep.products, (prec, prod) => new { prec, prod })
                .Where(a => a.prod.Status == PepPrecursorProductMatch.State.Matched)
                .Select(pm => new { match = pm, curKey = productKey++ }).Select(a => new Talrelor.Schema.ProductMatch()
                {
                    ProductMatchID = a.curKey,
                    PrecursorMatchID = a.match.prec.curPrecId,
                    AmrtID = a.match.prod.product.ID,
                    MassErrorDa = a.match.prod.massErrProdDA,
                    MassErrorPPM = a.match.prod.massErrProdPPM,
                    RTError = a.match.prod.retTError,
                    DriftError = a.match.prod.driftError,
                    DeisotopeResultID = 0
                });
            writer.AddFixedTable(productMatches, (uint)numProductMatches);
        }

        /// <summary>
        /// Writes the database, digest, modification-type, protein, search-parameter and
        /// search-modification tables. The single-row tables use ID 0, and SearchParam refers to
        /// that ID for its database and digest.
        /// </summary>
        private void WriteParams(BinaryFileWriter writer, List<ProteinMatched> matched)
        {
            // write the database.
            var dbSource = new DbSource
            {
                DatabaseID = 0,
                Name = Path.GetFileNameWithoutExtension(_inParams.InputOutputParams.ProteinReaderParams.ProteinFastAFile),
                Path = _inParams.InputOutputParams.ProteinReaderParams.ProteinFastAFile,
                ParsingType = (int)FasFileReader.GetFastAHeaderType(_inParams.InputOutputParams.ProteinReaderParams.FastAFormat),
                DistractionType = (int)_inParams.InputOutputParams.ProteinReaderParams.dbType,
                DistractionMultiplier = _inParams.InputOutputParams.ProteinReaderParams.RandomMultipler
            };
            writer.AddFixedTable(dbSource.ToEnumerable(), 1);

            // write the digest params
            var digests = _inParams.Parameters.Digests;
            AddDigestTables(writer, digests);

            // Writes one row per known modification, keyed by its Key, with an empty
            // ChemicalFormula.
            var modTypes = ModificationDescription.GetModifications().Select(mod => new ModificationType()
            {
                ModificationTypeID = mod.Key,
                Name = mod.Name,
                DeltaMass = mod.MassDifference,
                Description = mod.Name,
                IsFixed = mod.IsFixed,
                AppliesTo = mod.AacidsAppliesTo,
                AppliesToAll = mod.AppliesToAll,
                IsIsotopic = mod.IsLabeled,
                IsPhosphoMod = mod.IsPhosphoMod,
                IsEnriched = mod.IsEnriched,
                ModificationPositionType = (int)mod.Type,
                ChemicalFormula = ""
            });
            // The row count comes from ModificationDescription.Count, so it has to equal the
            // number of modifications that GetModifications returns.
            writer.AddFixedTable(modTypes, (uint)ModificationDescription.Count);

            // write out protein results
            var protLookup = matched.ToDictionary(match => match.protein.Key);
            // Only proteins that have a match are written, in _proteins order. The count passed is
            // the number of distinct matched keys, which equals the number of rows only when each
            // such key occurs exactly once in _proteins.
            var protResults = _proteins.Where(protein => protLookup.ContainsKey(protein.Key)).
                Select(protein =>
                new Talrelor.Schema.Protein
                {
                    ProteinID = protein.Key,
                    Header = protein.Header,
                    Sequence = protein.Sequence,
                    Accession = protein.Accession,
                    Entry = protein.Entry,
                    Description = protein.Description,
                    IsDistraction = !(protein.Type == ProteinData.DBType.Regular),
                    MolecularWeight = protein.Mass,
                    Pi = (float)protein.PI
                });
            var proteinBinary = protResults.Select(prot => prot.ToBinary());
            writer.AddTable<Talrelor.Schema.Protein>(proteinBinary, (uint)protLookup.Keys.Count);

            // Stays -1 when no absolute-quantitation protein is named or no header contains the
            // text. Otherwise it is the key of the first protein in _proteins, matched or not,
            // whose header contains the given text, compared case-sensitively.
            int absQuanProteinId = -1;
            if (!string.IsNullOrEmpty(_inParams.Parameters.ProteinForAbsQuan))
            {
                for (int i = 0; i < _proteins.Count; i++)
                {
                    var protein = _proteins[i];
                    if (protein.Header.Contains(_inParams.Parameters.ProteinForAbsQuan))
                    {
                        absQuanProteinId = protein.Key;
                        break;
                    }
                }
            }

            // DatabaseID 0 and DigestID 0 point at the single DbSource row and the first Digest
            // row.
            var searchParams = new SearchParam
            {
                SearchParamID = 0,
                DatabaseID = 0,
                DigestID = 0,
                PrecursorWindowPPM = _inParams.Parameters.PrecMuWindowPPM,
                ProductWindowPPM = _inParams.Parameters.ProdMuWindowPPM,
                MinProductPerPeptide = _inParams.Parameters.NumBYLMin,
                MinPeptidePerProtein = _inParams.Parameters.NumPepMin,
                MinProductPerProtein = _inParams.Parameters.NumBYLOfProtMin,
                FalsePositiveRate = _inParams.Parameters.ProtFalsePositiveRateMax,
                AbsQuanProteinID = absQuanProteinId,
                AbsQuanProteinMoles = _inParams.Parameters.ProteinAmtForAbsQuan,
                AbsQuanManualResponseFactor = _inParams.Parameters.ResponseFactor,
                MaxProteinMass = _inParams.Parameters.MaxProteinMass,
                MaxVarModsPerPeptide = _inParams.Parameters.MaxVarMods
            };
            writer.AddFixedTable(searchParams.ToEnumerable(), 1);

            // SearchModificationID and ModificationTypeID are both the modification key, so each
            // search modification maps one-to-one onto a ModificationType row.
            var searchModifications =
                ModificationDescription.GetModifications().Select(
                    mod =>
                    new SearchModification
                        {
                            SearchModificationID = mod.Key,
                            ModificationTypeID = mod.Key,
                            Name = mod.Name,
                            SearchParamID = 0
                        });
            writer.AddFixedTable(searchModifications, (uint)ModificationDescription.Count);
        }

        /// <summary>
        /// Lazily yields, for each matched protein, a row for each peptide start index and each
        /// length held in that start's set. Lengths are grouped under their start index in a
        /// per-protein dictionary, and row order within a protein follows that dictionary's
        /// enumeration. DigestID is always 0.
        /// </summary>
        IEnumerable<Talrelor.Schema.PepsInProtein> GetPepsInProtein(List<ProteinMatched> protsMatched)
        {
            foreach (var prot in protsMatched)
            {
                var map = new Dictionary<int, Set<int>>();
                foreach (var pep in prot.matches)
                {
                    var seqStart = pep.pepData.sequence.Start;
                    var len = pep.pepData.sequence.Length;
                    // The first peptide seen at a given start creates that start's length set.
                    if (!map.TryGetValue(seqStart, out Set<int> lenSet))
                    {
                        lenSet = new Set<int>();
                        map.Add(seqStart, lenSet);
                    }

                    lenSet.Add(len);
                }

                foreach (var kvp in map)
                {
                    foreach(var len in kvp.Value)
                    {
                        yield return new Talrelor.Schema.PepsInProtein()
                        {
                            ProteinID = prot.protein.Key,
                            ProtStartIndex = kvp.Key,
                            SequenceLength = len,
                            DigestID = 0
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Digest i gets DigestID i, while CleavageID keeps counting across all digests. For
        /// example, two digests with two and one cleavages give CleavageIDs 0 and 1 for digest 0
        /// and 2 for digest 1. Each cleavage adds one IsCleave AAPosition row, plus one row for
        /// each excluded amino acid and one for each commonly missed amino acid, all carrying its
        /// CleavageID.
        /// </summary>
        void AddDigestTables(BinaryFileWriter writer, List<InputParams.DigestDescription> paramDigests)
        {
            var digests = new List<Talrelor.Schema.Digest>();
            var cleavages = new List<Talrelor.Schema.CleavageDescription>();
            var aaPositions = new List<AAPosition>();
            int key = 0;

            for (int i = 0; i < paramDigests.Count; ++i)
            {
                var digest = paramDigests[i];
                digests.Add(new Talrelor.Schema.Digest()
                {
                    DigestID = i,
                    Name = digest.Name,
                    MinAminoAcids = digest.minAAcids,
                    MaxAminoAcids = digest.maxAAcids,
                    MaxMissedCleavages = digest.missedCleavages
                });

                for (int j = 0; j < digest.Cleavages.Count; ++j)
                {
                    var cleavage = digest.Cleavages[j];
                    cleavages.Add(new Talrelor.Schema.CleavageDescription { CleavageID = key, DigestID = i });
                    aaPositions.Add(new AAPosition { AminoAcid = cleavage.CleaveAAcid.AAcid.ToString(), TermSideType = (int)cleavage.CleaveAAcid.Side, IsCleave = true, CleavageID = key });
                    for (int k = 0; k < cleavage.ExcludeAAcids.Count; ++k)
                    {
                        var aa = cleavage.ExcludeAAcids[k];
                        aaPositions.Add(new AAPosition { AminoAcid = aa.AAcid.ToString(), TermSideType = (int)aa.Side, IsExclude = true, CleavageID = key });
                    }
                    for (int k = 0; k < cleavage.CommonMissedCleavages.Count; ++k)
                    {
                        var aa = cleavage.CommonMissedCleavages[k];
                        aaPositions.Add(new AAPosition { AminoAcid = aa.AAcid.ToString(), TermSideType = (int)aa.Side, IsCommonMissed = true, CleavageID = key });
                    }
                    // Incremented only after the cleavage's AAPosition rows are added, so they all
                    // share its key.
                    key++;
                }
            }
            // The three tables are written only after every digest has been processed, because the
            // cleavage and position rows span all digests.
            writer.AddFixedTable(digests, (uint)digests.Count);
            writer.AddFixedTable(cleavages, (uint)cleavages.Count);
            writer.AddFixedTable(aaPositions, (uint)aaPositions.Count);
        }

        /// <summary>
        /// Writes name lookup tables for the numeric codes stored in the parameter and result
        /// tables. Most are generated from enum values, while the peptide and curated types come
        /// from fixed lists.
        /// </summary>
        void WriteEnumTables(BinaryFileWriter writer)
        {
            var parsingTypeEnum = FasFileReader.GetFastAHeaderTypes().Select(pt =>
                new ParsingTypeEnum { ParsingType = (int)pt, Name = pt.ToString() });
            // The row count is taken from the COUNT member rather than from the sequence itself.
            writer.AddFixedTable(parsingTypeEnum, (uint)FasFileReader.FastAHeaderType.COUNT);

            var distractTypeEnum = ((ProteinData.DBType[])Enum.GetValues(typeof(ProteinData.DBType))).Select(dt =>
                new DistractionTypeEnum { DistractionType = (int)dt, Name = dt.ToString() }).ToList();
            writer.AddFixedTable(distractTypeEnum, (uint)distractTypeEnum.Count);

            var termSideTypeEnum = ((InputParams.AAcidPosition.TermSide[])Enum.GetValues(
                typeof(InputParams.AAcidPosition.TermSide))).Select(ts =>
                new TermSideTypeEnum { TermSideType = (int)ts, Name = ts.ToString() }).ToList();
            writer.AddFixedTable(termSideTypeEnum, (uint)termSideTypeEnum.Count);

            var modPosTypeEnum = ((ModificationDescription.ModPositionType[])Enum.GetValues(
                typeof(ModificationDescription.ModPositionType))).Select(mt =>
                new ModificationPositionTypeEnum { ModificationPositionType = (int)mt, Name = mt.ToString() }).ToList();
            writer.AddFixedTable(modPosTypeEnum, (uint)modPosTypeEnum.Count);

            // Covers the values 0 through MatchType.Count − 1, each named by casting it to the
            // enum.
            var pepMatchTypeEnum = Enumerable.Range(0, (int)PepPrecursorProductMatch.MatchType.Count).Select(i => new PepMatchTypeEnum { PepMatchType = i, Name = ((PepPrecursorProductMatch.MatchType)(byte)i).ToString() });
            writer.AddFixedTable(pepMatchTypeEnum, (uint)PepPrecursorProductMatch.MatchType.Count);

            // These are the codes CreatePeptideResult assigns to PeptideType: 0 for plain, 1 for
            // in-source and 2 for neutral loss.
            var peptideTypeEnum = new List<PeptideTypeEnum>
            {
                new PeptideTypeEnum { PeptideType = 0, Name = "Peptide" },
                new PeptideTypeEnum { PeptideType = 1, Name = "InSource" },
                new PeptideTypeEnum { PeptideType = 2, Name = "NeutralLoss" }
            };
            writer.AddFixedTable(peptideTypeEnum, (uint)peptideTypeEnum.Count);

            var fragTypeEnum = ((Fragment.Type[])Enum.GetValues(typeof(Fragment.Type)))
                .Select(ft => new FragmentTypeEnum { FragmentType = (byte)ft, Name = ft.ToString() }).ToList();
            writer.AddFixedTable(fragTypeEnum, (uint)fragTypeEnum.Count);

            var lossTypeEnum = ((Neutral.LossType[])Enum.GetValues(typeof(Neutral.LossType)))
                .Select(mt => new LossTypeEnum { LossType = (byte)mt, Name = mt.ToString() }).ToList();
            writer.AddFixedTable(lossTypeEnum, (uint)lossTypeEnum.Count);

            // Fixed names for CuratedType codes 0 to 5.
            var curateTypeEnum = new List<CuratedTypeEnum>
            {
                new CuratedTypeEnum { CuratedType = 0, Name = "ManualGreen" },
                new CuratedTypeEnum { CuratedType = 1, Name = "AutoGreen" },
                new CuratedTypeEnum { CuratedType = 2, Name = "ManualYellow" },
                new CuratedTypeEnum { CuratedType = 3, Name = "AutoYellow" },
                new CuratedTypeEnum { CuratedType = 4, Name = "AutoRed" },
                new CuratedTypeEnum { CuratedType = 5, Name = "ManualRed" }
            };
            writer.AddFixedTable(curateTypeEnum, (uint)curateTypeEnum.Count);
        }

        #region CreateResult functions

        /// <summary>
        /// PeptideID comes from the shared peptideKey counter, so callers reset it before
        /// enumerating. An in-source match is type 1 even if it carries a loss; otherwise any
        /// non-default loss gives type 2, and everything else is type 0. ModelDriftCS1 is always 0.
        /// </summary>
        Talrelor.Schema.Peptide CreatePeptideResult(ProteinMatched prot, PepPrecursorProductMatch pep)
        {
            var peptide = new
                Talrelor.Schema.Peptide()
                {
                    PeptideID = peptideKey++,
                    ComponentID = pep.componentID,
                    PeptideType =
                         pep.pepMatchType == PepPrecursorProductMatch.MatchType.InSource ? 1 : pep.lossType != default(Neutral.LossType) ? 2 : 0, // type based upon PeptideType as defined above
                    DbMHPlus = pep.pepData.Mass,
                    ModelRT = pep.statistics.modelRT,
                    ModelDriftCS1 = 0,
                    LossType = (byte)pep.lossType,
                    SequenceStartIndex = pep.SeqStart,
                    SequenceLength = pep.pepData.sequence.Length
                };

            return peptide;
        }

        /// <summary>
        /// Advances the same peptideKey counter as CreatePeptideResult, so when the counter is
        /// reset and the traversal is the same, its PeptideID matches the Peptide row.
        /// PepStartIndexInProtein is the peptide's start in the protein sequence.
        /// </summary>
        Talrelor.Schema.ProteinPeptides CreateProteinPeptideResult(ProteinMatched prot, PepPrecursorProductMatch pep)
        {
            return new Talrelor.Schema.ProteinPeptides()
            {
                ProteinMatchID = prot.protein.Key,
                PeptideID = peptideKey++,
                PepStartIndexInProtein = pep.pepData.sequence.Start
            };
        }
        #endregion

        #region TableFactory
        /// <summary>
        /// Instance counter shared by CreatePeptideResult and CreateProteinPeptideResult;
        /// WriteSearchResults resets it before each peptide walk.
        /// </summary>
        int peptideKey = 0;

        private readonly InputParams _inParams;
        private readonly List<ProteinData> _proteins;
        #endregion
    }
}
