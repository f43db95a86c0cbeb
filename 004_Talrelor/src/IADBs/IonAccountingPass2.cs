using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Linq;
using System.Runtime.CompilerServices;

using System.IO.Compression;


using Talrelor.Utilities;



namespace Talrelor.IADBs
{
    /// <summary>
    /// Core class for searching peptides in mass spectrum data.
    /// This class takes a sequence of MSe data, assembles it into precursor-product
    /// (including homologous protein) groups, and evalutes.
    /// </summary>
    public partial class IonAccounting
    {
        private void RemoveUnpairedSILACMatches()
        {
            // Does nothing unless the data is labelled and only precursor pairs are to be kept.
            if (! _isLabeled || ! _processingParams.IncludeOnlySILACPrecursorPairs)
            {
                return;
            }
            List<ProteinMatched> allFilteredProts = new List<ProteinMatched>();
            int numberOfUnpairedProteins = 0, numberOfUnpairedMatches = 0;
            foreach (ProteinMatched prot in _sortedProts)
            {
                int originalCount = prot.matches.Count();
                List<PepPrecursorProductMatch> filteredMatchesForProt =
                    prot.matches.Where(match => match.HasBuddyMatch && match.LabelDesc == PepPrecursorProductMatch.LabelDescriptorType.Heavy)
                        .ToList();
                // A protein with no heavy paired match is dropped entirely.
                if (filteredMatchesForProt.Count() > 0)
                {
                    prot.matches = filteredMatchesForProt;
                    int diff = originalCount - filteredMatchesForProt.Count();
                    numberOfUnpairedMatches += diff;
                    if (_processingParams.IncludeOnlySILACFragmentPairs)
                    {
                        foreach (PepPrecursorProductMatch pair in filteredMatchesForProt)
                        {
                            // iterate the product matches of the pair and look for unpaired labeled products in positions regardless of Kind (no losses allowed)
                            List<PepPrecursorProductMatch.ProductMatch> unpairedProducts = new List<PepPrecursorProductMatch.ProductMatch>();
                            int minPos = MinLabeledPos(pair);
                            // Mirrors minPos from the C-terminal end, e.g. a 10-residue sequence
                            // with minPos 2 gives 10 - 1 - 2 = 7.
                            int maxPosOnCTerminalSide = pair.pepData.sequence.Length - 1 - minPos;
                            foreach (PepPrecursorProductMatch.ProductMatch product in pair.products)
                            {
                                if (ContainsLabeledMod(minPos, maxPosOnCTerminalSide, product))
                                {
                                    unpairedProducts.Add(product);
                                }
                            }
                            // Only the first buddy is examined.
                            PepPrecursorProductMatch otherhalf = pair.BuddyMatch.First();
                            List<PepPrecursorProductMatch.ProductMatch> bothProductsToRemove = new List<PepPrecursorProductMatch.ProductMatch>();
                            List<PepPrecursorProductMatch.ProductMatch> keepTheseProdsOn_PepMatch = new List<PepPrecursorProductMatch.ProductMatch>();
                            // match the ones that need removing on each peptide and remove
                            foreach (PepPrecursorProductMatch.ProductMatch ppmatch in unpairedProducts)
                            {
                                foreach (PepPrecursorProductMatch.ProductMatch temp in otherhalf.products)
                                {
                                    if (temp.fragment.position == ppmatch.fragment.position && temp.fragment.Kind == ppmatch.fragment.Kind && temp.fragment.Loss == ppmatch.fragment.Loss)
                                    {
                                        bothProductsToRemove.Add(temp);
                                        keepTheseProdsOn_PepMatch.Add(ppmatch);
                                        // Stop at the first partner so each heavy product
                                        // contributes at most one pair.
                                        break;
                                    }
                                }

                            }
                            // Both sides now keep only the products that passed ContainsLabeledMod
                            // and found a partner with the same position, kind and loss; every
                            // other product is dropped from both halves.
                            pair.products = keepTheseProdsOn_PepMatch;
                            otherhalf.products = bothProductsToRemove;
                        }
                    }
                    allFilteredProts.Add(prot);
                }
                else
                {
                    numberOfUnpairedProteins++;
                }
            }
            _progReporter.LogOutputMessage("Removed {0} proteins that had no paired SILAC matches", numberOfUnpairedProteins);
            // Counted from _sortedProts before it is replaced below.
            _progReporter.LogOutputMessage("Removed a total of {0} unpaired SILAC matches from {1} proteins", numberOfUnpairedMatches,
                _sortedProts.Count() - numberOfUnpairedProteins);
            _sortedProts = allFilteredProts;
            // Rebuilt so the dictionary holds only the kept proteins; ToDictionary throws if two
            // kept proteins share a key.
            _protDictionary = _sortedProts
                .ToDictionary(p => p.protein.Key, p => p);
        }

