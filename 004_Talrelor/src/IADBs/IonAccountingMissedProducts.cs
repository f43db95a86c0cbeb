/*
 * Extends the ion accounting class with the steps that run around peptide matching. Matched
 * peptides are filled in with extra fragment ions that were missed, and ions and matches are
 * marked as claimed or released again, following any homologs on the same precursor and any parent
 * or buddy matches. Two indexes map precursor and product ion IDs to the match nodes that use
 * them. Free or matched ions can be written out as peak list files. Peptides from extra digests
 * are matched in parallel, and glycosylation candidates are found with retention time windows;
 * both passes add their results to each protein's match list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

using Talrelor.Utilities;


namespace Talrelor.IADBs
{
    public partial class IonAccounting
    {
        #region FillInMissedProducts


        /// <summary>
        /// Visits each Matched match, and each whose parent match, if any, is also Matched. For
        /// each one it rebuilds the peptide's full fragment list and tries MatchProduct on every
        /// fragment whose mass is not already a matched product. A hit is appended as a Matched
        /// product to the match, to its first buddy when that buddy has a fragment with equal mass,
        /// kind, position and loss, and to every eligible homolog on the same precursor ID.
        /// </summary>
        private void FillInMissedProducts()
        {
            // The same limits object is passed to every GetFragments call, for both the match and
            // its buddy.
            Peptide.FragLimits fragLimits = new Peptide.FragLimits { nTermFragStart = 1, nTermFragEnd = 0, cTermFragStart = 1, cTermFragEnd = 0 };
            foreach (ProteinMatched mProt in _sortedProts)
            {
                foreach (PepPrecursorProductMatch pepMatch in mProt.matches)
                {
                    if (pepMatch.Status != PepPrecursorProductMatch.State.Matched ||
                        (pepMatch.ParentMatch != null && pepMatch.ParentMatch.Status != PepPrecursorProductMatch.State.Matched))
                        continue;

                    // also add these to any homologous matches
                    List<PepPrecursorProductMatch> homologMatches = null;
                    // Where is a precursor entry, it becomes a new filtered list without this
                    // match and without any homolog that is unmatched or has an unmatched parent,
                    // so the shared dictionary list is left as it was. With no entry it stays
                    // null, and the homolog steps below are skipped.
                    if (_homologMatchesPerLeID.TryGetValue(pepMatch.parentChild.Parent.ID, out homologMatches))
                        homologMatches = homologMatches.Where(match => match != pepMatch && 
						                                              match.Status == PepPrecursorProductMatch.State.Matched && 
					                                                  (match.ParentMatch == null || match.ParentMatch.Status == PepPrecursorProductMatch.State.Matched)).ToList();

                    bool changed = false;
                    var protSequence = pepMatch.pepData.sequence;
                    // Only the masses of products already Matched are kept, and they are sorted so
                    // that BinarySearch below is valid. A fragment is skipped only when its mass
                    // equals a stored mass exactly: with stored masses 200.1 and 350.2, a fragment
                    // at 350.2 is skipped and one at 351.2 is searched.
                    var matchedProd = pepMatch.products.Where(prod => prod.Status == PepPrecursorProductMatch.State.Matched).Select(prod => prod.fragment.Mass).ToList();
                    matchedProd.Sort();

                    // This per-thread list is reused, so it is cleared first to keep the previous
                    // peptide's fragments out of it.
                    var frags = tempFragmentsTLS.Value;
                    frags.Clear();
                    GetFragments(pepMatch.pepData.Modifications, protSequence, _processingParams.EnabledFragmentTypes, fragLimits, frags);

                    // precalculate the buddy match fragments if present
                    if (pepMatch.HasBuddyMatch)
                    {
                        // Cleared so that only the current buddy's fragments are compared at the
                        // buddy step below.
                        tempBuddyFragments.Clear();
                        GetFragments(pepMatch.BuddyMatch[0].pepData.Modifications, pepMatch.BuddyMatch[0].pepData.sequence,
                                     _processingParams.EnabledFragmentTypes, fragLimits, tempBuddyFragments);
                    }

                    foreach (var f in frags)
                    {
                        var mass = f.Mass;
                        // only match masses that don't exist in the masses already found.
                        if (matchedProd.BinarySearch(mass) >= 0) continue; 

                        // A null result means no product ion lay within MaxMuWindowPPM of this
                        // fragment mass.
                        var prevAmrt = MatchProduct(pepMatch.parentChild, mass, _processingParams.MaxMuWindowPPM);

                        if (prevAmrt != null)
                        {
                            // Records that products were added, so that the sort at the end of
                            // this match runs only when needed.
                            changed = true;
                            pepMatch.products.Add(new PepPrecursorProductMatch.ProductMatch { fragment = f, product = prevAmrt, Status = PepPrecursorProductMatch.State.Matched });

                            // Only when DepleteFragments is set is the entry at the ion's ID in
                            // _he marked Matched, so other peptides can still use the ion
                            // otherwise.
                            if (_processingParams.DepleteFragments) 
								_he[prevAmrt.ID].Status = AmrtData.State.Matched;

                            if (pepMatch.HasBuddyMatch)
                            {
                                // need to make sure that the fragment building process is deterministic -- its not clear that it is.
                                foreach (var bFrag in tempBuddyFragments)
                                    if (bFrag.Mass == f.Mass && bFrag.Kind == f.Kind && bFrag.position == f.position && bFrag.Loss == f.Loss)
                                        pepMatch.BuddyMatch[0].products.Add(new PepPrecursorProductMatch.ProductMatch { fragment = f, product = prevAmrt, Status = PepPrecursorProductMatch.State.Matched });
                            }

                            // Every homolog gets the same fragment and ion, so they carry the same
                            // product as the match.
                            if (homologMatches != null)
                            {
                                foreach (PepPrecursorProductMatch hMatch in homologMatches)
                                    hMatch.products.Add(new PepPrecursorProductMatch.ProductMatch { fragment = f, product = prevAmrt, Status = PepPrecursorProductMatch.State.Matched });
                            }
                        }
                    }

                    // Appending puts new products at the end, so the match and its homologs are
                    // sorted again to restore the order SortProducts gives.
                    if (changed)
                    {
                        // sort the products
                        SortProducts(pepMatch);
                        if (homologMatches != null)
                            foreach (PepPrecursorProductMatch hMatch in homologMatches)
                                SortProducts(hMatch);
                    }
                }
            }
        }

        /// <summary>
        /// Orders products by fragment Kind, then position, then Loss, all ascending. Two products
        /// of the same kind at positions 3 and 5 put 3 first, and the same kind and position are
        /// ordered by Loss. List.Sort is not stable, so products with all three keys equal may
        /// swap.
        /// </summary>
        private void SortProducts(PepPrecursorProductMatch pepMatch)
        {
            pepMatch.products.Sort((x, y) => x.fragment.Kind < y.fragment.Kind ? -1 : (x.fragment.Kind > y.fragment.Kind ? 1 :
                                           (x.fragment.position < y.fragment.position ? -1 : (x.fragment.position > y.fragment.position ? 1 :
                                           (x.fragment.Loss < y.fragment.Loss ? -1 : (x.fragment.Loss > y.fragment.Loss ? 1 : 0))))));
        }
        #endregion

        #region Deplete/Undeplete
        #region UnMatch
        /// <summary>
        /// Undoes a depletion. Each homolog on the same precursor ID, other than the match, whose
        /// protein key is still in validProts is set Free and appended to rawMatches so it can be
        /// considered again, whatever its current status. The precursor ion is then freed and the
        /// match's products are released.
        /// </summary>
        private void UnDepleteMatch(PepPrecursorProductMatch match, Dictionary<int, List<PepPrecursorProductMatch>> leID2Match, Dictionary<int, ProteinMatched> validProts, List<PepPrecursorProductMatch> rawMatches)
        {
            List<PepPrecursorProductMatch> homologs = null;
            if (leID2Match.TryGetValue(match.parentChild.Parent.ID, out homologs))
            {
                foreach (PepPrecursorProductMatch homolog in homologs)
                {
                    // homologs are not the primary match, but their protein is still valid...
                    if (homolog != match && validProts.ContainsKey(homolog.pepData.sequence.Protein.Key))
                    {
                        homolog.Status = PepPrecursorProductMatch.State.Free;
                        rawMatches.Add(homolog);
                    }
                }
            }
            // The precursor is freed after the homolog loop, so a homolog being handed back always
            // finds its precursor free.
            match.parentChild.Parent.Status = AmrtData.State.Free;
            UnDepleteProducts(match);
        }

        /// <summary>
        /// Sets every Matched product back to Free. The ion itself is freed only under the
        /// conditions in the comment below.
        /// </summary>
        private void UnDepleteProducts(PepPrecursorProductMatch match)
        {
            foreach (PepPrecursorProductMatch.ProductMatch prod in match.products)
            {
                if (prod.Status == PepPrecursorProductMatch.State.Matched)
                {
                    prod.Status = PepPrecursorProductMatch.State.Free;
                    // internal fragments never claimed the ion, and ions held by the parent or buddy stay claimed
                    if (prod.fragment.Kind != Fragment.Type.GF && prod.fragment.Kind != Fragment.Type.GD && prod.fragment.Kind != Fragment.Type.GP &&
                        !IsIonHeldBy(match.ParentMatch, prod) && !(match.HasBuddyMatch && IsIonHeldBy(match.BuddyMatch[0], prod)))
                        prod.product.Status = AmrtData.State.Free;
                }
            }
        }

        /// <summary>
        /// Returns true when other is non-null and one of its products is Matched or
        /// HomologUnMatched on the same ion ID. A null other returns false, so a match without a
        /// parent just goes on to the buddy check.
        /// </summary>
        private static bool IsIonHeldBy(PepPrecursorProductMatch other, PepPrecursorProductMatch.ProductMatch prod)
        {
            return other != null && other.products.Any(p => (p.Status == PepPrecursorProductMatch.State.Matched ||
                                                             p.Status == PepPrecursorProductMatch.State.HomologUnMatched) &&
                                                            p.product.ID == prod.product.ID);
        }
        #endregion
        #region Match
        /// <summary>
        /// Accepts a match. Every Free node on the same precursor ID other than the match is
        /// handled in one of two ways. If PepMatch holds and its protein key differs, it becomes
        /// HomologUnMatched and its products are tagged. Otherwise it is marked Depleted and
        /// removed from rawTree. The match's own products are then depleted, which adds nodes that
        /// lost an ion to modifiedMatches.
        /// </summary>
        private void DepleteMatch(AvlTree<PepPrecursorProductMatch> rawTree, PepPrecursorProductMatch match, PepPrecursorProductMatch buddy, Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>> leID2Match, Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>> heID2Match, Set<AvlTree<PepPrecursorProductMatch>.INode> modifiedMatches)
        {
            List<AvlTree<PepPrecursorProductMatch>.INode> homologs = null;
            if (leID2Match.TryGetValue(match.parentChild.Parent.ID, out homologs))
            {
                PepPrecursorProductMatch homolog = null;
                foreach (AvlTree<PepPrecursorProductMatch>.INode node in homologs)
                {
                    homolog = node.Value;
                    // avoid the central match and anyone already deleted
                    if (homolog != match && homolog.Status == PepPrecursorProductMatch.State.Free)
                    {
                        // if X!Tandem ambiguity scoring has two LEs right next to each other it can end up
                        // in this spot.
                        if (PepMatch(match, homolog) && match.pepData.sequence.Protein.Key != homolog.pepData.sequence.Protein.Key)
                        {
                            homolog.Status = PepPrecursorProductMatch.State.HomologUnMatched;
                            // With isHomolog true, products are only tagged HomologUnMatched and
                            // claim no ions.
                            DepleteProducts(homolog, buddy, true, heID2Match, modifiedMatches);
                        }
                        else
                        {
                            homolog.Status = PepPrecursorProductMatch.State.Depleted;
                            // The node stays in the leID2Match lists. Its Depleted status fails
                            // the Free test above, so it is not handled again on a later call.
                            rawTree.RemoveNode(node);
                        }
                    }
                }
            }
            // The match's products are depleted after its homologs, with isHomolog false, so only
            // the match itself claims ions.
            DepleteProducts(match, buddy, false, heID2Match, modifiedMatches);
        }

        /// <summary>
        /// Handles each Free product. If its ion is free, a non-homolog product becomes Matched.
        /// For kinds other than GF, GD and GP it claims the ion when DepleteFragments is set, and
        /// queues every other Free node listing that ion. A homolog product only becomes
        /// HomologUnMatched. If the ion is already taken, the product can still become Matched
        /// through the parent match or the buddy.
        /// </summary>
        private void DepleteProducts(PepPrecursorProductMatch match, PepPrecursorProductMatch buddy, bool isHomolog, Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>> heID2Match, Set<AvlTree<PepPrecursorProductMatch>.INode> modifiedMatches)
        {
            foreach (PepPrecursorProductMatch.ProductMatch product in match.products)
            {
                // Products already Matched or tagged are left alone, so calling this again on the
                // same match changes nothing for them.
                if (product.Status != PepPrecursorProductMatch.State.Free)
                    continue;

                if (product.product.Status == AmrtData.State.Free)
                {
                    if (!isHomolog)
                    {
                        product.Status = PepPrecursorProductMatch.State.Matched;
                        // internal fragments are not depleted, as they are auto-inferred by the parent ion and its fragments
                        if (product.fragment.Kind != Fragment.Type.GF && product.fragment.Kind != Fragment.Type.GD && product.fragment.Kind != Fragment.Type.GP)
                        {
                            if (_processingParams.DepleteFragments) 
                                product.product.Status = AmrtData.State.Matched;

                            List<AvlTree<PepPrecursorProductMatch>.INode> fragMatches = null;
                            // heID2Match lists every node that uses this ion ID. The other Free
                            // ones are added to modifiedMatches because the ion is no longer
                            // available to them.
                            if (heID2Match.TryGetValue(product.product.ID, out fragMatches))
                                foreach (AvlTree<PepPrecursorProductMatch>.INode node in fragMatches)
                                    if (node.Value != match && node.Value.Status == PepPrecursorProductMatch.State.Free)
                                        modifiedMatches.Add(node);
                        }
                    }
                    else product.Status = PepPrecursorProductMatch.State.HomologUnMatched;
                }
                else if (match.ParentMatch != null)
                {
                    // the peptide has a parent because its a single-sided missed cleavage
                    // use the fragment match from the parent's matching fragment
                    bool hasMatch = match.ParentMatch.products.Where(parentProd => (parentProd.Status == PepPrecursorProductMatch.State.Matched ||
                                                                                   parentProd.Status == PepPrecursorProductMatch.State.HomologUnMatched) &&
                                                                        parentProd.product.ID == product.product.ID).HasElements();
                    if (hasMatch) product.Status = PepPrecursorProductMatch.State.Matched;
                }
                else if (buddy != null)
                {
                    // the peptide has a buddy because its half of a disulfide bond
                    // use the fragment match from the buddy's matching fragment
                    bool hasMatch = buddy.products.Where(buddyProd => (buddyProd.Status == PepPrecursorProductMatch.State.Matched ||
                                                                      buddyProd.Status == PepPrecursorProductMatch.State.HomologUnMatched) &&
                                                                      buddyProd.product.ID == product.product.ID).HasElements();
                    if (hasMatch) product.Status = PepPrecursorProductMatch.State.Matched;
                }

                // For any product still Free when it reached this step, kind GP203 always ends as
                // Matched, even on the homolog path or when its ion was taken.
                if (product.fragment.Kind == Fragment.Type.GP203)
                    product.Status = PepPrecursorProductMatch.State.Matched;
            }
        }
        #endregion
        #endregion

     #region Who is who
     /// <summary>
     /// Builds two indexes over the tree's nodes: precursor ID to nodes, and product ion ID to
     /// nodes. A node is added once for each product entry, so a match with two products on the
     /// same ion appears twice in that ion's list. Lists follow the order of the tree's node
     /// enumerator.
     /// </summary>
     private void SetMatchNodes(AvlTree<PepPrecursorProductMatch> sortedPeps, out Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>> leID2Match, out Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>> heID2Match)
        {
            leID2Match = new Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>>();
            heID2Match = new Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>>();
            
            // The same variable holds the list for both dictionaries, and each TryGetValue
            // overwrites it.
            List<AvlTree<PepPrecursorProductMatch>.INode> found;
            foreach (AvlTree<PepPrecursorProductMatch>.INode node in sortedPeps.GetNodeEnumerator())
            {
                if (!leID2Match.TryGetValue(node.Value.parentChild.Parent.ID, out found))
                {
                    found = new List<AvlTree<PepPrecursorProductMatch>.INode>();
                    leID2Match[node.Value.parentChild.Parent.ID] = found;
                }
                found.Add(node);

                foreach (PepPrecursorProductMatch.ProductMatch product in node.Value.products)
                {
                    if (!heID2Match.TryGetValue(product.product.ID, out found))
                    {
                        found = new List<AvlTree<PepPrecursorProductMatch>.INode>();
                        heID2Match[product.product.ID] = found;
                    }
                    found.Add(node);
                }
            }
        } 
     #endregion

        #region Save data

        /// <summary>
        /// Writes one block per parent that passes parentFilter. The first line holds MassCal to
        /// four decimals, Counts to two decimals and 1.0, then comes one line per child that passes
        /// childrenFilter, then a blank line. A parent with MassCal 1234.56789 and Counts 500 gives
        /// "1234.5679 500.00 1.0". Children are written only under a parent that was kept.
        /// </summary>
        private void SavePKL(string filename, Func<AmrtData,bool> parentFilter, Func<AmrtData,bool> childrenFilter, ParentChild[] parentChildrenIn)
        {
            try
            {
                // The false argument overwrites any existing file. Text uses Encoding.Default with
                // a 4096 byte buffer.
                using (StreamWriter writer = new StreamWriter(filename, false, Encoding.Default, 4096))
                {
                    var parents = (parentChildrenIn.Where(parentChild => parentFilter(parentChild.Parent)));
                    foreach (var parentChild in parents)
                    {
                        AmrtData parent = parentChild.Parent;
                        writer.WriteLine("{0:F4} {1:F2} 1.0", parent.MassCal, parent.Counts);
                        var kids = parentChild.Children.Where(heAmrt => childrenFilter(heAmrt));
                        foreach (AmrtData child in kids)
                            writer.WriteLine("{0:F4} {1:F2}", child.MassCal, child.Counts);
                        writer.WriteLine();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to _progReporter and are not thrown again, so the caller goes on after
                // a failed write.
                _progReporter.ReportError(string.Format("Error Writing file \"{0}\": {1}", filename, ex.Message));
            }
        }


        private void SaveOrphans(ParentChild[] parentChildrenIn)
        {
			// The base path is UserOutputDir when IsUserOutputEnabled is set, and OutputDir
			// otherwise, combined with Basefile. The suffix is appended directly, so Basefile
			// "run1" gives "run1_IA_orphans_ions.pkl" in that folder.
			string outputDir = _ioParams.IsUserOutputEnabled ? Path.Combine(_ioParams.UserOutputDir, _ioParams.Basefile) : Path.Combine(_ioParams.OutputDir, _ioParams.Basefile);
            string filename = outputDir + "_IA_orphans_ions.pkl";
            // The same filter is used for parents and children, so only Free ions, which nothing
            // claimed, are written.
            Func<AmrtData, bool> filter = amrt => amrt.Status == AmrtData.State.Free;
            SavePKL(filename, filter, filter, parentChildrenIn);
        }

        private void SaveMatched(ParentChild[] parentChildrenIn)
        {
            string outputDir = _ioParams.IsUserOutputEnabled ? Path.Combine(_ioParams.UserOutputDir, _ioParams.Basefile) : Path.Combine(_ioParams.OutputDir, _ioParams.Basefile);
            string filename = outputDir + "_IA_final.pkl";
            // Only ions whose status is Matched are written, both parents and children.
            Func<AmrtData, bool> filter = amrt => amrt.Status == AmrtData.State.Matched;
            SavePKL(filename, filter, filter, parentChildrenIn);
        }
       #endregion

      #region Disulfide processing

        /// <summary>
        /// Registers an N-terminal acetylation of +42.01057 and a C-terminal amidation of -0.984016
        /// only while both stored IDs are 0. This lets the processed and partial digest passes each
        /// call it, and repeat calls do nothing.
        /// </summary>
        private void CreateProcessedMods()
        {
            if (_iNTermAcetylationMod == 0 && _iCTermAmidationMod == 0)
            {
                _iNTermAcetylationMod = ModificationDescription.NewModificationDescription("Acetyl+N-TERM", "FALSE", false, false, ModificationDescription.ModPositionType.N_TERM, true, "", 42.01057, false, false);
                _ntermAcetylation = new Modification() { position = 0, iModDescription = _iNTermAcetylationMod };
                _ntermAcetylationList = new List<Modification>() { _ntermAcetylation };
                _iCTermAmidationMod = ModificationDescription.NewModificationDescription("Amidation+C-TERM", "FALSE", false, false, ModificationDescription.ModPositionType.C_TERM, true, "", -0.984016, false, false);
            }
        }

        #region Find Peptides
        #region Processed
        #endregion
        #region Match Find Peptides
        /// <summary>
        /// Returns at once for a non-specific digest. Otherwise it goes over the proteins in
        /// parallel. For each digest result not seen before, it searches precursor masses with both
        /// windows widened by 1.5 times, keeps matches that pass PPPTest, and adds them to the
        /// protein only when AddMatch accepts the sequence.
        /// </summary>
        private void MatchDigestPeptides(string title, Digester digestor, Predicate<PepPrecursorProductMatch> PPPTest, PepPrecursorProductMatch.MatchType matchType)
        {
            if (_digest.IsNonSpecificDigest)
                return;

            // Each worker thread gets its own list, which is cleared for every digest result.
            var rawPepsmatchedTLS = new ThreadLocal<List<PepPrecursorProductMatch>>(ppmListFactory);

            int totalProtCount = _sortedProts.Count;
            // A PrecMuWindowPPM of 10 gives a 15 ppm search window here, and the product window is
            // widened the same way.
            float precWindow = _processingParams.PrecMuWindowPPM * (1.5f);
            float prodWindow = _processingParams.ProdMuWindowPPM * (1.5f);
            _progReporter.ReportDescription(title);
            _progReporter.ReportProgress(0.0f);
            _progReporter.SetupProgressIteration(1, totalProtCount);

            Parallel.ForEach(_sortedProts, _parallelOptions, matchedProt =>
            {
                _progReporter.IncrementProgress();
                var rawMatches = rawPepsmatchedTLS.Value;

                foreach (var result in digestor(matchedProt))
                {
                    rawMatches.Clear();
                    // Sequences that IsFirstMatch rejects are skipped before any search.
                    if (!_homologMatch.IsFirstMatch(result.Sequence))
                        continue;

                    List<Modification> mods = result.FixedMods;
                    if (result.VarMods != null && result.VarMods.Count > 0)
                        mods = mods.Concat(result.VarMods[0]).ToList();

                    var mass = result.MHPlus;
                    var pepDesc = new PepPrecursorProductMatch.PepDescription { sequence = result.Sequence, Mass = result.MHPlus, Modifications = mods };

                    foreach (PepPrecursorProductMatch match in FindPrecursorMasses(mass, 0, precWindow, prodWindow, false, 0, pepDesc, _processingParams.EnabledFragmentTypes))
                    {
                        if (PPPTest(match))
                        {
                            // byTheoretical is worked out from the peptide length and the
                            // precursor's Counts before the match is kept.
                            match.statistics.byTheoretical = Scoring.CalcBYTheoretical(result.Sequence.Length, match.parentChild.Parent.Counts);
                            match.pepMatchType = matchType;
                            rawMatches.Add(match);
                        }
                    }

                    // A protein gets results only when at least one match passed and AddMatch
                    // accepts the sequence.
                    if (rawMatches.Count > 0 && _homologMatch.AddMatch(result.Sequence))
                    {
                        matchedProt.matches.AddRange(rawMatches);
                    }
                }
            });
            _progReporter.ReportProgress((100));
        }
        #endregion
        #region Process and Partial Digest
        /// <summary>
        /// Delegates to PassesPass2Rules with NumBYLMin, true and 7.5f. The partial digest check
        /// below passes the same arguments.
        /// </summary>
        private bool PassesProcessedRules(PepPrecursorProductMatch match)
        {
            // need to pass at least the pass 2 rules
            return PassesPass2Rules(match, _processingParams.NumBYLMin, true, 7.5f);
        }
        private bool PassesPartialDigestRules(PepPrecursorProductMatch match)
        {
            // need to pass at least the pass 2 rules
            return PassesPass2Rules(match, _processingParams.NumBYLMin, true, 7.5f);
        }

        private void NTermProcessedPeptides()
        {
            MatchDigestPeptides("ProcessedPeptides: Matching NTerm", NTermProcessedDigest, PassesProcessedRules, PepPrecursorProductMatch.MatchType.ProcessedPeptide);
        }
        private void CTermProcessedPeptides()
        {
            MatchDigestPeptides("ProcessedPeptides: Matching CTerm", CTermProcessedDigest, PassesProcessedRules, PepPrecursorProductMatch.MatchType.ProcessedPeptide);
        }
        /// <summary>
        /// The terminal modifications are made first, then the N-terminal pass, then the C-terminal
        /// pass, each a full parallel pass over every protein.
        /// </summary>
        private void ProcessedPeptides()
        {
            CreateProcessedMods();
            NTermProcessedPeptides();
            CTermProcessedPeptides();
        }
        private void PartialDigestPeptides()
        {
            // Calls CreateProcessedMods before matching, as ProcessedPeptides does.
            CreateProcessedMods();
            MatchDigestPeptides("PartialDigest", ProcessedDigest, PassesPartialDigestRules, PepPrecursorProductMatch.MatchType.ProcessedPeptide);
        }
        #endregion
        #endregion
        #endregion

        #region GlyCosyalation
        /// <summary>
        /// Goes through the product ions from _heByMass in order of their low retention time edge.
        /// Each ion's window is RetT ± 2.5 × max(Fwhm, ChromFWHMMin), and the code records the
        /// half-open index range [start, end) of candidates whose parent RetT lies in it. With RetT
        /// 20, Fwhm 0.1 and a minimum of 0.2, the window is [19.5, 20.5]. Only ions with a
        /// non-empty range get an entry.
        /// </summary>
        private Dictionary<int, Tuple<int, int>> FindPossibleGlycosPerHeID(List<ParentChild> parentChildByTime)
        {
            Dictionary<int, Tuple<int, int>> rv = new Dictionary<int, Tuple<int, int>>();

            // An empty list returns an empty map, which also keeps the index at start from running
            // past the end.
            if (parentChildByTime.Count == 0)
                return rv;

            var sortedHEs = _heByMass.Select(prod => new { prod = prod, fwhm = Math.Max(prod.Fwhm, _processingParams.ChromFWHMMin)})
                                     .Select(a => new { item = a, lowRT = a.prod.RetT - 2.5f * a.fwhm})
                                     .OrderBy(a => a.lowRT).Select(a => a.item.prod).ToList();

            int start = 0;
            int end = parentChildByTime.Count;
            int count = parentChildByTime.Count;

            foreach (AmrtData heAmrt in sortedHEs)
            {
                float maxFWHM = Math.Max(heAmrt.Fwhm, _processingParams.ChromFWHMMin);
                float heLow = heAmrt.RetT - 2.5f * maxFWHM;
                float heHigh = heAmrt.RetT + 2.5f * maxFWHM;

                // move the start of the window up to the low edge of this fragment's retention time range
                if (parentChildByTime[start].Parent.RetT < heLow)
                    start = parentChildByTime.LowerBound(start, count - start, heLow, x => x.Parent.RetT);

                // When start passes the last candidate, no later ion can have one in its window,
                // because later low edges are never lower.
                if (start >= parentChildByTime.Count)
                    break;

                // end may lag behind start after start jumped forward, so it is moved up to start
                // before scanning.
                if (end < start)
                    end = start;

                while (end < count && parentChildByTime[end].Parent.RetT <= heHigh)
                    end++;

                // High edges are not sorted, so end can be too far ahead after a wider previous
                // window and is pulled back here.
                while (end > start && parentChildByTime[end - 1].Parent.RetT > heHigh)
                    end--;

                if (start != end)
                {
                    // Add throws if the same ion ID appears twice in _heByMass.
                    rv.Add(heAmrt.ID, Tuple.Create(start, end));
                }
            }
            return rv;
        }

        /// <summary>
        /// Runs an N-linked pass and then an O-linked pass, each turned on by its own flag. Each
        /// pass marks candidate ions and takes Free parents flagged IsPossibleGlycoIon, sorted by
        /// parent RetT because the window search needs that order. It then works out the ranges per
        /// product ion and runs the search, which collects into allMatches.
        /// </summary>
        private void FindGlycosylations()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var sortedProts = _sortedProts;

            List<Pair<ProteinMatched, List<PepPrecursorProductMatch>>> allMatches = new List<Pair<ProteinMatched, List<PepPrecursorProductMatch>>>();

            if (_processingParams.FindNGlycoIons)
            {
                MarkPossibleGlycoAmrts(_processingParams.NLinkedParams);
                var glycoCandidateParents = _parentChildren.Where(pc => pc.Parent.Status == AmrtData.State.Free && pc.IsPossibleGlycoIon).OrderBy(pc => pc.Parent.RetT).ToList();
                if (glycoCandidateParents.Count == 0)
                {
                    // With no candidates, a message is logged and the N-linked search is skipped.
                    _progReporter.LogOutputMessage("NLinked Glycosylation: No amrts with the minmum fragment tells");
                }
                else
                {
                    Stopwatch fwSW = new Stopwatch();
                    fwSW.Start();
                    var possibleGlycosPerHeID = FindPossibleGlycosPerHeID(glycoCandidateParents);
                    fwSW.Stop();
                    _progReporter.LogOutputMessage(string.Format("FindPossibleGlycosPerHeID: {0} seconds", fwSW.Elapsed.TotalSeconds));
                    FindNLinkedGlycoAmrts(sortedProts, allMatches, glycoCandidateParents, possibleGlycosPerHeID);
                }
            }

            if (_processingParams.FindOGlycoIons)
            {
                // if this isn't the first time, clear out old marked amrts
                if (_processingParams.FindNGlycoIons)
                    ClearPossibleGlycoAmrts();

                MarkPossibleGlycoAmrts(_processingParams.OLinkedParams);
                var glycoCandidateParents = _parentChildren.Where(pc => pc.Parent.Status == AmrtData.State.Free && pc.IsPossibleGlycoIon).OrderBy(pc => pc.Parent.RetT).ToList();

                if (glycoCandidateParents.Count == 0)
                {
                    _progReporter.LogOutputMessage("OLinked Glycosylation: No amrts with the minmum fragment tells");
                }
                else
                {
                    var possibleGlycosPerHeID = FindPossibleGlycosPerHeID(glycoCandidateParents);
                    FindOLinkedGlycoAmrts(sortedProts, allMatches, glycoCandidateParents, possibleGlycosPerHeID);
                }
            }

            // Results from both passes are added to each protein's matches by protein key. The
            // dictionary indexer throws if a key is missing from _protDictionary.
            allMatches.ForEach(x => { _protDictionary[x.First.protein.Key].matches.AddRange(x.Second); });
            sw.Stop();
            _progReporter.LogOutputMessage(string.Format("Find Glycosylation: {0} seconds", sw.Elapsed.TotalSeconds));
        }
        #endregion
    }
}
