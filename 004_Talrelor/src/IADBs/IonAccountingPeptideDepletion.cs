/*
 * Greedy assignment and repair of peptide precursor-product matches on the shared match and
 * precursor status fields. PeptideDepleteLoop drains an AVL tree of candidates in tree order: it
 * accepts a match, claims its precursor, pairs it with at most one labeled buddy, and rescores the
 * nodes that depletion touched. FillInMissedPrecursors and FillInLeMatches search proteins in
 * parallel, merge the per-task results, sort them stably, and then accept them one at a time on a
 * single thread. RemoveMatch, RemoveHomologMatch and the buddy-pairing helpers undo or rebuild
 * links in the protein match lists. The digest length limits and ProteinData.LeuIsoHomologs are
 * changed for a pass and set back at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Talrelor.IADBs;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
	public partial class IonAccounting
	{
		/// <summary>
		/// Runs until the tree is empty and appends every accepted match, including promoted
		/// homolog matches and ones already Matched, to matched. Each pass takes the first node in
		/// tree order.
		/// </summary>
		void PeptideDepleteLoop(AvlTree<PepPrecursorProductMatch> rawMatchesTree, List<PepPrecursorProductMatch> matched)
		{
			int varModMatches = 0;

            IComparer<PepPrecursorProductMatch> comparer = (_processingParams.FindNGlycoIons || _processingParams.FindOGlycoIons) ? (IComparer<PepPrecursorProductMatch>)new SortByRawPepScoreWithGlycoOffset(_processingParams.GlycoScoreBoost) : new SortByRawPepScore();

			Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>> matchNodesPerLEID;
			Dictionary<int, List<AvlTree<PepPrecursorProductMatch>.INode>> matchNodesPerAdductID;
			// Fills the two int-keyed node lookups, which are then passed unchanged to every
			// DepleteMatch call below.
			SetMatchNodes(rawMatchesTree, out matchNodesPerLEID, out matchNodesPerAdductID);

			Set<int> excludeLeIDs = new Set<int>();
			int initialCount = rawMatchesTree.Count;
			float lastProgress = 0;
			// Built once from the full tree before anything is removed, so DepleteDuplicates can
			// still see same-mass matches after they have left the tree.
			var pepMassDict = rawMatchesTree.GroupBy(match => match.pepData.Mass)
				.ToDictionary(k => k.Key, k => k.ToList());

			ScoreTemp tmp = new ScoreTemp();

            Set<AvlTree<PepPrecursorProductMatch>.INode> tempRemove = new Set<AvlTree<PepPrecursorProductMatch>.INode>();


            while (rawMatchesTree.Count > 0)
			{
				var count = rawMatchesTree.Count;
				var progress = initialCount - count;
				// Whole-percent progress. With initialCount 200 and count 150, progress is 50,
				// which gives 25. Setting lastProgress to 26 means each percent is reported at
				// most once.
				var percentProgress = ((int)Math.Floor(progress * 100f / initialCount / 1f)) * 1f;

				if (percentProgress >= lastProgress)
				{
					_progReporter.ReportProgress(percentProgress);
					lastProgress = percentProgress + 1;
				}

				// The node is removed before any check runs, so a match that is skipped below is
				// dropped for good.
				AvlTree<PepPrecursorProductMatch>.INode popped = rawMatchesTree.First();
				PepPrecursorProductMatch match = popped.Value;
				rawMatchesTree.RemoveNode(popped);

                if (match.pepMatchType == PepPrecursorProductMatch.MatchType.VarMod && match.HasBuddyMatch)
                {
                    ++varModMatches;
                }

                // HomologUnMatched matches skip every rule and precursor check. They and any
                // HomologUnMatched products become Matched directly.
                if (match.Status == PepPrecursorProductMatch.State.HomologUnMatched)
				{
					match.Status = PepPrecursorProductMatch.State.Matched;
					matched.Add(match);
					foreach (var prod in match.products)
					{
						if (prod.Status == PepPrecursorProductMatch.State.HomologUnMatched)
						{
							prod.Status = PepPrecursorProductMatch.State.Matched;
						}
					}
					continue;
				}

				// Skips matches that are not Free or whose precursor is already claimed. Ones
				// already Matched are still collected.
				if (match.Status != PepPrecursorProductMatch.State.Free || match.parentChild.Parent.Status != AmrtData.State.Free)
				{
					if (match.Status == PepPrecursorProductMatch.State.Matched)
					{
						matched.Add(match);
					}
					continue;
				}

                ProteinMatched prot;
                // Matches whose protein key is not in _protDictionary are discarded without any
                // status change.
                if (!_protDictionary.TryGetValue(match.pepData.sequence.Protein.Key, out prot))
                {
                    continue;
                }

                // A protein that fails its rules has all its matches marked DepletedBYProtLimit,
                // so their later pops fail the Free check above.
                if (!PassesProtRules(prot))
                {
                    foreach (var p in prot.matches)
                    {
                        p.Status = PepPrecursorProductMatch.State.DepletedBYProtLimit;
                    }
                    continue;
                }

                if (!PassesRules(match))
                {
                    continue;
                }

				// A child match is accepted only after its parent match is Matched or
				// HomologUnMatched. Otherwise it is dropped here and never put back in the tree.
				if (match.ParentMatch != null && match.ParentMatch.Status != PepPrecursorProductMatch.State.Matched && match.ParentMatch.Status != PepPrecursorProductMatch.State.HomologUnMatched)
				{
					continue;
				}

                // tempRemove gathers, per accepted match, the nodes that DepleteMatch hands back
                // for rescoring.
                excludeLeIDs.Clear();
                tempRemove.Clear();

                // Both statuses are set before DepleteDuplicates and DepleteMatch run for this
                // match.
                match.Status = PepPrecursorProductMatch.State.Matched;
				match.parentChild.Parent.Status = AmrtData.State.Matched;
                matched.Add(match);

				DepleteDuplicates(pepMassDict, match);

                if (!match.HasBuddyMatch)
				{
					//Not a buddy match, just remove all matches associated with this one molecule
					DepleteMatch(rawMatchesTree, match, null, matchNodesPerLEID, matchNodesPerAdductID, tempRemove);
				}
				else
				{
					// With buddies, the primary match is depleted first. The best surviving buddy
					// is then picked.
					DepleteMatch(rawMatchesTree, match, null, matchNodesPerLEID, matchNodesPerAdductID, tempRemove);

					PepPrecursorProductMatch otherMatch = null;
					// Keeps the highest-scoring buddy that is still free and passes the rules.
					// With scores 5, 8 and 3: 5 is held, 8 beats it so 5 is Depleted, and 3 loses
					// so it is Depleted. A tie keeps the earlier buddy.
					foreach (var buddy in match.BuddyMatch)
					{
						if (buddy.Status != PepPrecursorProductMatch.State.Free || buddy.parentChild.Parent.Status != AmrtData.State.Free)
						{
							continue;
						}

						if (!PassesRules(buddy))
						{
							buddy.Status = PepPrecursorProductMatch.State.Depleted;
							continue;
						}

						if (otherMatch == null)
						{
							otherMatch = buddy;
							continue;
						}

						if (buddy.statistics.pepScore > otherMatch.statistics.pepScore)
						{
							otherMatch.Status = PepPrecursorProductMatch.State.Depleted;
							otherMatch = buddy;
						}
						else
						{
							buddy.Status = PepPrecursorProductMatch.State.Depleted;
						}
					}

					if (otherMatch == null)
					{
						match.BuddyMatch = null; //Clear it out as there are no valid buddies
					}
					else
					{
						// Trims both sides to a one-to-one pair, marking the extra buddies
						// Depleted.
						if (match.BuddyMatch.Count > 1)
						{
							//Having more then 1 buddy doesn't make sense due to the way matching works
							//Setting all other buddies to be depleted
							foreach (var buddy in match.BuddyMatch)
							{
								if (buddy != otherMatch)
								{
									buddy.Status = PepPrecursorProductMatch.State.Depleted;
								}
							}
							match.BuddyMatch.Clear();
							match.BuddyMatch.Add(otherMatch);
						}

						if (otherMatch.BuddyMatch.Count > 1)
						{
							//Do the same for the other match
							foreach (var buddy in otherMatch.BuddyMatch)
							{
								if (buddy != match)
								{
									buddy.Status = PepPrecursorProductMatch.State.Depleted;
								}
							}
							otherMatch.BuddyMatch.Clear();
							otherMatch.BuddyMatch.Add(match);
						}

						// The partner is claimed exactly like the primary. Its DepleteMatch gets
						// the primary match as its third argument, where the primary's own call
						// passed null.
						otherMatch.Status = PepPrecursorProductMatch.State.Matched;
						otherMatch.parentChild.Parent.Status = AmrtData.State.Matched;
						matched.Add(otherMatch);
						DepleteDuplicates(pepMassDict, otherMatch);

						DepleteMatch(rawMatchesTree, otherMatch, match, matchNodesPerLEID, matchNodesPerAdductID, tempRemove);
					}
				}

                // Remove, rescore, then reinsert, as three passes. Changing a score while its node
                // sits in the tree would break the tree's ordering, and reinserting lets each node
                // take its new position.
                foreach (var node in tempRemove)
                {
                    rawMatchesTree.RemoveNode(node);
                }
                foreach (var node in tempRemove)
                {
                    // Rescores each node against products still in the Free state, with bAll
                    // false.
                    CalculatePepScore(node.Value, bAll: false, expectedProductState: PepPrecursorProductMatch.State.Free, temps: tmp);
                }
                foreach (var node in tempRemove)
                {
                    rawMatchesTree.AddNode(node);
                }
            }
        }

		#region FillInMissed

		/// <summary>
		/// Third matching pass for peptides that earlier passes missed. It searches every protein
		/// in parallel with widened limits and accepts new matches only on free precursors, or
		/// where they beat an existing match.
		/// </summary>
		private void FillInMissedPrecursors()
		{
			_progReporter.ReportDescription("{0}: {1}", "PepFrag3", "Matching");
			_progReporter.ReportProgress(0);

			if (!_digest.IsNonSpecificDigest)
			{
				// For specific digests the length range is widened. With min 7 and max 25 it
				// becomes ceil(3.5) = 4 to 50. The configured values are restored at the end of
				// the method.
				_digest.SetMinAACids((byte)Math.Ceiling(_processingParams.PepMinNumAAcids / 2.0));
				_digest.SetMaxAACids((byte)(_processingParams.PepMaxNumAAcids*2));
			}

			// Both windows start at MaxMuWindowPPM and are raised to the pass-3 minimums if they
			// fall below them.
			float precMuWindowPPM = _processingParams.MaxMuWindowPPM;
			float prodMuWindowPPM = _processingParams.MaxMuWindowPPM;

			if (precMuWindowPPM < _processingParams.MinPass3PrecPPM)
			{
				precMuWindowPPM = _processingParams.MinPass3PrecPPM;
			}
			if (prodMuWindowPPM < _processingParams.MinPass3ProdPPM)
			{
				prodMuWindowPPM = _processingParams.MinPass3ProdPPM;
			}

			if (_processingParams.DisablePass3)
			{
				// With pass 3 disabled, the product window is 1.5 times the product ppm with a
				// floor of 20. For example 10 becomes 15, then 20.
				prodMuWindowPPM = _processingParams.ProdMuWindowPPM * 1.5f;
				if (prodMuWindowPPM < 20.0f)
				{
					prodMuWindowPPM = 20.0f;
				}
			}

			// Create a separate list of matches per task
			var rawPepsmatchedTLS = new ThreadLocal<List<PepPrecursorProductMatch>>(ppmListFactory);

			var protCount = _sortedProts.Count;
			_progReporter.SetupProgressIteration(1, protCount);
			var missedPrecursorsRaw = new List<PepPrecursorProductMatch>();

            var tempTLS = new ThreadLocal<ScoreTemp>(() => new ScoreTemp());

			// Each task fills its own list from ppmListFactory. Lists are merged into
			// missedPrecursorsRaw under a lock after the tasks finish.
			Parallel.ForEach(
				_sortedProts, _parallelOptions, ppmListFactory,
				(matchedProt, loopState, taskMatched) =>
				{
					_progReporter.IncrementProgress();
					var temp = tempTLS.Value;

					var rawMatched = rawPepsmatchedTLS.Value;
					MatchProteinMissedPeptides(matchedProt, rawMatched, precMuWindowPPM, prodMuWindowPPM, false);

					foreach (var match in rawMatched)
					{
						// Only candidates on free precursors that pass PepFrag2 rules are scored
						// and kept.
						if (match.parentChild.Parent.Status != AmrtData.State.Free || !PassesPepFrag2Rules(match))
						{
							continue;
						}

						CalculatePepScore(match, true, PepPrecursorProductMatch.State.Free, temp);

						taskMatched.Add(match);
					}

					return taskMatched;
				},
				taskMatched =>
				{
					lock (missedPrecursorsRaw) missedPrecursorsRaw.AddRange(taskMatched);
				});
			// The stable sort makes the acceptance order below independent of the order in which
			// tasks merged.
			missedPrecursorsRaw.Sort(PepPrecursorProductMatch.StableCompare);

			ScoreTemp tmp = tempTLS.Value;
			foreach (var match in missedPrecursorsRaw)
			{
				if (match.Status != PepPrecursorProductMatch.State.Free || match.parentChild.Parent.Status != AmrtData.State.Free)
				{
					continue;
				}
				var prot = _protDictionary[match.pepData.sequence.Protein.Key];
				var start = match.pepData.sequence.Start;
				var len = match.pepData.sequence.Length;
				var mass = match.pepData.Mass;

				// passed holds the existing protein matches that PepMatch pairs with this
				// candidate. If there are any, the candidate must displace at least one of them to
				// be accepted.
				List<PepPrecursorProductMatch> passed = prot.matches.Where(matchedPep => PepMatch(matchedPep,match)).ToList();

				if (passed.Count > 0)
				{
					CalculatePepScore(match, true, PepPrecursorProductMatch.State.Free, tmp);

					var tossBest = false;
					foreach (var pep in passed)
					{
						// An existing match is displaced only when the candidate has strictly
						// higher intensity sum, strictly higher raw score, and at least as many
						// matched fragments. For example sums 10 vs 12, scores 3 vs 4, and frags 5
						// vs 5 displaces it.
						if (pep.statistics.prodIntensitySum >= match.statistics.prodIntensitySum || pep.statistics.rawPepScore >= match.statistics.rawPepScore || pep.statistics.numFragsMatched > match.statistics.numFragsMatched)
						{
							continue;
						}

						//Pep fragment match is better than the Pass2 match. Clearing the Pass2 match and removing all its homolog matches.
						tossBest = true;
						RemoveMatch(pep, prot.matches);
						RemoveHomologMatch(pep);

						// Children of the displaced match are found by their parent match's
						// precursor ID and removed along with their homologs.
						var childMatches = prot.matches.Where(curMatch => curMatch.ParentMatch != null && curMatch.ParentMatch.parentChild.Parent.ID == pep.parentChild.Parent.ID).ToList();
						foreach (var m in childMatches)
						{
							RemoveMatch(m, prot.matches);
							RemoveHomologMatch(m);
						}
					}

					if (!tossBest)  // Current pep frag2 match is worse then one that already exists.
					{
						continue;
					}
				}

				match.parentChild.Parent.Status = AmrtData.State.Matched;
				match.pepMatchType = PepPrecursorProductMatch.MatchType.PepFrag2;
				match.Status = PepPrecursorProductMatch.State.Matched;
				// Keeps only products whose fragment is still free. With DepleteFragments on,
				// those fragments are claimed so later passes cannot reuse them.
				match.products = match.products.Where(prod => prod.product.Status == AmrtData.State.Free).ToList();
				foreach (var prod in match.products)
				{
					if (prod.product.Status != AmrtData.State.Free)
					{
						continue;
					}

					prod.Status = PepPrecursorProductMatch.State.Matched;
					if (_processingParams.DepleteFragments)
					{
						prod.product.Status = AmrtData.State.Matched;
					}
				}
				prot.matches.Add(match);
			}

            _digest.SetMinAACids((byte)_processingParams.PepMinNumAAcids);
            _digest.SetMaxAACids((byte)_processingParams.PepMaxNumAAcids);

            _progReporter.ReportProgress(100);
		}

		#endregion

		#region Utility

		/// <summary>
		/// Floors a chromatographic FWHM at ChromFWHMMin. With a minimum of 0.1, an input of 0.05
		/// returns 0.1.
		/// </summary>
		float BoundChrFwhm(float amrtFWHM)
		{
			return Math.Max(_processingParams.ChromFWHMMin, amrtFWHM);
		}

		/// <summary>
		/// Runs only for labeled data, pairing each match with at most one buddy.
		/// </summary>
		void FixupAllBuddyPairing()
		{
			if (!_isLabeled)
			{
				return;
			}

			foreach (var prot in _sortedProts)
			{
				FixProteinBuddyPairing(prot, false);
			}
		}

		void FixProteinBuddyPairing(ProteinMatched prot, bool allowMultipleBuddies)
		{
			if (!_isLabeled)
			{
				return;
			}

			//This method is usually called after the assembly line parameters are changed
			//Depending on what part of the IonAccounting is clearing out, matches can have a buddy match of the opposite type still.
			//This can cause a situation where setting a new set of params like these, can throw off the correct setting of buddy matches
			//This problem is especially noticable when we have multiple buddy matches designated for a single match.
			var protMatches = prot.matches.Where(match => match.ParentMatch != null).ToList();
			// Child matches copy their parent's label so that they group and pair like it.
			foreach (var match in protMatches)
			{
				match.LabelDesc = match.ParentMatch.LabelDesc;
			}

			// Create comparer to determine equivalency between PpM and use in IEqualityComparer for indexing.
			var equalityComparer = new BuddyComparer(_le, _processingParams.BinFractionFWHM, _processingParams.ChromFWHMMin);

			var allowedMatches = prot.matches.Where(match => match.LabelDesc == PepPrecursorProductMatch.LabelDescriptorType.Light
															 || match.LabelDesc == PepPrecursorProductMatch.LabelDescriptorType.Heavy);

			// Only Light and Heavy matches are grouped. BuddyComparer decides which matches count
			// as equal, using LE data and the FWHM settings.
			var leIDMatches = allowedMatches.GroupBy(m => m, equalityComparer);

			foreach (var leIDGroup in leIDMatches)
			{
				var buddies = leIDGroup.ToList();
				var isPartnerSet = new bool[buddies.Count]; 
				// Every match in the group starts from an empty buddy list, so links left over
				// from earlier settings are dropped.
				buddies.ForEach(x => {
									  if (x.BuddyMatch != null)
									  {
										  x.BuddyMatch.Clear();
									  }
									  else
									  {
										  x.BuddyMatch = new List<PepPrecursorProductMatch>();
									  }
				});
				// Greedy pairing in list order. Each unpaired match links to the next unpaired
				// match with the other label. For L1, H1, L2, H2 this gives L1-H1 and L2-H2.
				// allowMultipleBuddies lets it link to all such later matches. A match that finds
				// no partner is set to null.
				for (var i = 0; i < buddies.Count; i++)
				{
					if (isPartnerSet[i])
					{
						continue;
					}

					var match0 = buddies[i];
					var label0 = match0.LabelDesc;
					bool found = false;
					for (var j = i + 1; j < buddies.Count; j++)
					{
						var match1 = buddies[j];

						if (match0.LabelDesc == match1.LabelDesc || isPartnerSet[j])
						{
							continue;
						}

						found = true;
						match0.BuddyMatch.Add(match1);
						match1.BuddyMatch.Add(match0);

						isPartnerSet[j] = true;

						if (!allowMultipleBuddies)
						{
							break;
						}
					}
					if (!found)
					{
						match0.BuddyMatch = null; // Clean out partner if there wasn't a labeled partner.
					}
				}
			}
		}

		/// <summary>
		/// Returns the match, its precursor and all its products and fragments to Free, and removes
		/// it from the list. Each buddy either loses just this match from its buddy list or, when
		/// this was its only buddy, has the list set to null.
		/// </summary>
		void RemoveMatch(PepPrecursorProductMatch pep, List<PepPrecursorProductMatch> matches)
		{
			pep.parentChild.Parent.Status = AmrtData.State.Free;
			pep.pepMatchType = PepPrecursorProductMatch.MatchType.None;
			pep.Status = PepPrecursorProductMatch.State.Free;

			foreach (var p in pep.products)
			{
				p.Status = PepPrecursorProductMatch.State.Free;
				p.product.Status = AmrtData.State.Free;
			}
			matches.Remove(pep);

			if (pep.HasBuddyMatch)
			{
				//Clear that buddy relation too.

				foreach (var b in pep.BuddyMatch)
				{
					if (b.BuddyMatch != null && b.BuddyMatch.Count > 1)
					{
						List<PepPrecursorProductMatch> newBudsList = new List<PepPrecursorProductMatch>();
						foreach (var bud in b.BuddyMatch)
						{
							if (bud != pep)
							{
								newBudsList.Add(bud);
							}
						}
						b.BuddyMatch = newBudsList;
					}
					else
					{
						b.BuddyMatch = null;
					}
				}
			}
		}

		/// <summary>
		/// Looks up homolog matches by the precursor ID. Each one is removed from the first protein
		/// in _sortedProts with the same key, found by a linear scan.
		/// </summary>
		void RemoveHomologMatch(PepPrecursorProductMatch pep)
		{
			List<PepPrecursorProductMatch> homologMatches;
			if (_homologMatchesPerLeID.TryGetValue(pep.parentChild.Parent.ID, out homologMatches))
			{
				foreach (var homologMatch in homologMatches)
				{
					var protMatch = _sortedProts.Where(p => p.protein.Key == homologMatch.pepData.sequence.Protein.Key).FirstOrDefault();

					if (protMatch != null)
					{
						protMatch.matches.Remove(homologMatch);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Extends each top-level match of regular proteins with LE matches found in parallel. It
		/// then accepts them in stable order wherever the precursor is still free.
		/// </summary>
		void FillInLeMatches()
		{

			//We don't want to fill in leuIsoHomologs as these are already included in the rawDataParams.matches out of Precision Database creation.
			//Leu/Iso homologs are already in the database.
			var LeuIsoHomologsState = ProteinData.LeuIsoHomologs;
			// Turned off for this pass and set back to the saved value at the end.
			ProteinData.LeuIsoHomologs = false;

            var lePsmTLS = new ThreadLocal<List<PepPrecursorProductMatch>>(() => new List<PepPrecursorProductMatch>());
            // At 1.0 the adjustment leaves the configured windows unchanged.
            float extentAdjustment = 1.0f;
			float precWindow = _processingParams.PrecMuWindowPPM * extentAdjustment;
			float prodWindow = _processingParams.ProdMuWindowPPM * extentAdjustment;
			var allLEMatches = new List<PepPrecursorProductMatch>();

			var tempsTLS = new ThreadLocal<ScoreTemp>(() => new ScoreTemp());

			var queryList = _sortedProts.Where(prot => prot.protein.Type == ProteinData.DBType.Regular);

			Parallel.ForEach(
				queryList, _parallelOptions, ppmListFactory, (prot, state, taskMatches) =>
			{
				var matchesToCopy = prot.matches.Where(match => match.ParentMatch == null).ToList();

				var temps = tempsTLS.Value;
				var lePSMs = lePsmTLS.Value;
				foreach (var match in matchesToCopy)
				{
					// The per-thread list is cleared before each search. AddRange has already
					// copied the earlier results into taskMatches.
					lePSMs.Clear();
					GetLEMatches(new List<PepPrecursorProductMatch>() { match }, precWindow, prodWindow, lePSMs);

					if (lePSMs.Count > 0)
					{
						lePSMs.ForEach(x => CalculatePepScore(x, true, PepPrecursorProductMatch.State.Free, temps));
						taskMatches.AddRange(lePSMs);
					}
				}
				return taskMatches;
			},
			taskMatches => {
				lock (allLEMatches) allLEMatches.AddRange(taskMatches);
			});

			if (_processingParams.SearchAdducts)
			{
				var matchedAdducts = allLEMatches.Where(match => match.adduct != null).Count();
				_progReporter.LogOutputMessage("Found {0} precursor adducts", matchedAdducts);
			}

			allLEMatches.Sort(PepPrecursorProductMatch.StableCompare);
			foreach (var match in allLEMatches)
			{
				if (match.parentChild.Parent.Status != AmrtData.State.Free)
				{
					continue;
				}

				match.parentChild.Parent.Status = AmrtData.State.Matched;
				match.Status = PepPrecursorProductMatch.State.Matched;
				// Same product filtering and fragment claiming as in FillInMissedPrecursors.
				match.products = match.products.Where(prod => prod.product.Status == AmrtData.State.Free).ToList();
				foreach (var prod in match.products)
				{
					if (prod.product.Status != AmrtData.State.Free)
					{
						continue;
					}

					prod.Status = PepPrecursorProductMatch.State.Matched;
					if (_processingParams.DepleteFragments)
					{
						prod.product.Status = AmrtData.State.Matched;
					}
				}

				// The indexer requires the protein key to be present in _protDictionary.
				_protDictionary[match.pepData.sequence.Protein.Key].matches.Add(match);
			}

			ProteinData.LeuIsoHomologs = LeuIsoHomologsState;
		}

	}
}