        /// <summary>
        /// Deplete a subset of proteins, usually from the proteins to be reported or output.
        /// This is primarily for debugging.
        /// </summary>
        private List<ProteinMatched> GetSubProteinList()
        {
            // Copy the original returned proteins
            List<ProteinMatched> originalMatches = new List<ProteinMatched>(_sortedProts);

            // perform Depletion again on the set of proteins.  This allows us to mimic the output of the IonAccounting second pass
            DepleteInternal();

            // Start out with proteins with too few peptides
            RemoveBadProteins(ref originalMatches);

            // Turn off the flag saying that the product and amrts are matched
            ClearMatchedAmrts();

            return originalMatches;
        }

        private void Pass2Depletion()
        {
            _progReporter.ReportDescription("{0}: {1}", "Pass2", "Depletion");
            _progReporter.ReportProgress(0.0f);

            CorrectMatchedHomologs();

            // Copy the original returned proteins
            List<ProteinMatched> originalMatches = new List<ProteinMatched>(_sortedProts);
            List<PepPrecursorProductMatch> matched;
            bool badProteinsRemoved = false;

            List<PepPrecursorProductMatch> rawMatches = GetRawMatches();
            CalculateRedGreenCurationScores(rawMatches);
            int pass = 0;
            do
            {
                ++pass;

                // **** perform Depletion again on the subset of proteins
                _sortedProts = originalMatches;
                matched = DepleteInternal();
                ConvertPepFrag2ToPepFrag1(matched);

                // pass is 1 after the first increment, so the loop always exits here after a
                // single depletion, and the RemoveBadProteins and score calls below inside the
                // loop never run.
                if (pass >= 1)
                {
                    break;  // disabling pass 2 here!
                }
                badProteinsRemoved = RemoveBadProteins(ref originalMatches);
                CalculateRawProteinScore(matched, out _sortedProts);
            } while (badProteinsRemoved && pass <= 1);

            RemoveDepletedMatches();

            // Runs after RemoveDepletedMatches, so only surviving matches count toward the peptide
            // limits.
            RemoveBadProteins(ref _sortedProts);
            CalculateProteinScores();
            SortProteins(_sortedProts);

            // Now handle the missed precursor ions obtained from homologues

            if (!_processingParams.DisablePass2)
            {
                FillInMissedPrecursors();

                FillInLeMatches();

                FillInMissedProducts();
            }

            // Runs after the fill-in steps so pairings also cover matches they added.
            FixupAllBuddyPairing();

            // Calculate the initial score before tossing the non-matching proteins
            CalculateRawProteinScore(_sortedProts.SelectMany(prot => prot.matches).ToList(), out _sortedProts);

            SaveDebugCSV("Pass2MissedPrecursorsNoHomologs");

            CalculateHomologIndexes(true);

            CalculateProteinScores();

            SaveDebugCSV("Pass2MissedPrecursors");

            _progReporter.ReportProgress(100.0f);
        }

        /// <summary>
        /// Convert the homolog match hashtable from PepMatch to Protein ID:s
        /// and save in an array, so they can be accessed via a protein ID without
        /// converting from PepMatch first.
        /// </summary>
        private void CalculateHomologIndexes(bool findNewHomlogProteins = true)
        {
            // Make sure the depleted proteins have updated homolog matches
            if (findNewHomlogProteins)
            {
                FindHomologProteins();
            }

            // Build new matches from the homolog's matches, but only those
            // whose precursor ions our homolog missed.
            MatchHomologs();

            CalcHomologMatchesPerLeID();

            // Cleared first so LE IDs from an earlier call do not keep stale protein lists.
            _homologsPerLeID.Clear();
            foreach (KeyValuePair<int, List<PepPrecursorProductMatch>> kvp in _homologMatchesPerLeID)
            {
                // Distinct protein keys per LE ID in ascending order, e.g. matches from proteins
                // 7, 3, 7 give [3, 7].
                List<int> lst =
                        (from match in kvp.Value
                         select new
                         {
                             match,
                             protKey = match.pepData.sequence.Protein.Key
                         }
                            into a
                         orderby a.protKey
                         group a by a.protKey).Select(a => a.Key).ToList();
                _homologsPerLeID[kvp.Key] = lst;
            }
        }

