/*
 * Runs the depletion stage of ion accounting. Raw peptide-to-precursor matches are claimed
 * greedily: one match at a time, ordered by rank and product intensity, when the search is
 * enriched, or one top protein at a time otherwise. Each claim marks rival matches of the same
 * precursor as depleted, and the affected precursor IDs feed statistics recalculation and, on the
 * match path, a partial re-sort. Claimed matches also trigger searches for related adduct,
 * in-source fragment and neutral-loss precursors near the same retention time. Afterwards proteins
 * are scored and cut to a false positive rate, matches of removed proteins are marked, and outside
 * calibration each protein's matches are filtered through _homologMatch and homolog proteins are
 * appended. Deplete consumes and clears _rawMatch and _matchedRawPeps, leaving its result in
 * _sortedProts and _protDictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Talrelor.Utilities;

namespace Talrelor.IADBs {
    public partial class IonAccounting {
        /// <summary>
        /// bCalibrate selects the calibration variant. Debug dumps are named pass0raw instead of
        /// pass1raw, and the false positive cut is fixed at 4 instead of FalsePositiveRatePass1.
        /// CalculateRawProteinScore2 is skipped, and no homolog hits are recorded.
        /// </summary>
        private void Deplete(bool bCalibrate) {
            bool bRecordHomologHits = !bCalibrate;
            CorrectRawMatchedHomologs();
            // _matchedRawPeps collects every match claimed during this call, so it must start
            // empty; it is cleared again at the end.
            _matchedRawPeps.Clear();
            SortRawMatchBySpectrumID();

            if (_ioParams.IsUserOutputEnabled && _ioParams.SaveDebug) {
                if (bCalibrate) {
                    DumpMatch(_rawMatch, "pass0raw", false, true);
                }
                else {
                    DumpMatch(_rawMatch, "pass1raw", false, true);
                }
            }

            int iOrigProteins = _proteins.Count;
            int iRemainingProteins = iOrigProteins;

            // Progress starts at 1 because 0 is reported just below. After each report
            // prevProgress becomes the next whole percent, so each percent is reported at most
            // once.
            float prevProgress = 1;
            _progReporter.ReportDescription(bCalibrate ? "Model Optimization: Depletion" : "Pass1: Depletion");
            _progReporter.ReportProgress(0);
            // Reused across iterations: each depletion call clears it and then fills it with the
            // precursor IDs whose matches need their statistics recalculated.
            var modifiedLeIDs = new Set<int>();
            // Maps each precursor ID to the first index of its chain of raw matches; precursors
            // whose MatchID is below zero get no entry.
            var leToMatchIndexes = new Dictionary<int, int>();
            foreach (ParentChild parentChild in _parentChildren) {
                if (parentChild.MatchID >= 0) {
                    leToMatchIndexes[parentChild.Parent.ID] = parentChild.MatchID;
                }
            }
            CalculateRankMatchStatistics();
            RankAmrts();
            // One entry per protein, indexed like _proteins; an entry is set to null once that
            // protein has been depleted.
            MinimumProteinStatistics[] minimumProteinStats = new MinimumProteinStatistics[_proteins.Count];
            CalculateMinimumProteinStatistics(minimumProteinStats);
            if (_bIsEnriched) {
                int totalMatches = _rawMatch.Count;
                // A copy is sorted so that _rawMatch keeps its indexing, because DepleteTopMatch
                // reads chain members from _rawMatch by index.
                List<PepPrecursorProductMatch> sortedMatches = new List<PepPrecursorProductMatch>(_rawMatch);
                sortedMatches.Sort(CompareMatchByRankAndProdInten);
                for (int i = 0; i < sortedMatches.Count; i++) {
                    // ReSortMatches drops non-free entries ahead of the cursor, so the list
                    // shrinks; counting from the end keeps progress relative to the original
                    // total. Example: 1000 matches, a list now 600 long and i at 100 give 1000 -
                    // 500 = 500, reported as 50.
                    int iCurrentMatch = totalMatches - (sortedMatches.Count - i);
                    // Floor of the percentage; for example, 37 of 200 gives 18.5, which is
                    // reported as 18.
                    float curProgress = (float)Math.Floor(iCurrentMatch * 100f / totalMatches / 1f) * 1f;
                    if (curProgress >= prevProgress) {
                        _progReporter.ReportProgress(curProgress);
                        prevProgress = curProgress + 1;
                    }
                    // Skips entries already claimed or depleted; non-free entries can remain
                    // before the point where the last re-sort started.
                    while (i < sortedMatches.Count && sortedMatches[i].Status != PepPrecursorProductMatch.State.Free) {
                        i++;
                    }
                    // The guard is needed because the skip loop can run past the end of the list.
                    if (i < sortedMatches.Count && sortedMatches[i].Status == PepPrecursorProductMatch.State.Free) {
                        bool passesRules = PassesRawMatchRules(sortedMatches[i]);
                        if (passesRules) {
                            // Order matters: the match is claimed first, then statistics of the
                            // affected precursors are recalculated, and only then are the
                            // remaining entries re-sorted under the updated ranking.
                            DepleteTopMatch(sortedMatches[i], modifiedLeIDs);
                            ReCalculateStatistics(modifiedLeIDs, leToMatchIndexes, minimumProteinStats);
                            ReSortMatches(sortedMatches, i + 1, modifiedLeIDs);
                        }
                        else {
                            // A match failing the rules is only marked depleted; no statistics are
                            // recalculated and no other match changes.
                            sortedMatches[i].Status = PepPrecursorProductMatch.State.Depleted;
                        }
                    }
                }
            }
            else {
                // Protein-driven path: each round takes the protein chosen by
                // FindFilterTopProtein, claims its matches and recalculates statistics. The loop
                // ends when that call returns a negative index or the remaining count reaches
                // zero.
                while (iRemainingProteins > 0) {
                    int iProcessed = iOrigProteins - iRemainingProteins;
                    float curProgress =
                        (float) Math.Floor(iProcessed * 100f / iOrigProteins / 1f) * 1f;

                    if (curProgress >= prevProgress) {
                        _progReporter.ReportProgress(curProgress);
                        prevProgress = curProgress + 1;
                    }

                    int iTopProtein = FindFilterTopProtein(minimumProteinStats, ref iRemainingProteins);

                    if (iTopProtein < 0) {
                        break;
                    }

                    DepleteTopProtein(iTopProtein, modifiedLeIDs, minimumProteinStats);
                    // Nulled before recalculation, so ReCalculateStatistics sees the depleted
                    // protein without an entry.
                    minimumProteinStats[iTopProtein] = null;
                    ReCalculateStatistics(modifiedLeIDs, leToMatchIndexes, minimumProteinStats);
                }
            }

            // PepFrag1 is the type set on matches claimed directly by DepleteTopMatch and
            // DepleteTopProtein. Matches added by GetLEMatches carry other types, so they return
            // to Free here.
            _matchedRawPeps.ForEach(x => {
                // Matches that had depleted fragments but also have precursor matches
                // need to be redone for protein calculations.
                if (x.pepMatchType != PepPrecursorProductMatch.MatchType.PepFrag1) {
                    x.Status = PepPrecursorProductMatch.State.Free;
                }
            });
            if (bCalibrate) {
                // During calibration, we don't want to use dots with precursor matches,
                // but we do need protein-level statistics to select probe proteins for calibration.
                // This function calculates protein rankings by including these dots.
                CalculateRawProteinScore(_matchedRawPeps, out _sortedProts, false);
                // The calibration cut uses a fixed rate of 4, meaning at most 4 percent
                // non-regular proteins at the cutoff rank.
                FilterProteinsByFalsePositiveRate(4, _sortedProts, _protDictionary);
                FilterPPPMatchByMatchedProteins(_matchedRawPeps);
            }
            else {
                // A rate of 100 or more would keep every protein, so scoring and filtering are
                // skipped; the second scoring runs either way.
                if (_processingParams.FalsePositiveRatePass1 < 100) {
                    CalculateRawProteinScore(_matchedRawPeps, out _sortedProts, false);
                    FilterProteinsByFalsePositiveRate(_processingParams.FalsePositiveRatePass1, _sortedProts, _protDictionary);
                    FilterPPPMatchByMatchedProteins(_matchedRawPeps);
                }
                CalculateRawProteinScore2(_matchedRawPeps, out _sortedProts);
            }
            if (bRecordHomologHits) {
                _homologMatch.Clear();
                // Each protein's match list is rebuilt, keeping only matches whose peptide
                // sequence _homologMatch.AddMatch accepts. Proteins are offered sequences in
                // _sortedProts order.
                foreach (ProteinMatched prots in _sortedProts) {
                    List<PepPrecursorProductMatch> matches = new List<PepPrecursorProductMatch>();
                    foreach (PepPrecursorProductMatch match in prots.matches) {
                        if (_homologMatch.AddMatch(match.pepData.sequence)) {
                            matches.Add(match);
                        }
                    }
                    prots.matches = matches;
                }
                FindHomologProteins();
            }
            // Both lists are emptied so a later pass starts fresh; the outcome remains in
            // _sortedProts.
            _matchedRawPeps.Clear();
            _rawMatch.Clear();
            // The StableCompare order is applied after FindHomologProteins has appended its
            // entries at the end of the list.
            _sortedProts.Sort(ProteinMatched.StableCompare);
            _progReporter.ReportProgress(100);
        }

        /// <summary>
        /// For every scored protein, adds each regular-type homolog not yet in _protDictionary as a
        /// new ProteinMatched with no matches and a coverage mask sized to its sequence. New
        /// entries go into _protDictionary at once, so a homolog shared by several proteins is
        /// added only once. They go into _sortedProts only after the loop, because adding to a List
        /// while a foreach runs over it throws.
        /// </summary>
        private void FindHomologProteins() {
            _homologMatch.SetLowKeyFirst();
            _homologMatch.CalculateProteinHomologDictionary();
            List<ProteinMatched> newEntries = new List<ProteinMatched>();
            foreach (ProteinMatched protData in _sortedProts) {
                int count = 0;
                // Homolog keys index _proteins directly; the protein's own key is skipped.
                foreach (int key in _homologMatch.GetHomologs(protData.protein.Key)) {
                    if (key != protData.protein.Key) {
                        ProteinData protein = _proteins[key];
                        if (protein.Type == ProteinData.DBType.Regular) {
                            count++;
                            if (!_protDictionary.ContainsKey(key)) {
                                ProteinMatched prot = new ProteinMatched {
                                    protein = protein,
                                    stats = new ProteinStats {
                                        coverageMask = new bool[protein.Sequence.Length]
                                    }
                                };
                                _protDictionary.Add(key, prot);
                                newEntries.Add(prot);
                            }
                        }
                    }
                }
            }
            _sortedProts.AddRange(newEntries);
        }

        /// <summary>
        /// Restores order after a depletion, starting from the first free entry at or after
        /// iStartIndex. Free matches of untouched precursors keep their place and old order, free
        /// matches of precursors in modifiedLeIDs are pulled out and re-inserted by binary search,
        /// and everything else is cut off. Entries before the start are left as they are. The
        /// binary search requires the untouched free entries to be ordered by
        /// CompareMatchByRankAndProdInten already.
        /// </summary>
        private void ReSortMatches(List<PepPrecursorProductMatch> sortedMatches, int iStartIndex, Set<int> modifiedLeIDs) {
            // Advances the start to the first free entry; non-free entries before it stay in the
            // list.
            for (; iStartIndex < sortedMatches.Count; iStartIndex++) {
                PepPrecursorProductMatch match = sortedMatches[iStartIndex];
                if (match.Status == PepPrecursorProductMatch.State.Free) {
                    break;
                }
            }
            List<PepPrecursorProductMatch> modifiedMatches = new List<PepPrecursorProductMatch>(sortedMatches.Count - iStartIndex);
            int iDestIndex = iStartIndex;
            // Stable in-place compaction. Example from index 5: a (free), x (depleted), b (free,
            // modified), c (free), y (depleted) becomes a, c at 5 and 6, with b set aside and
            // iDestIndex at 7.
            for (int iSrcIndex = iStartIndex; iSrcIndex < sortedMatches.Count; iSrcIndex++) {
                PepPrecursorProductMatch match = sortedMatches[iSrcIndex];
                if (match.Status == PepPrecursorProductMatch.State.Free) {
                    if (!modifiedLeIDs.Contains(match.parentChild.Parent.ID)) {
                        if (iSrcIndex != iDestIndex) {
                            sortedMatches[iDestIndex] = match;
                        }
                        iDestIndex++;
                    }
                    else {
                        modifiedMatches.Add(match);
                    }
                }
            }
            // Slots from here on hold stale copies or non-free entries and are dropped at the end.
            int iFreeMatchesEnd = iDestIndex;
            IComparer<PepPrecursorProductMatch> comparer = new ListHelper.Comparison2Comparer<PepPrecursorProductMatch>(CompareMatchByRankAndProdInten);
            modifiedMatches.Sort(comparer);
            foreach (PepPrecursorProductMatch modifiedMatch in modifiedMatches) {
                // The search covers the kept free entries and earlier inserts. Where no equal entry
                // exists, ~index is the position that keeps the comparer order; an entry that
                // compares equal is inserted at whichever equal index the search returns.
                int index = sortedMatches.BinarySearch(iStartIndex, iFreeMatchesEnd - iStartIndex, modifiedMatch, comparer);
                if (index < 0) {
                    index = ~index;
                }
                // Each Insert shifts the stale tail right, so the end marker grows by one.
                // Continuing the example, inserting b between a and c gives a, b, c and an end of
                // 8.
                sortedMatches.Insert(index, modifiedMatch);
                iFreeMatchesEnd++;
            }
            int iNonFreeMatchesStart = iFreeMatchesEnd;
            // Removes the stale tail. In the example the list reads a, b, c, b, c, y from index 5,
            // and the b, c, y from index 8 are removed.
            sortedMatches.RemoveRange(iNonFreeMatchesStart, sortedMatches.Count - iNonFreeMatchesStart);
        }

        /// <summary>
        /// Marks Matched matches whose protein did not survive the false positive cut as
        /// DepletedByFalsePositiveRate. Matches that are not Matched, or whose ParentMatch exists
        /// but is not Matched, are left untouched. ToDictionary throws if _sortedProts holds the
        /// same protein key twice.
        /// </summary>
        private void FilterPPPMatchByMatchedProteins(List<PepPrecursorProductMatch> matched) {
            Dictionary<int, ProteinMatched> matchedProteins = _sortedProts.ToDictionary(prot => prot.protein.Key);
            foreach (PepPrecursorProductMatch match in matched) {
                if (match.Status != PepPrecursorProductMatch.State.Matched) {
                    continue;
                }
                if (match.ParentMatch != null && match.ParentMatch.Status != PepPrecursorProductMatch.State.Matched) {
                    continue;
                }
                if (!matchedProteins.ContainsKey(match.pepData.sequence.Protein.Key)) {
                    match.Status = PepPrecursorProductMatch.State.DepletedByFalsePositiveRate;
                }
            }
        }

        /// <summary>
        /// Assigns each protein a running rate: the percentage of non-regular proteins among it and
        /// all proteins ranked above it. When the limit is under 100, the list is cut after the
        /// last protein whose running rate is within the limit. Example: types R, R, X, R give
        /// rates 0, 0, 33.3 and 25; a limit of 30 keeps all four, and a limit of 20 keeps the first
        /// two.
        /// </summary>
        private void FilterProteinsByFalsePositiveRate(float falsePositiveRate, List<ProteinMatched> sortedProts,
                                                       Dictionary<int, ProteinMatched> protDictionary) {
            int iMatchTotal = 0;
            int iMatchTarget = 0;
            foreach (ProteinMatched prot in sortedProts) {
                iMatchTotal++;
                if (prot.protein.Type != ProteinData.DBType.Regular) {
                    iMatchTarget++;
                }
                prot.stats.falsePositiveRate = 100f * iMatchTarget / iMatchTotal;
            }
            if (falsePositiveRate < 100) {
                int iCount = sortedProts.Count;
                int iCutoffIndex = 0;
                // Scanning from the end keeps proteins above the cut even when their own rate
                // exceeds the limit. If no rate qualifies, iCutoffIndex stays 0 and the whole list
                // is removed.
                for (int i = iCount - 1; i >= 0; i--) {
                    if (sortedProts[i].stats.falsePositiveRate <= falsePositiveRate) {
                        iCutoffIndex = i + 1;
                        break;
                    }
                }
                // Dictionary entries are removed before the list is trimmed, while the lazy Skip
                // can still see the cut proteins.
                foreach (ProteinMatched prot in sortedProts.Skip(iCutoffIndex)) {
                    protDictionary.Remove(prot.protein.Key);
                }
                // removes the proteins after the cutoff
                sortedProts.RemoveRange(iCutoffIndex, iCount - iCutoffIndex);
            }
        }

        /// <summary>
        /// For each product fragment of parent, treats the matching stretch of the parent peptide
        /// as a candidate in-source fragment and searches precursors of that fragment's mass near
        /// the parent's retention time. It claims the candidate with the most products, breaking
        /// ties by higher Counts. The claimed match is marked InSource and linked to parent through
        /// ParentMatch. It also receives those of parent's products that fit the stretch and belong
        /// to its own children.
        /// </summary>
        private void FindInSourceFragments(PepPrecursorProductMatch parent, float precWindow, float prodWindow,
                                           List<PepPrecursorProductMatch> additionalIds) {
            float precursorRT = parent.parentChild.Parent.RetT;
            int iPepLength = parent.pepData.sequence.Length;
            ProteinData.SubSequence parSeq = parent.pepData.sequence;
            Peptide matchPeptide = new Peptide(parSeq, _aaDB, false);
            float matchedFWHM = parent.parentChild.Parent.Fwhm;
            // The search bin width scales with the parent's peak width through BinFractionFWHM.
            float prefBinWidth = matchedFWHM * _processingParams.BinFractionFWHM;
            // func1Types filters the precursor search, and func2Types picks which parent products
            // are handed over; the two are swapped between N- and C-terminal fragment kinds.
            Fragment.Type allowedPrecursorTypes =
                    _processingParams.EnabledFragmentTypes & Fragment.Type.B_type;
            Fragment.Type allowedFragmentTypes =
                    _processingParams.EnabledFragmentTypes & Fragment.Type.All_Y_type;
            var modsInRange = new List<Modification>();
            foreach (PepPrecursorProductMatch.ProductMatch prod in parent.products) {
                Fragment prodFrag = prod.fragment;
                int iDeltaStart;
                int iDeltaLength;
                Fragment.Type func1Types, func2Types;
                switch (prodFrag.Kind) {
                    // A, B and C fragments cover the first position residues; for example, b3
                    // gives start 0 and length 3.
                    case Fragment.Type.A:
                    case Fragment.Type.B:
                    case Fragment.Type.C:
                        iDeltaStart = 0;
                        iDeltaLength = prodFrag.position;
                        func1Types = allowedFragmentTypes;
                        func2Types = allowedPrecursorTypes;
                        break;
                    // X, Y and Z fragments cover the last position residues; for example, y4 of a
                    // 10-residue peptide gives start 6 and length 4.
                    case Fragment.Type.X:
                    case Fragment.Type.Y:
                    case Fragment.Type.Z:
                        iDeltaStart = iPepLength - prodFrag.position;
                        iDeltaLength = prodFrag.position;
                        func1Types = allowedPrecursorTypes;
                        func2Types = allowedFragmentTypes;
                        break;
                    // Any other fragment kind yields no candidate.
                    default:
                        continue;
                }
                int iModStart = iDeltaStart;
                int iModEnd = iDeltaStart + iDeltaLength - 1;
                double massFunc1Fragment = prodFrag.Mass;
                Peptide func2Peptide = new Peptide(matchPeptide.Sequence.GetSubSequence(iDeltaStart, iDeltaLength), _aaDB, false);
                modsInRange.Clear();
                bool bHasLabelMod = false;
                // Collects modifications inside the stretch, rebased to its start; in the y4
                // example, a modification at 7 lands at 1.
                foreach (Modification mod in parent.pepData.Modifications) {
                    ModificationDescription modDesc = ModificationDescription.GetMod(mod.iModDescription);
                    if (!modDesc.IsFixed) {
                        int iModAbsPos = mod.position;
                        // Negative positions of non-fixed modifications are stored complemented;
                        // for example, ~(-3) gives 2.
                        if (iModAbsPos < 0) {
                            iModAbsPos = ~iModAbsPos;
                        }
                        if (iModAbsPos >= iModStart && iModAbsPos <= iModEnd) {
                            modsInRange.Add(new Modification {iModDescription = mod.iModDescription, position = iModAbsPos - iModStart});
                        }
                    } else {
                        // Fixed modifications are compared by raw position, and a labeled one
                        // inside the stretch flags the candidate as carrying a label.
                        int iModCTermSideRelPos = mod.position;
                        if (iModCTermSideRelPos >= iModStart && iModCTermSideRelPos <= iModEnd) {
                            if (modDesc.IsLabeled) {
                                bHasLabelMod = true;
                            }
                            modsInRange.Add(new Modification {iModDescription = mod.iModDescription, position = iModCTermSideRelPos - iModStart});
                        }
                    }
                }
                // Heavy-labeled parents yield a candidate only when a labeled fixed modification
                // falls inside the stretch.
                if (_isLabeled && parent.LabelDesc == PepPrecursorProductMatch.LabelDescriptorType.Heavy && !bHasLabelMod) {
                    // these label descriptors are applied to all peptides.
                    // if an enriched db has no labels for a peptide, we don't want to apply the heavy label.
                    continue;
                }
                // The candidate's mass is the product fragment's mass rather than a value
                // recomputed from the subsequence. Its modification list is the one func2Peptide
                // built, extended with modsInRange.
                var pepDescr = new PepPrecursorProductMatch.PepDescription {
                        sequence = parent.pepData.sequence.GetSubSequence(iDeltaStart, iDeltaLength),
                        Mass = massFunc1Fragment,
                        Modifications = func2Peptide.Modifications
                };
                if (modsInRange.Count > 0) {
                    pepDescr.Modifications.AddRange(modsInRange);
                }
                PepPrecursorProductMatch bestPeptidePrecursor = null;
                // The null test accepts the first candidate, so the MinValue starting points only
                // matter after that.
                float bestMatchCount = Int32.MinValue;
                int bestMatchProductCount = Int32.MinValue;
                foreach (PepPrecursorProductMatch isfragMatch in FindPrecursorMasses(massFunc1Fragment, precursorRT, precWindow, prodWindow, true,
                                                                                     prefBinWidth, pepDescr, func1Types)) {
                    float iMatchCount = isfragMatch.parentChild.Parent.Counts;
                    int productCount = isfragMatch.products.Count;
                    if (bestPeptidePrecursor == null ||
                        productCount > bestMatchProductCount ||
                        (productCount == bestMatchProductCount && iMatchCount > bestMatchCount)) {
                        bestPeptidePrecursor = isfragMatch;
                        bestMatchCount = iMatchCount;
                        bestMatchProductCount = productCount;
                    }
                }
                if (bestPeptidePrecursor != null) {
                    bestPeptidePrecursor.Status = PepPrecursorProductMatch.State.Matched;
                    bestPeptidePrecursor.pepMatchType = PepPrecursorProductMatch.MatchType.InSource;
                    // Both deltas are stored as bytes: the start of the stretch and the number of
                    // parent residues outside it. For a 10-residue peptide, b3 gives 0 and 7, and
                    // y4 gives 6 and 6.
                    bestPeptidePrecursor.inSourceFragParentDeltaStart = (byte) iDeltaStart;
                    bestPeptidePrecursor.inSourceFragParentDeltaLength = (byte) (iPepLength - iDeltaLength);
                    bestPeptidePrecursor.SecondaryPep = parent.SecondaryPep;
                    bestPeptidePrecursor.ParentMatch = parent;
                    bestPeptidePrecursor.LabelDesc = parent.LabelDesc;
                    // Assigns products of correct product type
                    foreach (PepPrecursorProductMatch.ProductMatch parentProd in parent.products) {
                        // A parent product is handed over when its kind is in func2Types, its
                        // position is within the stretch length, and its product ion is among the
                        // claimed precursor's children under idComparer.
                        if ((parentProd.fragment.Kind & func2Types) != 0 &&
                            parentProd.fragment.position <= iDeltaLength && bestPeptidePrecursor.parentChild.Children.Contains(parentProd.product, idComparer)) {
                            bestPeptidePrecursor.products.Add(parentProd);
                        }
                    }
                    additionalIds.Add(bestPeptidePrecursor);
                }
            }
        }

        /// <summary>
        /// Two modifications match when they share a description and either sit at the same
        /// position or both have negative positions. Any two negative positions count as equal, so
        /// -1 and -5 match.
        /// </summary>
        private static bool ModMatches(Modification mod1, Modification mod2) {
            if (mod1.iModDescription == mod2.iModDescription &&
                (mod1.position == mod2.position ||
                 (mod1.position < 0 && mod2.position < 0))) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes every argument unchanged to GetPepPrecursorMatches; callers enumerate the results
        /// as candidate matches.
        /// </summary>
        private IEnumerable<PepPrecursorProductMatch> FindPrecursorMasses(double mu, float rt, float precursorWindow,
                float prodWindow, bool bRestrictByRT, float binWidth, PepPrecursorProductMatch.PepDescription pep, Fragment.Type enabledTypes) {
            return GetPepPrecursorMatches(mu, rt, precursorWindow, prodWindow, bRestrictByRT, binWidth, pep, enabledTypes);
        }

        /// <summary>
        /// Claims topMatch for its precursor by walking the chain from parentChild.MatchID through
        /// nextMatchID. topMatch is marked Matched as PepFrag1, and every other free match in the
        /// chain is marked Depleted. Every precursor that also has a claimed product ion as a child
        /// lands in modifiedLeIDs. Related adduct, in-source and neutral-loss matches are then
        /// found, added to _matchedRawPeps, and the parents of their products are listed too.
        /// </summary>
        private void DepleteTopMatch(PepPrecursorProductMatch topMatch, Set<int> modifiedLeIDs) {
            modifiedLeIDs.Clear();
            var matchID = topMatch.parentChild.MatchID;
            var iCurrentChainID = matchID;
            while (iCurrentChainID >= 0) {
                // Chain indexes point into _rawMatch, not the sorted copy; the chain ends at a
                // negative nextMatchID.
                PepPrecursorProductMatch match = _rawMatch[iCurrentChainID];
                if (match.Status == PepPrecursorProductMatch.State.Free) {
                    if (iCurrentChainID == topMatch.matchID) {
                        AmrtData pepData = match.parentChild.Parent;
                        match.pepMatchType = PepPrecursorProductMatch.MatchType.PepFrag1;
                        match.Status = PepPrecursorProductMatch.State.Matched;
                        pepData.Status = AmrtData.State.Matched;
                        // Depletes its child fragment ions
                        foreach (PepPrecursorProductMatch.ProductMatch productMatch in match.products) {
                            // A product is claimed only if neither this match's product entry nor
                            // the product ion itself is already taken.
                            if (productMatch.Status == PepPrecursorProductMatch.State.Free &&
                                productMatch.product.Status == AmrtData.State.Free) {
                                productMatch.Status = PepPrecursorProductMatch.State.Matched;
                                // With DepleteFragments off, the product ion stays free for other
                                // precursors, and only this match's entry records the claim.
                                if (_processingParams.DepleteFragments) {
                                    productMatch.product.Status = AmrtData.State.Matched;
                                }
                                // _childParents is indexed by the ion's OriginalID; a null entry
                                // means no parents are recorded.
                                ChildParent productParents = _childParents[productMatch.product.OriginalID];
                                if (productParents != null) {
                                    foreach (AmrtData parent in productParents.Parents) {
                                        modifiedLeIDs.Add(parent.ID);
                                    }
                                }
                            }
                        }
                        _matchedRawPeps.Add(match);
                    }
                    else {
                        match.Status = PepPrecursorProductMatch.State.Depleted;
                        foreach (PepPrecursorProductMatch.ProductMatch productMatch in match.products) {
                            if (productMatch.Status == PepPrecursorProductMatch.State.Free) {
                                productMatch.Status = PepPrecursorProductMatch.State.Depleted;
                            }
                        }
                    }
                }
                iCurrentChainID = match.nextMatchID;
            }
            // Only topMatch is passed, so the search for related ions starts from the claimed
            // precursor alone.
            List<PepPrecursorProductMatch> retainedMatches = new List<PepPrecursorProductMatch>();
            List<PepPrecursorProductMatch> matchIDs = new List<PepPrecursorProductMatch> {topMatch};
            GetLEMatches(matchIDs, _processingParams.PrecMuWindowPPM, _processingParams.ProdMuWindowPPM, retainedMatches);
            foreach (PepPrecursorProductMatch retainedMatch in retainedMatches) {
                foreach (PepPrecursorProductMatch.ProductMatch absorbedProduct in retainedMatch.products) {
                    ChildParent productParents = _childParents[absorbedProduct.product.OriginalID];
                    if (productParents != null) {
                        foreach (AmrtData parent in productParents.Parents) {
                            modifiedLeIDs.Add(parent.ID);
                        }
                    }
                }
            }
            // These matches are not PepFrag1, so Deplete sets them back to Free at its end.
            _matchedRawPeps.AddRange(retainedMatches);
        }

        /// <summary>
        /// Claims the best matches of one protein from its free, top-ranked matches. It keeps one
        /// per peptide description and then one per precursor, preferring more matched fragments,
        /// then a higher product intensity sum, and on ties the first one seen. Losers are marked
        /// Depleted in ascending ID order, and their precursors are listed as modified. Each kept
        /// match is then claimed by walking its precursor's chain, as DepleteTopMatch does,
        /// depleting the chain's other free matches.
        /// </summary>
        private void DepleteTopProtein(int topProteinKey, Set<int> modifiedLeIDs, MinimumProteinStatistics[] proteinStats) {
            modifiedLeIDs.Clear();
            // A lazy query, evaluated once by the foreach below before any status changes.
            IEnumerable<PepPrecursorProductMatch> relevantMatches = proteinStats[topProteinKey].matchIndexes
                    .Select(matchIndex => new {matchIndex, match = _rawMatch[matchIndex]})
                    .Where(a => a.match.Status == PepPrecursorProductMatch.State.Free && a.match.statistics.IsTopRank)
                    .Select(a => a.match);
            // Equality of peptide descriptions is decided by PepDescriptionComparer built over
            // _proteins, not by reference.
            var pepToMatch = new Dictionary<PepPrecursorProductMatch.PepDescription, PepPrecursorProductMatch>(new PepPrecursorProductMatch.PepDescriptionComparer(_proteins));
            var depletedMatchIDs = new List<int>();
            PepPrecursorProductMatch bestMatch;
            foreach (PepPrecursorProductMatch match in relevantMatches) {
                PepPrecursorProductMatch.PepDescription pepData = match.pepData;
                if (!pepToMatch.ContainsKey(pepData)) {
                    pepToMatch.Add(pepData, match);
                }
                else {
                    bestMatch = pepToMatch[pepData];
                    if (match.statistics.numFragsMatched > bestMatch.statistics.numFragsMatched ||
                        (match.statistics.numFragsMatched == bestMatch.statistics.numFragsMatched &&
                         match.statistics.prodIntensitySum > bestMatch.statistics.prodIntensitySum)) {
                        // Found better matching entry
                        pepToMatch[pepData] = match;
                        depletedMatchIDs.Add(bestMatch.matchID);
                    }
                    else {
                        depletedMatchIDs.Add(match.matchID);
                    }
                }
            }
            var retainedEntries = new Dictionary<int, PepPrecursorProductMatch>();
            // Second pass: one match per precursor ID with the same preference. For example, two
            // peptides on one precursor with 5 and 7 matched fragments keep the one with 7.
            foreach (PepPrecursorProductMatch match in pepToMatch.Values) {
                int leID = match.parentChild.Parent.ID;
                if (!retainedEntries.ContainsKey(leID)) {
                    retainedEntries.Add(leID, match);
                }
                else {
                    bestMatch = retainedEntries[leID];
                    if (match.statistics.numFragsMatched > bestMatch.statistics.numFragsMatched ||
                        (match.statistics.numFragsMatched == bestMatch.statistics.numFragsMatched &&
                         match.statistics.prodIntensitySum > bestMatch.statistics.prodIntensitySum)) {
                        // Found better matching entry
                        retainedEntries[leID] = match;
                        depletedMatchIDs.Add(bestMatch.matchID);
                    }
                    else {
                        depletedMatchIDs.Add(match.matchID);
                    }
                }
            }
            depletedMatchIDs.Sort();
            foreach (int id in depletedMatchIDs) {
                PepPrecursorProductMatch match = _rawMatch[id];
                match.Status = PepPrecursorProductMatch.State.Depleted;
                modifiedLeIDs.Add(match.parentChild.Parent.ID);
            }
            // Kept matches are processed in order of their precursor's first chain index.
            var retainedIDs = retainedEntries.Values.Select(match => new {match, firstMatch = match.parentChild.MatchID})
                    .OrderBy(a => a.firstMatch).Select(a => new {matchID = a.match.matchID, firstMatch = a.firstMatch});
            foreach (var item in retainedIDs) {
                var firstMatch = item.firstMatch;
                var startingPoint = _rawMatch[item.matchID];
                while (firstMatch >= 0) {
                    var nextMatch = _rawMatch[firstMatch];
                    if (nextMatch.Status == PepPrecursorProductMatch.State.Free) {
                        // Only the kept match is claimed; each precursor has exactly one kept
                        // match, so the other free members of its chain are depleted.
                        if (firstMatch == item.matchID) {
                            var child = nextMatch.parentChild.Parent;
                            nextMatch.Status = PepPrecursorProductMatch.State.Matched;
                            nextMatch.pepMatchType = PepPrecursorProductMatch.MatchType.PepFrag1;
                            child.Status = AmrtData.State.Matched;
                            foreach (PepPrecursorProductMatch.ProductMatch prodMatch in nextMatch.products) {
                                if (prodMatch.Status == PepPrecursorProductMatch.State.Free && prodMatch.product.Status == AmrtData.State.Free) {
                                    prodMatch.Status = PepPrecursorProductMatch.State.Matched;
                                    if (_processingParams.DepleteFragments) {
                                        prodMatch.product.Status = AmrtData.State.Matched;
                                    }
                                    ChildParent childParent = _childParents[prodMatch.product.OriginalID];
                                    if (childParent != null) {
                                        foreach (AmrtData parent in childParent.Parents) {
                                            modifiedLeIDs.Add(parent.ID);
                                        }
                                    }
                                }
                            }
                            _matchedRawPeps.Add(nextMatch);
                        }
                        else {
                            nextMatch.Status = PepPrecursorProductMatch.State.Depleted;
                            foreach (PepPrecursorProductMatch.ProductMatch prodMatch in nextMatch.products) {
                                if (prodMatch.Status == PepPrecursorProductMatch.State.Free) {
                                    prodMatch.Status = PepPrecursorProductMatch.State.Depleted;
                                }
                            }
                        }
                    }
                    firstMatch = nextMatch.nextMatchID;
                }
            }
        }

        /// <summary>
        /// Replaces the contents of leMatches with related precursor matches found for each input
        /// match. Adducts come first when SearchAdducts is set, then in-source fragments, then
        /// neutral losses; CalcLEMatchStats then runs on each found match. Matches to non-regular
        /// proteins are searched only when MatchPass2Randoms is set.
        /// </summary>
        private void GetLEMatches(IEnumerable<PepPrecursorProductMatch> matches, float precWindow, float prodWindow, List<PepPrecursorProductMatch> leMatches) {
            leMatches.Clear();
            foreach (PepPrecursorProductMatch match in matches) {
                AmrtData precursor = match.parentChild.Parent;
                // DBConstants decides from the peptide's residues in its protein whether water or
                // ammonia loss is possible.
                bool bCanLoseH2O = DBConstants.CanLoseH2O(match.pepData.sequence.Protein.Sequence, match.pepData.sequence.Start,
                                                          match.pepData.sequence.Length);
                bool bCanLoseNH3 = DBConstants.CanLoseNH3(match.pepData.sequence.Protein.Sequence, match.pepData.sequence.Start,
                                                          match.pepData.sequence.Length);
                // There is an inverse relationship between peptide ID and custom info database.
                // The purpose of this relationship is to remove random peptide matches to custom peptide IDs and vice versa until
                // there is an FDR exploration so that the random matches can be added as a negative control
                // for custom info database peptide IDs.
                if (_processingParams.MatchPass2Randoms || match.pepData.sequence.Protein.Type == ProteinData.DBType.Regular) {
                    if (_processingParams.SearchAdducts) {
                        foreach (InputParams.Adduct adduct in _processingParams.Adducts) {
                            FindAdduct(match, adduct, precursor.RetT, precWindow, prodWindow, leMatches);
                        }
                    }
                    FindInSourceFragments(match, precWindow, prodWindow, leMatches);
                    FindNeutralLosses(match, precursor, bCanLoseH2O, bCanLoseNH3, precWindow, prodWindow, leMatches);
                }
            }
            foreach (var leMatch in leMatches) {
                CalcLEMatchStats(leMatch);
            }
        }

        /// <summary>
        /// Searches one water-loss candidate and one ammonia-loss candidate when each is allowed.
        /// When a phospho variable modification is configured, it also searches one candidate per
        /// count of H3PO4 losses, up to the number of phospho sites whose residue
        /// DBConstants.CanLoseH3PO4 accepts.
        /// </summary>
        private void FindNeutralLosses(PepPrecursorProductMatch match, AmrtData precursor, bool bCanLoseH2O, bool bCanLoseNH3,
                                       float precWindow, float prodWindow, List<PepPrecursorProductMatch> leMatches) {
            if (bCanLoseH2O) {
                FindNeutralLoss(match, Neutral.LossType.H2O, 18.0105646863, precursor.RetT, precWindow, prodWindow,
                                PepPrecursorProductMatch.MatchType.NeutralLoss_H2O, leMatches);
            }
            if (bCanLoseNH3) {
                FindNeutralLoss(match, Neutral.LossType.NH3, 17.0265491015, precursor.RetT, precWindow, prodWindow,
                                PepPrecursorProductMatch.MatchType.NeutralLoss_NH3, leMatches);
            }
            if (_bHasPhosphoVarmod) {
                // Determines max number of phospho loss
                int iMaxH3PO4Losses = 0;
                ProteinData.SubSequence pepSeq = match.pepData.sequence;
                foreach (Modification mod in match.pepData.Modifications) {
                    ModificationDescription modDesc = ModificationDescription.GetMod(mod.iModDescription);
                    if (!modDesc.IsPhosphoMod) {
                        continue;
                    }
                    // Negative positions are complemented back before the residue is read.
                    int position = mod.position;
                    if (position < 0) {
                        position = ~position;
                    }
                    char leftRes = pepSeq[position];
                    bool bInRange = DBConstants.CanLoseH3PO4(leftRes);
                    if (bInRange) {
                        iMaxH3PO4Losses++;
                    }
                }
                if (iMaxH3PO4Losses > 0) {
                    FindNeutralLossPhos(match, precursor.RetT, precWindow, prodWindow, iMaxH3PO4Losses, leMatches);
                }
            }
        }

        /// <summary>
        /// Searches for the loss of i groups for i from 1 to the site count; two sites search
        /// losses of about 97.977 and 195.954. Each search is recorded as NeutralLoss_H3PO4, with
        /// the loss type taken from Neutral.GetLossType(i).
        /// </summary>
        private void FindNeutralLossPhos(PepPrecursorProductMatch match, float rt, float precWindow, float prodWindow,
                                         int iMaxH3PO4Losses, List<PepPrecursorProductMatch> additionalIds) {
            for (int i = 1; i <= iMaxH3PO4Losses; i++) {
                double lossMass = i * 97.9768950947;
                var type = PepPrecursorProductMatch.MatchType.NeutralLoss_Phos;
                type = PepPrecursorProductMatch.MatchType.NeutralLoss_H3PO4;
                Neutral.LossType lossType = Neutral.GetLossType(i);
                FindNeutralLoss(match, lossType, lossMass, rt, precWindow, prodWindow, type, additionalIds);
            }
        }

        /// <summary>
        /// Searches precursors at the adduct-shifted mass near rt and claims the best one: most
        /// products first, then higher Counts. When NoAdductsAbovePrecursorZ is set, a candidate
        /// whose charge exceeds the original precursor's is skipped and never becomes the baseline
        /// for later comparisons.
        /// </summary>
        private void FindAdduct(PepPrecursorProductMatch match, InputParams.Adduct adduct, float rt, 
            float precWindow, float prodWindow, List<PepPrecursorProductMatch> additionalIds) {
            PepPrecursorProductMatch adductID = null;
            // The shifted mass adds the adduct mass to the peptide mass and subtracts a fixed
            // 1.007276466.
            double newMass = match.pepData.Mass + adduct.Mass - 1.007276466;
            PepPrecursorProductMatch.PepDescription pepDescr = new PepPrecursorProductMatch.PepDescription {
                    sequence = match.pepData.sequence,
                    Mass = newMass,
                    Modifications = match.pepData.Modifications
            };
            int origChargeState;
            // Charge is the highest cluster Z when clusters exist, otherwise the larger of the
            // rounded-up Charge and FidZ; for example, Charge 2.3 with FidZ 2 gives 3.
            if (match.parentChild.Parent.Clusters != null && match.parentChild.Parent.Clusters.Count > 0) {
                origChargeState = match.parentChild.Parent.Clusters.Max(x => x.Z);
            } else {
                origChargeState = Math.Max((int)Math.Ceiling(match.parentChild.Parent.Charge), match.parentChild.Parent.FidZ);
            }
            float iBestMatchCount = -1;
            float matchedFWHM = match.parentChild.Parent.Fwhm;
            float prefBinWidth = matchedFWHM * _processingParams.BinFractionFWHM;
            foreach (PepPrecursorProductMatch adductMatch in FindPrecursorMasses(newMass, rt, precWindow, prodWindow, true,
                                                                                 prefBinWidth, pepDescr, Fragment.Type.None)) {
                float iMatchCount = adductMatch.parentChild.Parent.Counts;
                if (adductID == null || adductMatch.products.Count > adductID.products.Count ||
                    (adductMatch.products.Count == adductID.products.Count && iMatchCount > iBestMatchCount)) {
                    // check charge state real quick
                    int cAdductChargeState;
                    if (adductMatch.parentChild.Parent.Clusters != null && adductMatch.parentChild.Parent.Clusters.Count > 0) {
                        cAdductChargeState = adductMatch.parentChild.Parent.Clusters.Max(x => x.Z);
                    } else {
                        cAdductChargeState = Math.Max((int)Math.Ceiling(adductMatch.parentChild.Parent.Charge), adductMatch.parentChild.Parent.FidZ);
                    }

                    if (_processingParams.NoAdductsAbovePrecursorZ && cAdductChargeState > origChargeState) {
                        continue;
                    }
                    adductID = adductMatch;
                    iBestMatchCount = iMatchCount;
                }
            }
            if (adductID != null) {
                adductID.Status = PepPrecursorProductMatch.State.Matched;
                adductID.pepMatchType = PepPrecursorProductMatch.MatchType.Adduct;
                adductID.adduct = adduct;
                // Copies loss type, secondary peptide, label and component ID from the source
                // match and links back to it through ParentMatch.
                adductID.lossType = match.lossType;
                adductID.SecondaryPep = match.SecondaryPep;
                adductID.ParentMatch = match;
                adductID.LabelDesc = match.LabelDesc;
                adductID.componentID = match.componentID;
                additionalIds.Add(adductID);
            }
        }

        /// <summary>
        /// Searches precursors at the match's mass minus lossMass near rt and claims the one with
        /// the highest Counts. Product counts play no part here, and ties keep the first candidate.
        /// </summary>
        private void FindNeutralLoss(PepPrecursorProductMatch match, Neutral.LossType lossType, double lossMass, float rt,
                                     float precWindow,
                                     float prodWindow, PepPrecursorProductMatch.MatchType matchType, List<PepPrecursorProductMatch> additionalIds) {
            PepPrecursorProductMatch neutralLossId = null;
            PepPrecursorProductMatch.PepDescription pepDescr = new PepPrecursorProductMatch.PepDescription {
                                                                                                       sequence = match.pepData.sequence,
                                                                                                       Mass = match.pepData.Mass - lossMass,
                                                                                                       Modifications = match.pepData.Modifications
                                                                                               };
            float iBestMatchCount = -1;
            float matchedFWHM = match.parentChild.Parent.Fwhm;
            float prefBinWidth = matchedFWHM * _processingParams.BinFractionFWHM; 

            foreach (var neutralLossMatch in FindPrecursorMasses(match.pepData.Mass - lossMass, rt, precWindow, prodWindow, true,
                                                      prefBinWidth, pepDescr, Fragment.Type.None)) {
                float iMatchCount = neutralLossMatch.parentChild.Parent.Counts;
                // The null test accepts the first candidate whatever the -1 starting value.
                if (neutralLossId == null || iMatchCount > iBestMatchCount) {
                    neutralLossId = neutralLossMatch;
                    iBestMatchCount = iMatchCount;
                }
            }
            if (neutralLossId != null) {
                neutralLossId.Status = PepPrecursorProductMatch.State.Matched;
                neutralLossId.pepMatchType = matchType;
                neutralLossId.lossType = lossType;
                neutralLossId.SecondaryPep = match.SecondaryPep;
                neutralLossId.ParentMatch = match;
                neutralLossId.LabelDesc = match.LabelDesc;
                additionalIds.Add(neutralLossId);
            }
        }
    }
}
