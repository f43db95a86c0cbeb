/*
 * Runs a final sweep that matches leftover spectral signals to protein digests, plus helpers for
 * scoring and curation. SweepPass digests each sorted protein and matches theoretical fragments
 * against still-Free product AMRTs. It also matches complementary fragments from GetPrimeFragments
 * against parent-minus-child mass differences, then keeps the best parent per digest. Candidates
 * are scored, ranked and accepted greedily from the top: each acceptance claims its parent and
 * products, and lower-ranked competitors are rescored and re-inserted. Accepted matches land in
 * the ProteinMatched lists shared by _sortedProts and _protDictionary, which
 * CorrectMatchedHomologs later redistributes through the _homologMatch tracker also fed by
 * SweepPass. The remaining methods apply acceptance rules, calibrate curation thresholds from
 * distraction-peptide scores, search parents by mass, and test labeled-modification positions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
    public partial class IonAccounting
    {
        /// <summary>
        /// Only parents still Free take part; ordering them by RetT fixes the order in which their
        /// child pairs enter deltaMassPairs before that list is re-sorted by delta mass.
        /// </summary>
        private void SweepPass()
        {
            _progReporter.ReportDescription("{0}: {1}", "SweepPass", "Processing");
            _progReporter.ReportProgress(0.0f);

            var parentChildren = (from pc in _parentChildren
                                 where pc.Parent.Status == AmrtData.State.Free
                                 orderby pc.Parent.RetT
                                 select pc).ToList();


            // Maps a parent ID to the product matches gathered for it under the current
            // variable-modification option; it is cleared for every option.
            var parentProductMatches = new Dictionary<int, List<PepPrecursorProductMatch.ProductMatch>>();

            var proteinCnt = _sortedProts.Count;

            // Every Free child of every Free parent yields one pair holding parent calibrated mass
            // minus child mass, sorted ascending; prime fragment masses are compared against this
            // DeltaMass. Status is filtered only here, so pairs are not re-checked later in the
            // pass.
            var deltaMassPairs = (from pair in (from pc in parentChildren
                                 from child in pc.Children
                                 select new { pc, child })
                        where pair.child.Status == AmrtData.State.Free
                        let deltaMass = _le[pair.pc.Parent.ID].MassCal - pair.child.MassCal
                        orderby deltaMass
                        select new DeltaMassPair() { ParentChild = pair.pc, HEAmrt = pair.child, DeltaMass = deltaMass }).ToList();

                // The fragment tolerance is the configured product window widened by half. The
                // three lists are allocated once and cleared for reuse on every digest and
                // modification option.
                var tolerance = _processingParams.ProdMuWindowPPM * 1.5f;
                var peptideResults = new List<PepPrecursorProductMatch>();
                var fragments = new List<Fragment>(120);
                var primaryFragments = new List<Fragment>(120);

                // One progress step per protein; the increment comes before the skip test, so
                // skipped proteins still advance the bar.
                _progReporter.SetupProgressIteration(1.0f, proteinCnt);
                foreach (var protMatched in _sortedProts)
                {
                    _progReporter.IncrementProgress();
                    // Proteins whose type is not Regular are swept only when MatchPass2Randoms is
                    // set.
                    if (!_processingParams.MatchPass2Randoms && protMatched.protein.Type != ProteinData.DBType.Regular)
                        continue;

                    // Four digest sets are built (plain and by-AA, each with and without variable
                    // modifications) and concatenated lazily, so they are walked one after another
                    // in this order.
                    var baseDigest = _digest.CreateDigest(protMatched.protein, false);
                    var digestByAA = _digest.CreateDigest(protMatched.protein, true);
                    var variableDigest = _digest.CreateVariableDigest(protMatched.protein, false);
                    var variableDigestAA = _digest.CreateVariableDigest(protMatched.protein, true);


                    var allDigests = baseDigest.Concat(digestByAA).Concat(variableDigest).Concat(variableDigestAA);

                    foreach (var digest in allDigests)
                    {
                        // Digests for which the homolog tracker's AddMatch returns false are not
                        // processed further.
                        if (!_homologMatch.AddMatch(digest.Sequence))
                            continue;

                        bool pepFound = false;
                        // A digest already matched for this protein in an earlier pass is skipped.
                        // The match requires the same start, the same length and an exactly equal
                        // mass.
                        foreach(var matched in protMatched.matches)
                        {
                            if (matched.pepData.sequence.Start == digest.Sequence.Start && matched.pepData.sequence.Length == digest.Sequence.Length && matched.pepData.Mass == digest.MHPlus)
                            {
                                pepFound = true;
                                break;
                            }
                        }

                        if (pepFound)
                            continue;
                    
                        //save match Results : Note, for each sub-peptide need C minus O M and N
                        var seq = digest.Sequence;
                        Peptide peptide = new Peptide(seq, _aaDB, false);

                        //loop over the variable mod options for each original match.
                        List<List<Modification>> varMods = new List<List<Modification>>();
                        // With no variable modifications, a single empty list makes the loop below
                        // run once for the unmodified peptide.
                        if (digest.VarMods == null || digest.VarMods.Count == 0)
                        {
                            varMods.Add(new List<Modification>());
                        }
                        else
                        {
                            varMods.AddRange(digest.VarMods);
                        }

                        // Holds the best candidate across all modification options of this digest:
                        // more products wins, and equal counts go to the lower mean squared error.
                        PepPrecursorProductMatch bestMatch = null;
                        var bestMeanSqError = double.MaxValue;

                        foreach (var varMod in varMods)
                        {
                            // Clearing the dictionary only drops its entries. A list already
                            // referenced by bestMatch.products stays intact because each parent
                            // gets a new list per option.
                            primaryFragments.Clear();
                            parentProductMatches.Clear();

                        peptide.GetFragments(varMod, _processingParams.EnabledFragmentTypes, primaryFragments, _fragLimits);

                        //first matched with primary fragments, get mass, look other way around to match primes
                        foreach (var primary in primaryFragments)
                            {
                                // Each primary fragment is looked up across the whole _heByMass
                                // array within tolerance; products no longer Free are ignored.
                                foreach (var product in FindMatchingAmrts(_heByMass, 0, _heByMass.Length, primary.Mass, tolerance))
                                {
                                    if (product.Status != AmrtData.State.Free)
                                        continue;

                                    var prodMatch = new PepPrecursorProductMatch.ProductMatch()
                                    {
                                        product = product,
                                        fragment = primary
                                    };

                                    // The same ProductMatch object is credited to every Free
                                    // parent of the product. A null entry means the product has no
                                    // known parents and is dropped.
                                    var childParent = _childParents[product.OriginalID];

                                    if (childParent != null)
                                    {
                                        //add product to all parents of product
                                        foreach (var parent in childParent.Parents)
                                        {
                                            if (parent.Status != AmrtData.State.Free)
                                                continue;

                                            if (!parentProductMatches.TryGetValue(parent.ID, out List<PepPrecursorProductMatch.ProductMatch> matches))
                                            {
                                                matches = new List<PepPrecursorProductMatch.ProductMatch>();
                                                parentProductMatches[parent.ID] = matches;
                                            }

                                            matches.Add(prodMatch);
                                        }
                                    }
                                }
                            }

                            //get prime fragments	
                            fragments.Clear();
                        // Each prime fragment carries the complementary mass; for example, peptide
                        // mass 1500 and a b fragment of 600 give 900. It is matched against pairs
                        // whose parent minus child is near 900, and credited to that pair's own
                        // parent.
                        GetPrimeFragments(peptide.Mass, seq.Length, primaryFragments, fragments);
                        foreach (var primeFragment in fragments)
                            {
                                foreach (var match in FindMatchingByDeltaMass(deltaMassPairs, primeFragment.Mass, tolerance))
                                {
                                    if (!parentProductMatches.TryGetValue(match.ParentChild.Parent.ID, out List<PepPrecursorProductMatch.ProductMatch> matches))
                                    {
                                        matches = new List<PepPrecursorProductMatch.ProductMatch>();
                                        parentProductMatches[match.ParentChild.Parent.ID] = matches;
                                    }

                                    matches.Add(new PepPrecursorProductMatch.ProductMatch() { product = match.HEAmrt, fragment = primeFragment });
                                }
                            }

                            // The stored modifications are the digest's fixed ones followed by the
                            // current variable option; one description is shared by all parents of
                            // this option.
                            var mods = new List<Modification>(digest.FixedMods);
                        mods.AddRange(varMod);
                        var pepDesc = new PepPrecursorProductMatch.PepDescription()
                        {
                            sequence = digest.Sequence,
                            Mass = digest.MHPlus,
                            Modifications = mods
                        };

                            foreach (var parentProduct in parentProductMatches)
                            {
                                // A parent qualifies only with more than NumBYLMin + 2 matches;
                                // with NumBYLMin = 3 it needs at least 6.
                                if (parentProduct.Value.Count > _processingParams.NumBYLMin + 2)
                                {
                                    // The error is computed only when this parent can at least tie
                                    // the current best. Otherwise it stays 0, and the count test
                                    // below already rejects the parent.
                                    double meanSqMassError = 0.0;
                                    if (bestMatch == null || parentProduct.Value.Count >= bestMatch.products.Count)
                                    {
                                        foreach (var prodMatch in parentProduct.Value)
                                        {
                                            var error = 0.0;
                                            if (prodMatch.fragment.Kind == Fragment.Type.AM ||
                                                prodMatch.fragment.Kind == Fragment.Type.BM ||
                                                prodMatch.fragment.Kind == Fragment.Type.CM ||
                                                prodMatch.fragment.Kind == Fragment.Type.XM ||
                                                prodMatch.fragment.Kind == Fragment.Type.YM ||
                                                prodMatch.fragment.Kind == Fragment.Type.ZM)
                                            {
                                                error = prodMatch.fragment.Mass - prodMatch.product.MassCal;
                                            }
                                            else
                                            {
                                                error = prodMatch.fragment.Mass - (_le[parentProduct.Key].MassCal - prodMatch.product.MassCal);
                                            }

                                            meanSqMassError += error * error;
                                        }

                                        // Dividing the summed squares by the match count gives the
                                        // mean squared error that breaks ties on equal product
                                        // counts.
                                        meanSqMassError /= parentProduct.Value.Count;
                                    }

                                    if (bestMatch == null || parentProduct.Value.Count > bestMatch.products.Count || (parentProduct.Value.Count == bestMatch.products.Count && meanSqMassError < bestMeanSqError))
                                    {
                                        // _leIDToPC maps the parent ID back to its ParentChild.
                                        // MatchType.Sweep is the type PassesRules accepts
                                        // unconditionally.
                                        var newMatch = new PepPrecursorProductMatch
                                        {
                                            parentChild = _leIDToPC[parentProduct.Key],
                                            pepData = pepDesc,
                                            products = parentProduct.Value,
                                            pepMatchType = PepPrecursorProductMatch.MatchType.Sweep
                                        };

                                        bestMatch = newMatch;
                                        bestMeanSqError = meanSqMassError;
                                    }
                                }
                            }
                        }

                        // At most one result is kept per digest, for the single best parent over
                        // all modification options.
                        if (bestMatch != null)
                            peptideResults.Add(bestMatch);
                    }
                }

                // The same stable ordering is used for Sort and, wrapped as an IComparer, for the
                // BinarySearch that re-inserts rescored matches.
                Comparison<PepPrecursorProductMatch> comp = PepPrecursorProductMatch.StableCompare;
                var comp2 = new ListHelper.Comparison2Comparer<PepPrecursorProductMatch>(comp);

                //score the peptide results
                var tempScores = new ScoreTemp();
                // Every result is scored before sorting, so the list order reflects the initial
                // scores.
                peptideResults.ForEach(x => { CalculatePepScore(x, false, PepPrecursorProductMatch.State.Free, tempScores); });
                peptideResults.Sort(comp);

                // Maps each product ID to all results that use it, including the result itself, so
                // accepting one result can find its competitors.
                var allProducts = from match in peptideResults from prod in match.products select new { match, prod };
                var productMatches = allProducts.GroupBy(a => a.prod.product.ID, a => a.match).
                    ToDictionary(x => x.Key);

                //now curate list to remove conflicts as we go, going from high to low quality
                //maintain a sorted list for binary search sake
                Predicate<PepPrecursorProductMatch> predicate;
                int index;

                // The list is edited while iterating. Competitors are removed after position ii
                // and re-inserted into the range starting at ii, so Count is re-read each pass.
                for (var ii = 0; ii < peptideResults.Count; ii++)
                {
                    var pepResult = peptideResults[ii];

                    if (pepResult == null)
                        continue;

                    // A result with fewer than NumBYLMin products, per ProductCount, is passed
                    // over without being accepted.
                    var productCount = ProductCount(pepResult);

                    if (productCount < _processingParams.NumBYLMin)
                        continue;

                    if (!this._protDictionary.TryGetValue(pepResult.pepData.sequence.Protein.Key, out ProteinMatched protMatched))
                        continue;

                    // A parent already claimed by a higher-ranked result blocks this one, so each
                    // parent is accepted at most once.
                    if (pepResult.parentChild.Parent.Status != AmrtData.State.Free)
                        continue;

                    //filter out peptides with already used products
                    pepResult.products = pepResult.products.Where(prod => prod.product.Status == AmrtData.State.Free).ToList();

                    if (!PassesSweepRules(pepResult))
                        continue;

                    // The parent is claimed before the products are processed, so competitors
                    // sharing this parent are skipped by the status test below.
                    pepResult.parentChild.Parent.Status = AmrtData.State.Matched;
                    var matchesToBeRecalced = new Set<PepPrecursorProductMatch>();
                    foreach (var product in pepResult.products)
                    {
                        if (product.product.Status != AmrtData.State.Free) continue;

                        // The match's own state is always set to Matched, while the underlying
                        // AMRT is claimed only under DepleteFragments.
                        product.Status = PepPrecursorProductMatch.State.Matched;
                        if (this._processingParams.DepleteFragments)
                        {
                            product.product.Status = AmrtData.State.Matched;
                        }
                        // Only competitors with a still-Free parent are touched. A competitor
                        // sharing several products is removed and rescored on the first one; after
                        // that FindIndex returns -1 and it is skipped.
                        foreach (var recalcMatch in productMatches[product.product.ID])
                        {
                            if (ReferenceEquals(recalcMatch, pepResult)) continue;

                            if (recalcMatch.parentChild.Parent.Status != AmrtData.State.Free) continue;

                            predicate = (PepPrecursorProductMatch x) => { return ReferenceEquals(x, recalcMatch); };
                            // The search starts at ii + 1, so results already accepted or passed
                            // over are never moved.
                            index = peptideResults.FindIndex(ii + 1, predicate);
                            if (index <= ii || index >= peptideResults.Count) continue;

                            peptideResults.RemoveAt(index);
                            CalculatePepScore(recalcMatch, false, PepPrecursorProductMatch.State.Free, tempScores);
                            // The set holds each rescored competitor once for re-insertion after
                            // all products are handled.
                            matchesToBeRecalced.Add(recalcMatch);
                        }
                    }

                    protMatched.matches.Add(pepResult);

                    foreach (var m in matchesToBeRecalced)
                    {
                        // When removals have emptied the tail, the match is appended. Otherwise it
                        // is placed in sorted order within the range from ii to the end.
                        if (ii >= peptideResults.Count)
                        {
                            peptideResults.Add(m);
                            continue;
                        }
                        else
                        {
                            index = peptideResults.BinarySearch(ii, peptideResults.Count - ii, m, comp2);
                            // A negative BinarySearch result is the complement of the insertion
                            // point; for example, -8 means insert at 7.
                            if (index < 0)
                                index = ~index;
                            if (index < 0 || index > peptideResults.Count)
                                continue;

                            peptideResults.Insert(index, m);
                        }
                    }
                }

                _progReporter.ReportProgress(100.0f);
            }

        /// <summary>
        /// Builds one complementary fragment per input, in the same order, after clearing the
        /// output list. Each has mass pepMass - frag.Mass and the same position and Loss, with its
        /// kind mapped to the matching M kind. For example, pepMass 1200 and a Y fragment of 450
        /// give a YM fragment of 750. Kinds not listed map to BM. pepLen is not read.
        /// </summary>
        private void GetPrimeFragments(double pepMass, int pepLen, List<Fragment> fragments, List<Fragment> primeFragments)
        {
            primeFragments.Clear();

            for (int ii = 0; ii < fragments.Count; ii++)
            {
                var frag = fragments[ii];
                var type = Fragment.Type.BM;
                switch (frag.Kind)
                {
                    case Fragment.Type.A:
                        type = Fragment.Type.AM;
                        break;
                    case Fragment.Type.B:
                        type = Fragment.Type.BM;
                        break;
                    case Fragment.Type.C:
                        type = Fragment.Type.CM;
                        break;
                    case Fragment.Type.X:
                        type = Fragment.Type.XM;
                        break;
                    case Fragment.Type.Y:
                        type = Fragment.Type.YM;
                        break;
                    case Fragment.Type.Z:
                        type = Fragment.Type.ZM;
                        break;
                    default:
                        break;
                }

                primeFragments.Add(new Fragment() { Mass = pepMass - frag.Mass, position = frag.position, Kind = type, Loss = frag.Loss });
            }
        }

        /// <summary>
        /// Lower-bound search that requires parentChildren sorted ascending by Parent.MassCal. It
        /// returns the first index whose mass is at least searchMass, or Length when none is. For
        /// masses [100, 200, 200, 300], 200 gives 1, 250 gives 3 and 400 gives 4.
        /// </summary>
        private int BinarySearchParentChildren(ParentChild[] parentChildren, double searchMass)
        {
            var front = 0;
            var back = parentChildren.Length - 1;

            // Exit when front and back meet
            while (front <= back)
            {
                // Computing the midpoint from the difference keeps front + back from overflowing
                // an int.
                int mid = front + ((back - front) >> 1);
                double candidate = parentChildren[mid].Parent.MassCal;
                if (candidate < searchMass)
                    front = mid + 1;
                else
                    back = mid - 1;
            }

            //make sure front leads back to a match, i.e. the first parent match
            if (front > 0 && front < parentChildren.Length && parentChildren[front].Parent.MassCal == searchMass)
            {
                // Steps back over equal masses so the first equal entry is returned; on exit from
                // the loop above front already points at it.
                while (front > 0 && parentChildren[front - 1].Parent.MassCal == searchMass)
                {
                    front--;
                }
            }

            return front;
        }

        /// <summary>
        /// Looks up the ParentChild whose parent has the hard-coded ID, runs a DeltaMassSearch over
        /// its children, and writes the result graph to a CSV only when user output is enabled.
        /// Nothing is returned, and it returns early when the parent is not found.
        /// </summary>
        private void DeNovoSearch()
        {
            var pepID = 10516;
            var start = BinarySearchParentChildren(_parentChildren, _le[pepID].MassCal);
            ParentChild parentChild = null;
            // The scan starts at the first entry with the parent's mass and stops once the ID is
            // found or the masses pass it.
            for (; start < _parentChildren.Length && parentChild == null; start++)
            {
                if (_parentChildren[start].Parent.ID == pepID)
                    parentChild = _parentChildren[start];


                if (_parentChildren[start].Parent.MassCal > _le[pepID].MassCal)
                    break;
            }

            if (parentChild == null)
                return;

            // The DeltaMassSearch tolerance is the product window widened by a tenth.
            var tolerance = _processingParams.ProdMuWindowPPM * 1.1f;
            var deltaMassSearch = new DeltaMassSearch(tolerance, _aaDB, 2, _processingParams.VariableModifications);
            var results = deltaMassSearch.Search(parentChild.Parent, parentChild.Children);
            if (_params.InputOutputParams.IsUserOutputEnabled)
            {
                string path = Path.Combine(_ioParams.UserOutputDir, "deltaMassMatch.csv");
                deltaMassSearch.DumpGraph(path, true, parentChild.Parent, results);
            }
        }

        /// <summary>
        /// Dispatches acceptance rules by match type. In-source and neutral-loss types pass
        /// unconditionally, as does Sweep, whose results were already checked by PassesSweepRules
        /// in SweepPass. Any type not listed is rejected.
        /// </summary>
        private bool PassesRules(PepPrecursorProductMatch match)
        {
            switch (match.pepMatchType)
            {
                case PepPrecursorProductMatch.MatchType.PepFrag1:
                    {
                        return PassesRawMatchRules(match);
                    }
                case PepPrecursorProductMatch.MatchType.PepFrag2:
                    {
                        return PassesPepFrag2Rules(match);
                    }
                case PepPrecursorProductMatch.MatchType.MissedCleavage:
                    {
                        return PassesMissedCleavageRules(match);
                    }
                case PepPrecursorProductMatch.MatchType.VarMod:
                    {
                        return PassesVarModRules(match);
                    }
                case PepPrecursorProductMatch.MatchType.ProcessedPeptide:
                    {
                        return PassesProcessedRules(match);
                    }
                case PepPrecursorProductMatch.MatchType.PartialDigest:
                    {
                        return PassesPartialDigestRules(match);
                    }
                case PepPrecursorProductMatch.MatchType.NonSpecificCleavage:
                    {
                        return PassesNonSpecificRules(match);
                    }
                case PepPrecursorProductMatch.MatchType.InSource:
                case PepPrecursorProductMatch.MatchType.NeutralLoss_H2O:
                case PepPrecursorProductMatch.MatchType.NeutralLoss_NH3:
                case PepPrecursorProductMatch.MatchType.NeutralLoss_H3PO4:
                case PepPrecursorProductMatch.MatchType.NeutralLoss_Phos:
                    {
                        return true;
                    }                    
                case PepPrecursorProductMatch.MatchType.DiSulfide:
                    {
                        return PassesDiSulfideRules(match, _iDisulfideMod);
                    }
                case PepPrecursorProductMatch.MatchType.N_GlycoPeptide:
                case PepPrecursorProductMatch.MatchType.O_GlycoPeptide:
                    {
                        return PassesGlycoPepRules(match);
                    }
                case PepPrecursorProductMatch.MatchType.Sweep:
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }


        /// <summary>
        /// Accepts a protein when enough of its matches are in the Free, HomologUnMatched or
        /// Matched state (at least NumPepMin). Their fragments must also reach NumBYLOfProtMin:
        /// non-redundant b and y counts plus glyco fragment counts, plus one per glyco peptide. The
        /// sum returns true as soon as it reaches the minimum; for example, contributions 4, 3, 5
        /// against a minimum of 10 pass on the third match.
        /// </summary>
        private bool PassesProtRules(ProteinMatched protMatched)
        {
            var preScreen = protMatched.matches.Where(match =>(match.Status == PepPrecursorProductMatch.State.Free ||
                                                            match.Status == PepPrecursorProductMatch.State.HomologUnMatched ||
                                                            match.Status == PepPrecursorProductMatch.State.Matched)).ToList();

                if (preScreen.Count >= _processingParams.NumPepMin)
            {
                var fragCount = 0;
                foreach (var match in preScreen)
                {
                    fragCount += match.statistics.numFragsBNonRedundant + match.statistics.numFragsYNonRedundant;

                    fragCount += match.statistics.numGpFragments;
                    if (match.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide ||
                        match.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide)
                        fragCount++;

                    if (fragCount >= _processingParams.NumBYLOfProtMin)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calibrates curation thresholds from distraction peptides, meaning non-Regular proteins
        /// without a ParentMatch. With at least 100 of them, the red and green thresholds become
        /// median plus a configured number of standard deviations. The raw-score median and
        /// deviation set GlycoScoreBoost when glyco search is on. With fewer, the thresholds keep
        /// their current values and GlycoScoreBoost gets a fixed value.
        /// </summary>
        private void CalculateRedGreenCurationScores(IEnumerable<PepPrecursorProductMatch> rawMatches)
        {
            //protect igainst bad threshold calculations
            //first find peptides passing the threshold that are not a derivative peptide with a parent match
            var randomScores = (from pep in rawMatches
                    where pep.pepData.sequence.Protein.Type != ProteinData.DBType.Regular && pep.ParentMatch == null
                    select pep.statistics.pepScore).ToList();

            var glyco = _processingParams.FindNGlycoIons || _processingParams.FindOGlycoIons;

            var lenList = randomScores.Count;
            if (lenList >= 100)
            {
                float medianRandScore, randScoreStd;
                CalcThresholds(randomScores, out medianRandScore, out randScoreStd);

                this._processingParams.CuratePepGreenGT = medianRandScore + randScoreStd * _processingParams.YellowToGreenStds;
                this._processingParams.CuratePepRedLT = medianRandScore + randScoreStd * _processingParams.RedToYellowStds;

                this._progReporter.LogOutputMessage("");
                this._progReporter.LogOutputMessage($"Calibrating AutoCurate Thresholds using {lenList} distraction peptides");
                this._progReporter.LogOutputMessage($"Median Random pepScore {medianRandScore} Std Random pepScore {randScoreStd}");
                this._progReporter.LogOutputMessage($"Red-Yellow Threshold is {this._processingParams.CuratePepRedLT.ToString("F2")} which is {this._processingParams.RedToYellowStds.ToString("F2")} stddevs above the mean");
                this._progReporter.LogOutputMessage($"Yellow-Green Threshold is {this._processingParams.CuratePepGreenGT.ToString("F2")} which is {this._processingParams.YellowToGreenStds.ToString("F2")} stddevs above the mean");


                // CalcThresholds reorders its list in place, so each score set is collected into a
                // fresh list; rawMatches is enumerated once per list.
                var randomRawScores = (from pep in rawMatches
                                    where pep.pepData.sequence.Protein.Type != ProteinData.DBType.Regular && pep.ParentMatch == null
                                    select pep.statistics.rawPepScore).ToList();


                CalcThresholds(randomRawScores, out medianRandScore, out randScoreStd);
                this._progReporter.LogOutputMessage($"Median Random raw pepScore {medianRandScore} Std Random raw pepScore {randScoreStd}");

                if (glyco)
                {
                    _processingParams.GlycoScoreBoost = medianRandScore + _processingParams.GlycoStds * randScoreStd;
                    this._progReporter.LogOutputMessage($"Setting GlycoScoreBoost to {_processingParams.GlycoScoreBoost} Using {_processingParams.GlycoStds} stds above median");
                }
            }
            else
            {
                this._progReporter.LogOutputMessage($"Curate calibration disabled : Only found {lenList} distraction peptides");
                this._progReporter.LogOutputMessage($"Yellow-Green Threshold = {this._processingParams.CuratePepGreenGT} Red-Yellow Threshold = {this._processingParams.CuratePepRedLT}");
                if (glyco)
                {
                    _processingParams.GlycoScoreBoost = 14.0f;
                    this._progReporter.LogOutputMessage($"GlycoScoreBoost {_processingParams.GlycoScoreBoost}");
                }
            }
        }

        /// <summary>
        /// Partially sorts the list in place and needs it non-empty. With 200 scores, the median is
        /// taken at index 100 and the 85th percentile at index 170.
        /// </summary>
        private void CalcThresholds(List<float> randomScores,out float medianRandScore,out float randScoreStd)
        {
            var lenList = randomScores.Count;
            var median = lenList / 2;
            ListHelper.nth_element(randomScores, 0, median, lenList, (x, y) => { return x < y; });
            medianRandScore = randomScores[median];
            var nthIndex = (int)((lenList) * .85);
            // The second selection only searches from the median index onward, which relies on the
            // first call leaving values at least as large as the median after that index.
            ListHelper.nth_element(randomScores, median, nthIndex, lenList, (x, y) => { return x < y; });
            var score85thPercentile = randomScores[nthIndex];
            //this will just get the upper 85% and assume that belonged to a gaussian... stdev of our measurment
            randScoreStd = (score85thPercentile - medianRandScore) / 1.0364f;
        }

        /// <summary>
        /// After SetLowKeyFirst, any match whose sequence is not the tracker's first occurrence
        /// gets that first sequence. It then moves to the list of the protein owning it, or stays
        /// if that protein is this one. The indexer throws KeyNotFoundException when the owning
        /// protein is missing from _protDictionary.
        /// </summary>
        private void CorrectMatchedHomologs()
        {
            //unlike the previous versions of IADB, we remove all homologs... there should be no reason to redundantly match
            //except for l/i distinction... however this can be made better by just checkign the residus and xchanging L for I
            //after checking the product peaks

            _homologMatch.SetLowKeyFirst();
            foreach (var protMatched in _sortedProts)
            {
                var matches = new List<PepPrecursorProductMatch>();
                foreach (var match in protMatched.matches)
                {
                    if (!_homologMatch.IsFirstMatch(match.pepData.sequence))
                    {
                        var firstMatch = _homologMatch.FirstMatch(match.pepData.sequence);
                        match.pepData.sequence = firstMatch;
                        if (firstMatch.Protein.Key == protMatched.protein.Key)
                            matches.Add(match);
                        else
                            _protDictionary[firstMatch.Protein.Key].matches.Add(match);
                    }
                    else
                    {
                        matches.Add(match);
                    }
                }
                // The list is rebuilt so moved matches leave this protein. Matches appended
                // earlier to a protein not yet visited are kept because they sit in its current
                // list.
                protMatched.matches = matches;
            }
        }

        /// <summary>
        /// Returns the smallest position of any labeled modification, or the sequence length when
        /// none is labeled.
        /// </summary>
        private int MinLabeledPos(PepPrecursorProductMatch parent)
        {
            var minLabeledPos = parent.pepData.sequence.Length;
            foreach (var mod in parent.pepData.Modifications)
            {
                var modDesc = ModificationDescription.GetMod(mod.iModDescription);
                if(modDesc.IsLabeled)
                {
                    var position = mod.position;
                    // A negative position is bitwise-complemented to recover the index; for
                    // example, -4 gives 3.
                    if (position < 0) position = ~position;
                    if (position < minLabeledPos)
                        minLabeledPos = position;
                }
            }

            return minLabeledPos;
        }

        /// <summary>
        /// Uses the fragment kind as flags. B-type fragments count as labeled when their position
        /// is at or beyond minBLabelPos, and Y-type fragments against minYLabelPos. For example,
        /// minBLabelPos 3 with a b fragment at position 5 returns true, and every other kind
        /// returns false.
        /// </summary>
        private bool ContainsLabeledMod(int minBLabelPos, int minYLabelPos, PepPrecursorProductMatch.ProductMatch productMatch)
        {
            if ((productMatch.fragment.Kind & Fragment.Type.B_type) != 0)
            {
                if (productMatch.fragment.position >= minBLabelPos)
                    return true;
            }
            else if ((productMatch.fragment.Kind & Fragment.Type.All_Y_type) != 0)
            {
                if (productMatch.fragment.position >= minYLabelPos)
                    return true;
            }

            return false;
        }

    }
}