        private void RemoveDepletedMatches()
        {
            // Remove all depleted matches from the matched lists of each protein.
            foreach (ProteinMatched prot in _sortedProts)
            {
                // A match survives only if it is Matched and, when it has a parent, the parent is
                // Matched too.
                prot.matches =
                    prot.matches.Where(
                        curMatch => curMatch.Status == PepPrecursorProductMatch.State.Matched
                                && (curMatch.ParentMatch == null || curMatch.ParentMatch.Status == PepPrecursorProductMatch.State.Matched)).ToList();

                foreach (var pepm in prot.matches)
                {
                    pepm.products = pepm.products.Where(curProd => curProd.Status == PepPrecursorProductMatch.State.Matched).ToList();
                }
            }
            // After trimming, buddy links to partners that are no longer Matched are broken in
            // both directions.
            if (_isLabeled)
            {
                foreach (ProteinMatched prot in _sortedProts)
                {
                    IEnumerable<PepPrecursorProductMatch> labeledMatches = prot.matches.Where(curMatch => curMatch.HasBuddyMatch);
                    IEnumerable<PepPrecursorProductMatch> unmatchedPartners = labeledMatches.Where(match => match.BuddyMatch[0].Status != PepPrecursorProductMatch.State.Matched);
                    foreach (PepPrecursorProductMatch partner in unmatchedPartners)
                    {
                        // The partner's back-link has to be cleared first, because once
                        // partner.BuddyMatch is null the partner can no longer be reached.
                        partner.BuddyMatch[0].BuddyMatch = null;
                        partner.BuddyMatch = null;
                    }
                }
            }
        }

        /// <summary>
        /// Remove those re-matched proteins that have too few peptides.
        /// This is time consuming, and may be parallelized.
        /// </summary>
        private bool RemoveBadProteins(ref List<ProteinMatched> originalMatches)
        {
            // count how many proteins have matches only to fragment 2's
            IEnumerable<ProteinMatched> badProts1 = _sortedProts.Select(prot => new
            {
                prot,
                first = prot.matches.Where(match => match.Status == PepPrecursorProductMatch.State.Matched
                                        && match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag1
                                        && match.ParentMatch == null).FirstOrDefault()
            }).Select(a => new
            {
                entry = a,
                bMissing = a.first == null
            })
            .Where(a => a.bMissing)
            .Select(a => a.entry.prot)
            ;

            // count how many peptides per protein are matched
            IEnumerable<ProteinMatched> badProts2 =
                _sortedProts.Select(prot => new
                {
                    prot,
                    matches = prot.matches
                             .Where(match => match.Status == PepPrecursorProductMatch.State.Matched && match.ParentMatch == null).Select(match => match.statistics.numFragsMatched).ToList()
                })
                .Where(a => a.matches.Count < _processingParams.NumPepMin || a.matches.Sum() < _processingParams.NumBYLOfProtMin
                )
                .Select(a => a.prot);
            IEnumerable<ProteinMatched> badProts = badProts1.Concat(badProts2);
            Dictionary<int, ProteinMatched> badProtDict = new Dictionary<int, ProteinMatched>();
            // The bad-protein queries above are lazy, so enumerating them here fixes the bad set
            // before any status is changed below; Concat can yield the same protein from both
            // queries, and the key check keeps one entry per key.
            foreach (ProteinMatched prot in badProts)
            {
                // could be a merged protein with the same accession twice
                if (!badProtDict.ContainsKey(prot.protein.Key))
                {
                    badProtDict.Add(prot.protein.Key, prot);
                }
            }

            // True if any protein was flagged, even when none of its matches were still Matched.
            bool badProteinsRemoved = false;
            foreach (ProteinMatched prot in badProtDict.Values)
            {
                badProteinsRemoved = true;
                foreach (PepPrecursorProductMatch match in prot.matches)
                {
                    if (match.Status == PepPrecursorProductMatch.State.Matched)
                    {
                        // Freeing the precursor and product AMRTs returns them to the pool, so a
                        // later depletion can give them to a competing protein.
                        match.Status = PepPrecursorProductMatch.State.DepletedBYPepLimit;
                        match.parentChild.Parent.Status = AmrtData.State.Free;

                        foreach (PepPrecursorProductMatch.ProductMatch product in match.products)
                        {
                            product.product.Status = AmrtData.State.Free;
                        }
                    }
                }
            }

            // Only the list passed by ref is pruned; when it is _sortedProts, the master protein
            // list itself shrinks.
            originalMatches = originalMatches.Where(match => !badProtDict.ContainsKey(match.protein.Key)).ToList();

            return badProteinsRemoved;
        }

        /// <summary>
        /// Deplete the proteins to distribute duplicate ion score between competing
        /// protein homologs.
        /// </summary>
        private List<PepPrecursorProductMatch> DepleteInternal()
        {
            List<PepPrecursorProductMatch> matches = GetRawMatches();

            // increase the score on the raw matches
            if (_processingParams.FindNGlycoIons || _processingParams.FindOGlycoIons)
            {
                foreach (PepPrecursorProductMatch match in matches)
                {
                    if (match.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide
                        || match.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide)
                    {
                        // A score below the boost is raised once, e.g. with a boost of 5 a score
                        // of 3 becomes 8; a score of 6 is left unchanged.
                        if (match.statistics.rawPepScore < _processingParams.GlycoScoreBoost)
                        {
                            match.statistics.rawPepScore += _processingParams.GlycoScoreBoost;
                        }
                    }
                }
            }

            // Create an AVL tree
            AvlTree<PepPrecursorProductMatch> treePepMatch = new AvlTree<PepPrecursorProductMatch>(
                                                    PepPrecursorProductMatch.StableCompare);
            // Add all of our matches to the tree
            treePepMatch.AddRange(matches);

            // Keep track of what is left after we deplete
            List<PepPrecursorProductMatch> matched = new List<PepPrecursorProductMatch>();

            PeptideDepleteLoop(treePepMatch, matched);
            return matched;
        }

        /// <summary>
        /// Recalculates the peptide and protein scores for all proteins.
        /// </summary>
        /// <returns>List of all raw peptide matches.</returns>
        private List<PepPrecursorProductMatch> GetRawMatches()
        {
            // Matched AMRT flags are cleared before rescoring, so evidence claimed by an earlier
            // depletion does not carry over.
            ClearMatchedAmrts();

            // Create a list so we can sort by score for depleteion
            List<PepPrecursorProductMatch> matches = _sortedProts.SelectMany(prot => prot.matches, (prot, match) => new { prot, match })
                                                .Where(a => a.match.ParentMatch == null)
                                                .Select(a => a.match)
                                                .ToList();

            // Each worker gets its own ScoreTemp scratch object, and the final action has nothing
            // to merge; CalculatePepScore therefore runs concurrently and may only write to its
            // own match and temps.
            Parallel.ForEach(matches, _parallelOptions,
                             () => new ScoreTemp(),
                             (match, state, temps) =>
                             {
                                 // Reset the statuses of the current match and products
                                 match.Status = PepPrecursorProductMatch.State.Free;
                                 match.products.ForEach(x => x.Status = PepPrecursorProductMatch.State.Free);

                                 CalculatePepScore(match, true, PepPrecursorProductMatch.State.Matched, temps);

                                 return temps;
                             },
                             _ => { }
                            );

            // Calculate protein scores
            foreach (ProteinMatched prot in _sortedProts)
            {
                CalculateProteinScore(prot);
            }
            return matches;
        }

        private void FilterProteins()
        {
            // The FDR filter works on the sorted order.
            _sortedProts.Sort(ProteinMatched.StableCompare);

            FilterProteinsByFalsePositiveRate(_processingParams.ProtFalsePositiveRateMax,
                                              _sortedProts, _protDictionary);

            // depleting after setting the false discovery rates so they
            // keep the same FDR's as before depleting.  DistractionRatio2 is calculated,
            // but not DistractionRatio as the false discovery rate has already been set in AssessHomologs
            // there may be other distraction proteins included (with false as the bool).
            if (!_ioParams.OutputDistractionProteins)
            {
                // Materialized first so the list is not modified while being enumerated.
                List<ProteinMatched> toRemove = _sortedProts.Where(prot => prot.protein.Type != ProteinData.DBType.Regular).ToList();
                foreach (ProteinMatched prot in toRemove)
                {
                    _sortedProts.Remove(prot);
                }
            }
            // Rebuilt so the dictionary matches the list after distraction proteins are removed.
            _protDictionary = _sortedProts
                .ToDictionary(p => p.protein.Key, p => p);

            // If we are over-riding the FDR, set the stats back again
            bool doHomologCalcesSearch = _processingParams.ProtFalsePositiveRateMax == 100.0f;
            CalculateHomologIndexes(doHomologCalcesSearch);

            _sortedProts.Sort(ProteinMatched.StableCompare);
        }

        private int ProductCount(PepPrecursorProductMatch match)
        {
            return ProductCount(match.products);
        }

        /// <summary>
        /// Returns the number of product matches.
        /// When NoLossScoring is enabled, only unmodified fragments are counted.
        /// </summary>
        private int ProductCount(List<PepPrecursorProductMatch.ProductMatch> products)
        {
            // Under NoLossScoring, neutral-loss fragments are not counted.
            if (_processingParams.NoLossScoring)
            {
                IEnumerable<PepPrecursorProductMatch.ProductMatch> filtered =
                    products.Where(prod => prod.fragment.Loss == Neutral.LossType.None);
                return filtered.Count();
            }

            return products.Count;
        }

        /// <summary>
        /// Promotes matched PepFrag2 matches to PepFrag1 when the precursor lies inside the mass
        /// window and enough distinct fragments are matched.
        /// </summary>
        private void ConvertPepFrag2ToPepFrag1(List<PepPrecursorProductMatch> matched)
        {
            // With DisableShortPepFrag1 set, peptides shorter than PepMinNumAAcids are never
            // promoted.
            IEnumerable<PepPrecursorProductMatch> pepfrag2s = _processingParams.DisableShortPepFrag1
                              ? matched.Where(match => match.Status == PepPrecursorProductMatch.State.Matched
                                                        && match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag2
                                                        && !(match.pepData.sequence.Length < _processingParams.PepMinNumAAcids))
                              : matched.Where(match => match.Status == PepPrecursorProductMatch.State.Matched
                                                        && match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag2);

            foreach (PepPrecursorProductMatch match in pepfrag2s)
            {
                AmrtData protAmrt = match.parentChild.Parent;

                Double delt = protAmrt.MassCal - match.pepData.Mass;
                // For example, a 1000 Da peptide with a 0.01 Da difference is 10 ppm.
                double ppm = (1000.0 * 1000.0 * delt) / match.pepData.Mass;

                // The window is symmetric and its bounds are excluded.
                if (ppm >= _processingParams.PrecMuWindowPPM || ppm <= -_processingParams.PrecMuWindowPPM) continue;

                int numProds = 0;

                if (_processingParams.NoLossScoring)
                {
                    // Here every no-loss product counts, including several at the same position.
                    foreach (PepPrecursorProductMatch.ProductMatch product in match.products)
                    {
                        if (product.Status != PepPrecursorProductMatch.State.Matched
                            || product.fragment.Loss != Neutral.LossType.None) continue;

                        AmrtData prodAmrt = product.product;

                        double prodDelt = prodAmrt.MassCal - product.fragment.Mass;
                        double prodPpm = (1000.0 * 1000.0 * prodDelt) / product.fragment.Mass;

                        if (!(Math.Abs(prodPpm) < _processingParams.ProdMuWindowPPM)) continue;
                        numProds++;
                    }
                }
                else
                {
                    int size = match.pepData.sequence.Length;
                    // Sized Length + 1 so any fragment position from 0 to Length is a valid index;
                    // each map marks a position once per ion series.
                    bool[] nMap = new bool[size + 1], cMap = new bool[size + 1];

                    foreach (PepPrecursorProductMatch.ProductMatch product in match.products)
                    {
                        if (product.Status != PepPrecursorProductMatch.State.Matched
                            || product.fragment.Loss >= Neutral.LossType.Hydrogen) continue;

                        AmrtData prodAmrt = product.product;

                        double prodDelt = prodAmrt.MassCal - product.fragment.Mass;
                        double prodPpm = (1000.0 * 1000.0 * prodDelt) / product.fragment.Mass;

                        if (!(Math.Abs(prodPpm) < _processingParams.ProdMuWindowPPM)) continue;

                        int pos = product.fragment.position;
                        // A/B/C and X/Y/Z fill separate maps, so b3 and y3 count as two, but b3
                        // and a no-loss-below-Hydrogen variant of b3 count as one; other kinds are
                        // not counted.
                        switch (product.fragment.Kind)
                        {
                            case Fragment.Type.A:
                            case Fragment.Type.B:
                            case Fragment.Type.C:
                                if (!cMap[pos])
                                {
                                    cMap[pos] = true;
                                    numProds++;
                                }
                                break;
                            case Fragment.Type.X:
                            case Fragment.Type.Y:
                            case Fragment.Type.Z:
                                if (!nMap[pos])
                                {
                                    nMap[pos] = true;
                                    numProds++;
                                }
                                break;
                        }
                    }
                }

                // Fewer qualifying fragments than NumBYLMin leaves the match as PepFrag2.
                if (numProds < _processingParams.NumBYLMin) continue;

                match.pepMatchType = PepPrecursorProductMatch.MatchType.PepFrag1;
            }
        }
    }
}
