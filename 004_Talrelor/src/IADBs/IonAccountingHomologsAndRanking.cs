/*
 * Adds four jobs to IonAccounting: copying peptide matches onto homologous proteins, computing
 * fragment and intensity statistics for each match, ranking the candidates of each precursor, and
 * summing per-protein minimum statistics, plus a CSV dump of matches. MatchHomologs rebuilds
 * _sortedProts, _protDictionary, _homologMatch and _homologListPerProteinKey, and
 * MarkProtWithUniquePeptides reads the last of these. CalculateRankMatchStatistics fills
 * numFragsMatched and prodIntensitySum, and ReRank uses both to set IsTopRank.
 * CalculateMinimumProteinStatistics and its recalculation then read IsTopRank to build the
 * per-protein totals that FindFilterTopProtein compares, so statistics must come before ranking,
 * and ranking before the protein totals.
 */
namespace Talrelor.IADBs
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;

	using Talrelor.Utilities;

	public partial class IonAccounting
	{
		/// <summary>
		/// Two descriptions are equal only when length, mass, modification count, sequence text and
		/// modifications all agree; mass is compared with exact equality.
		/// </summary>
		private bool PepMatch(PepPrecursorProductMatch.PepDescription pep1, PepPrecursorProductMatch.PepDescription pep2)
		{
			// The cheap length, mass and count tests run first, so the sequence comparison and
			// SameMods run only for candidates that already agree on those.
			if (pep1.sequence.Length == pep2.sequence.Length
				&& pep1.Mass == pep2.Mass
				&& pep1.Modifications.Count == pep2.Modifications.Count
				&& pep1.sequence.CompareTo(pep2.sequence) == 0
				&& SameMods(pep1.Modifications, pep2.Modifications))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Two matches are equivalent when their peptides agree and, if both have a parent, the
		/// parents' peptides agree too; a parentless match therefore equals a child match with the
		/// same peptide.
		/// </summary>
		private bool PepMatch(PepPrecursorProductMatch pepMatch1, PepPrecursorProductMatch pepMatch2)
		{
			return this.PepMatch(pepMatch1.pepData, pepMatch2.pepData) &&
				((pepMatch1.ParentMatch == null) || (pepMatch2.ParentMatch == null) ||
					this.PepMatch(pepMatch1.ParentMatch.pepData, pepMatch2.ParentMatch.pepData));
		}

		/// <summary>
		/// Builds the peptide description a cloned match gets on a homolog protein, keeping the
		/// original mass and modifications but pointing the sequence at the homolog.
		/// </summary>
		private PepPrecursorProductMatch.PepDescription CreatePepDescription(
			ProteinData.SubSequence homologSubSeq,
			PepPrecursorProductMatch originatingMatch)
		{
			// For an in-source match, the fragment's offset inside its parent peptide is carried
			// onto the homolog; for example, parent start 10 and fragment start 13 give offset 3,
			// so a homolog at 40 yields a sequence starting at 43 with the fragment's length. This
			// branch requires ParentMatch to be set.
			if (originatingMatch.pepMatchType == PepPrecursorProductMatch.MatchType.InSource)
			{
				ProteinData.SubSequence inSourceSubSeq = originatingMatch.pepData.sequence;
				ProteinData.SubSequence inSourceSubSeqParent = originatingMatch.ParentMatch.pepData.sequence;

				var offset = inSourceSubSeq.Start - inSourceSubSeqParent.Start;
				var inSourceStart = homologSubSeq.Start + offset;
				
				return new PepPrecursorProductMatch.PepDescription
						   {
							   Mass = originatingMatch.pepData.Mass,
							   sequence = homologSubSeq.Protein.GetPepSequence(inSourceStart, inSourceSubSeq.Length),
							   Modifications = originatingMatch.pepData.Modifications
						   };
			}

			return new PepPrecursorProductMatch.PepDescription
					   {
						   Mass = originatingMatch.pepData.Mass,
						   sequence = homologSubSeq,
						   Modifications = originatingMatch.pepData.Modifications
					   };
		}

		/// <summary>
		/// Create match results for all homologous peptide matches.
		/// </summary>
		private void MatchHomologs()
		{
			Stopwatch setupHomologDictionaries = new Stopwatch();
			setupHomologDictionaries.Start();
			bool bDone;
			// Each pass propagates matches one homolog step; matches added in a pass become
			// sources in the next, because the homolog index is rebuilt from them at the end of
			// the pass. The loop stops after a pass that adds nothing.
			do
			{
				bDone = true;
				List<PepPrecursorProductMatch> homologMatches = new List<PepPrecursorProductMatch>();

				// Each worker collects homolog clones in its own list from ppmListFactory, and the
				// final delegate merges those lists into homologMatches under a lock. Inside the
				// loop, shared dictionaries and match lists are only read; all writes happen in
				// the sequential merge below.
				Parallel.ForEach(_sortedProts, _parallelOptions, ppmListFactory,
					(prot, loopState, taskMatched) =>
						{
							if (_homologMatch.HasHomologs(prot.protein.Key))
							{
								List<PepPrecursorProductMatch> homologProtMatches =
									new List<PepPrecursorProductMatch>();
								// For each homolog protein key, this maps an original matchID to
								// its counterpart on that protein, which is either an existing
								// equivalent match or a new clone; it is used to re-point the
								// links of the clones.
								Dictionary<int, Dictionary<int, PepPrecursorProductMatch>>
									mapOldIdToNewMatchByProteinKey =
									new Dictionary<int, Dictionary<int, PepPrecursorProductMatch>>();
								foreach (PepPrecursorProductMatch match in prot.matches)
								{
									ProteinData.SubSequence peptideToFind = match.pepData.sequence;

									// Only top-level matches are propagated: no parent, not an
									// in-source, adduct or neutral-loss type, and a type value
									// below MaxFragmentationModelLen.
									if ((match.ParentMatch == null) &&
									    (match.pepMatchType != PepPrecursorProductMatch.MatchType.InSource) &&
									    (match.pepMatchType != PepPrecursorProductMatch.MatchType.Adduct) &&
									    (match.pepMatchType != PepPrecursorProductMatch.MatchType.NeutralLoss_H2O) &&
									    (match.pepMatchType != PepPrecursorProductMatch.MatchType.NeutralLoss_NH3) &&
									    (match.pepMatchType != PepPrecursorProductMatch.MatchType.NeutralLoss_H3PO4) &&
									    (match.pepMatchType != PepPrecursorProductMatch.MatchType.NeutralLoss_Phos) &&
									    ((byte)match.pepMatchType < MaxFragmentationModelLen))
									{
										foreach (ProteinData.SubSequence homologSubSeq in
											_homologMatch.GetHomologousPeptides(peptideToFind))
										{
											int hp = homologSubSeq.Protein.Key;
											// Hits on the source protein itself, on non-Regular
											// database entries and on proteins with no entry in
											// _protDictionary are skipped, so homolog matches are
											// only added to proteins that already have matches.
											if (hp == prot.protein.Key)
											{
												continue;
											}

											if (homologSubSeq.Protein.Type != ProteinData.DBType.Regular)
											{
												continue;
											}

											ProteinMatched protMatched;
											if (!_protDictionary.TryGetValue(hp, out protMatched))
											{
												continue;
											}

											List<PepPrecursorProductMatch> protMatches = protMatched.matches;
											// An existing equivalent match on the homolog is
											// reused. Otherwise the match is cloned and its
											// peptide is re-pointed at the homolog subsequence;
											// any links the clone carries are replaced in the
											// relinking pass below.
											PepPrecursorProductMatch homologAlreadyFound =
												protMatches.Where(
													hMatch => this.PepMatch(match, hMatch)).FirstOrDefault();
											if (homologAlreadyFound == null)
											{
												homologAlreadyFound = match.Clone();
												homologAlreadyFound.pepData = this.CreatePepDescription(homologSubSeq, match);
												homologProtMatches.Add(homologAlreadyFound);
											}

											// The mapping is recorded for both reused and new
											// counterparts, so buddy IDs can resolve to either
											// kind.
											this.AddToIdMap(
												match, hp, homologAlreadyFound, mapOldIdToNewMatchByProteinKey);
										}
									}
								}

								// Every clone with buddy or parent links must find its homolog
								// protein's ID map and every referenced matchID in it; if anything
								// is missing, an ArgumentOutOfRangeException aborts the whole
								// parallel loop.
								foreach (PepPrecursorProductMatch m in homologProtMatches)
								{
									if ((m.BuddyMatch != null) || (m.ParentMatch != null))
									{
										int proteinKey = m.pepData.sequence.Protein.Key;
										Dictionary<int, PepPrecursorProductMatch> IDsMap;
										if (!mapOldIdToNewMatchByProteinKey.TryGetValue(proteinKey, out IDsMap))
										{
											throw new ArgumentOutOfRangeException(
												string.Format(
													"Could not find homolog match dictionary for protein key <{0}>",
													proteinKey));
										}

										if (m.BuddyMatch != null)
										{
											List<PepPrecursorProductMatch> ppmBuddies =
												new List<PepPrecursorProductMatch>(m.BuddyMatch.Count);
											// Each buddy is replaced by its counterpart on the
											// same homolog protein, so a clone never links back to
											// a match on the source protein.
											foreach (PepPrecursorProductMatch bm in m.BuddyMatch)
											{
												PepPrecursorProductMatch ppmForBuddy;
												if (!IDsMap.TryGetValue(bm.matchID, out ppmForBuddy))
												{
													throw new ArgumentOutOfRangeException(
														string.Format(
															"Could not find match <ID {0}> for homologous buddy",
															bm.matchID));
												}

												ppmBuddies.Add(ppmForBuddy);
											}

											m.BuddyMatch = ppmBuddies;
										}

										if (m.ParentMatch != null)
										{
											PepPrecursorProductMatch ppmParent;
											if (!IDsMap.TryGetValue(m.ParentMatch.matchID, out ppmParent))
											{
												throw new ArgumentOutOfRangeException(
													string.Format(
														"Could not find match <ID {0}> for homologous parent match",
														m.ParentMatch.matchID));
											}

											m.ParentMatch = ppmParent;
										}
									}
								}

								// Only proteins with homologs contribute clones; the thread-local
								// list is returned so later iterations on the same worker keep
								// appending to it.
								taskMatched.AddRange(homologProtMatches);
							}

							return taskMatched;
						}, taskMatched =>
							{
								lock (homologMatches)
								{
									homologMatches.AddRange(taskMatched);
								}
							});

				// The merge runs sequentially, so additions to the shared match lists cannot race.
				// An equivalent match added earlier in this loop is also found, so a homolog
				// reached from two source proteins in one pass gets only one copy.
				foreach (PepPrecursorProductMatch homologMatch in homologMatches)
				{
					int homologProtKey = homologMatch.pepData.sequence.Protein.Key;
					ProteinMatched protMatched;
					if (_protDictionary.TryGetValue(homologProtKey, out protMatched))
					{
						List<PepPrecursorProductMatch> protMatches = protMatched.matches;
						bool homologAlreadyFound =
							protMatches.Where(m => this.PepMatch(m, homologMatch)).HasElements();

						// this check should no longer be needed since we track the mapping of 
						// homolog protein key to homolog match, but leave it in as a safety check
						if (!homologAlreadyFound)
						{
							// Any real addition forces another pass so the new match can spread
							// further.
							bDone = false;
							_protDictionary[homologProtKey].matches.Add(homologMatch);
						}
						else
						{
							// the homolog match already exists; clear the buddy links we may have
							// attached to this match
							if (homologMatch.HasBuddyMatch)
							{
								// The discarded clone's buddies are counterparts on the homolog
								// protein; each buddy's whole BuddyMatch list is set to null, not
								// just the entry that pointed at the clone.
								foreach (PepPrecursorProductMatch ppm in homologMatch.BuddyMatch)
								{
									ppm.BuddyMatch = null;
								}
							}
						}
					}
				}

				// Proteins left with no matches are dropped, and the survivors are re-sorted and
				// re-keyed by protein key for the next pass.
				_sortedProts =
					_protDictionary.Values.Where(p => p.matches.Count > 0).ToList();
				SortProteins(_sortedProts);

				// Re-hash the remaining proteins.
				_protDictionary = _sortedProts.ToDictionary(x => x.protein.Key);

				// The homolog index is rebuilt only from parentless matches, which are the only
				// ones a later pass can propagate.
				_homologMatch.Clear();
				foreach (var match in _sortedProts.SelectMany(x => x.matches))
				{
					if (match.ParentMatch == null)
					{
						_homologMatch.AddMatch(match.pepData.sequence);
					}
				}

				// remove any proteins that were not yeilded as matches itself
				var fixedHomologDictionary = new Dictionary<int, Set<int>>();
				foreach (KeyValuePair<int, Set<int>> pair in _homologMatch.HomologDictionary)
				{
					if (_protDictionary.ContainsKey(pair.Key))
					{
						Set<int> homologSet = new Set<int>();
						foreach (int homologProtKey in pair.Value)
						{
							if (_protDictionary.ContainsKey(homologProtKey))
							{
								homologSet.Add(homologProtKey);
							}
						}

						fixedHomologDictionary.Add(pair.Key, homologSet);
					}
				}

				_homologListPerProteinKey = fixedHomologDictionary;
			} while (!bDone);

			setupHomologDictionaries.Stop();
		}

		private void AddToIdMap(
			PepPrecursorProductMatch match,
			int key,
			PepPrecursorProductMatch homologMatch,
			Dictionary<int, Dictionary<int, PepPrecursorProductMatch>> mapOldIdToNewMatchByProteinKey)
		{
			if ((match.BuddyMatch != null) || (match.ParentMatch == null))
			{
				Dictionary<int, PepPrecursorProductMatch> matchIdMap;
				if (!mapOldIdToNewMatchByProteinKey.TryGetValue(
					key, out matchIdMap))
				{
					matchIdMap = new Dictionary<int, PepPrecursorProductMatch>();
					mapOldIdToNewMatchByProteinKey[key] = matchIdMap;
				}

				if (!matchIdMap.ContainsKey(match.matchID))
				{
					matchIdMap.Add(match.matchID, homologMatch);
				}
			}
		}

		/// <summary>
		/// Flag each protein that has no homologs, or that has at least one qualifying peptide match
		/// whose precursor is not shared with homologous matches.
		/// </summary>
		private void MarkProtWithUniquePeptides()
		{
			// Relies on _homologListPerProteinKey as left by MatchHomologs; every protein is first
			// reset to false, so earlier flags do not persist.
			foreach (ProteinMatched prot in _sortedProts)
			{
				prot.stats.hasUniquePeptides = false;
				Set<int> homologList;
				// A missing key leaves homologList null, which counts like an empty set: the
				// protein has no homologs and is flagged at once.
				_homologListPerProteinKey.TryGetValue(prot.protein.Key, out homologList);
				if (homologList == null || homologList.Count == 0)
				{
					prot.stats.hasUniquePeptides = true;
					continue;
				}

				foreach (var match in prot.matches)
				{
					// PepFrag1 matches always qualify; PepFrag2 matches qualify only when their
					// pepScore reaches CuratePepGreenGT. Other types never set the flag.
					if (match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag1 ||
						((match.statistics.pepScore >= _processingParams.CuratePepGreenGT) &&
						 (match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag2)))
					{
						if (match.ParentMatch == null)
						{
							// A top-level match counts as unique when its precursor ID has no
							// entry in _homologsPerLeID or a list of at most one entry; the first
							// such match ends the scan.
							_homologsPerLeID.TryGetValue(match.parentChild.Parent.ID, out List<int>homologList1);
							if ((homologList1 == null) || (homologList1.Count <= 1))
							{
								prot.stats.hasUniquePeptides = true;
								break;
							}
						}
					}
				}
			}
		}

		private void DumpMatch(List<PepPrecursorProductMatch> matches, string prefix, bool dumpFrags, bool bRaw)
		{
			// Writes to Basefile plus prefix with a .csv extension in UserOutputDir and replaces
			// any existing file, since the writer does not append.
			string file = Path.Combine(_ioParams.UserOutputDir, _ioParams.Basefile + prefix + ".csv");

			StringBuilder mainCsv = new StringBuilder();
			using (StreamWriter csvWriter = new StreamWriter(file, false, Encoding.Default, 4096))
			{
				csvWriter.Write("prot.Key,pep.SeqStart,pep.SeqLen,prot.Description,prot.Type");
				csvWriter.Write(",pep.Mass,pep.Seq,pep.MatchedProducts");
				csvWriter.Write(",prec.ID,prec.Mass,prec.RetT,prec.Inten,prec.Charge,prec.FidZ");
				if (dumpFrags)
				{
					csvWriter.Write(",frag.Type,frag.Index,frag.str,frag.MHPlus");
					csvWriter.Write(",prod.ID,prod.Mass,prod.RetT,prod.Inten,prod.Charge,prod.FidZ");
				}

				csvWriter.WriteLine();

				StringBuilder productsStr = new StringBuilder();
				foreach (PepPrecursorProductMatch match in matches)
				{
					// With bRaw every match is written; otherwise only Matched matches whose
					// parent is absent or also Matched.
					if (bRaw
						||
						(match.Status == PepPrecursorProductMatch.State.Matched
						 &&
						 (match.ParentMatch == null
						  || match.ParentMatch.Status == PepPrecursorProductMatch.State.Matched)))
					{
						// One builder is reused for every row by resetting its length, so each row
						// starts empty without a new allocation.
						mainCsv.Length = 0;

						ProteinData prot = match.pepData.sequence.Protein;
						string header = prot.Header;
						// Commas in the protein header are replaced with underscores so the header
						// cannot split into extra CSV columns.
						header = header.Replace(',', '_');
						mainCsv.AppendFormat(
							"{0},{1},{2},{3},{4}",
							prot.Key,
							match.pepData.sequence.Start,
							match.pepData.sequence.Length,
							header,
							prot.Type);

						mainCsv.AppendFormat(
							",{0},{1}", match.pepData.Mass, match.pepData.sequence.ToString());

						productsStr.Length = 0;
						// Matched product fragments are concatenated with no separator into the
						// single MatchedProducts column.
						foreach (PepPrecursorProductMatch.ProductMatch ppm in match.products)
						{
							if (bRaw || ppm.Status == PepPrecursorProductMatch.State.Matched)
							{
								string fragRepWOLoss = ppm.fragment.FragmentRepresentation(false);
								productsStr.Append(fragRepWOLoss);
							}
						}

						mainCsv.AppendFormat(
							",{0}", productsStr.ToString());

						AmrtData precursor = match.parentChild.Parent;
						mainCsv.AppendFormat(
							",{0},{1},{2},{3},{4},{5}",
							precursor.ID,
							precursor.MassOrig,
							precursor.RetT,
							precursor.Counts,
							precursor.Charge,
							precursor.FidZ);

						string mainCsvStr = mainCsv.ToString();

						// With dumpFrags, each qualifying product gets its own row that repeats
						// the shared match and precursor columns.
						if (dumpFrags)
						{
							bool bProduct = false;
							foreach (PepPrecursorProductMatch.ProductMatch ppm in match.products)
							{
								if (bRaw || ppm.Status == PepPrecursorProductMatch.State.Matched)
								{
									bProduct = true;
									csvWriter.Write(mainCsvStr);

									string ionRep;
									string ionTuple;
									// The ion label adds a loss suffix: * for NH3, a degree sign
									// for H2O, and the LossTypeToString text otherwise, or nothing
									// when that text is empty. For position 5 with an NH3 loss,
									// the tuple is Rep, then 5, then *.
									switch (ppm.fragment.Loss)
									{
										case Neutral.LossType.None:
											ionRep = ppm.fragment.Rep.ToString();
											ionTuple = ppm.fragment.Rep + ppm.fragment.position.ToString();
											break;

										case Neutral.LossType.NH3:
											ionRep = ppm.fragment.Rep + "*";
											ionTuple = ppm.fragment.Rep + ppm.fragment.position.ToString() + "*";
											break;

										case Neutral.LossType.H2O:
											{
												const string Degree = "°";
												ionRep = ppm.fragment.Rep + Degree;
												ionTuple = ppm.fragment.Rep +
														   ppm.fragment.position.ToString() + Degree;
											}

											break;

										default:
											{
												string neutralLoss =
													Neutral.LossTypeToString(ppm.fragment.Loss);
												if (!string.IsNullOrEmpty(neutralLoss))
												{
													ionRep = ppm.fragment.Rep + neutralLoss;
													ionTuple = ppm.fragment.Rep +
															   ppm.fragment.position.ToString() + neutralLoss;
												}
												else
												{
													ionRep = ppm.fragment.Rep.ToString();
													ionTuple = ppm.fragment.Rep + ppm.fragment.position.ToString();
												}
											}

											break;
									}

									csvWriter.Write(
										",{0},{1},{2},{3}",
										ionRep,
										ppm.fragment.position,
										ionTuple,
										ppm.fragment.Mass);

									AmrtData product = ppm.product;
									csvWriter.Write(
										",{0},{1},{2},{3},{4},{5}",
										product.ID,
										product.MassOrig,
										product.RetT,
										product.Counts,
										product.Charge,
										product.FidZ);

									csvWriter.WriteLine();
								}
							}

							// A match with no qualifying product still gets one row, padded with
							// four empty fragment columns and six empty product columns so the
							// column count stays the same.
							if (!bProduct)
							{
								csvWriter.Write(mainCsvStr);
								csvWriter.Write(",,,,"); // Not matched - empty fragment and product columns
								csvWriter.Write(",,,,,,");
								csvWriter.WriteLine();
							}
						}
						else
						{
							csvWriter.WriteLine(mainCsvStr);
						}
					}
				}
			}
		}

		/// <summary>
		/// This function counts the proteins that have the minimum
		/// number of top rank fragments and peptides, and finds the one with the highest product intensity
		/// </summary>
		/// <param name="remainingProteins">Number of proteins in the input array that meet the minimums.</param>
		/// <returns>Index of the qualifying protein with the highest product intensity, or -1.</returns>
		private int FindFilterTopProtein(
			MinimumProteinStatistics[] statisticsByProtein,
			ref int remainingProteins)
		{
			// Array indexes are protein keys. A protein qualifies when its top-rank fragment and
			// peptide counts reach NumBYLOfProtMin and NumPepMin.
			remainingProteins = 0;
			float totalIntensity = 0.0f;
			int minProtKeyWithMostFragments = -1;

			for (int i = 0; i < statisticsByProtein.Length; i++)
			{
				MinimumProteinStatistics mp = statisticsByProtein[i];
				if (mp == null)
				{
					continue;
				}

				if ((mp.numTopRankFragments >= _processingParams.NumBYLOfProtMin)
					&& (mp.numTopRankPeptides >= _processingParams.NumPepMin))
				{
					remainingProteins++;
					// The strict comparison keeps the first protein on ties, and since the bar
					// starts at 0, a qualifying protein with zero intensity is never chosen; for
					// example, qualifying intensities 0 at key 2 and 5 at keys 4 and 7 give index
					// 4 and a count of 3.
					if (mp.sumProductIntensity > totalIntensity)
					{
						totalIntensity = mp.sumProductIntensity;
						minProtKeyWithMostFragments = i;
					}
				}
			}

			return minProtKeyWithMostFragments;
		}

		/// <summary>
		/// Recalculate minimum protein statistics - match, peptide and fragment counts - the plurality of
		/// which are used to filter proteins that don't meet minimum input protein statistics thresholds.
		/// </summary>
		private void ReCalculateMinimumProteinStatistics(
			MinimumProteinStatistics[] statisticsByProtein,
			Set<int> modifiedProteins)
		{
			// Only the proteins in modifiedProteins are reset and recounted; every other entry
			// keeps its totals.
			List<int> indexesWithUndeterminedStatus = new List<int>();

			// Clear proteins that have been modified
			foreach (int proteinKey in modifiedProteins)
			{
				MinimumProteinStatistics mp = statisticsByProtein[proteinKey];
				if (mp == null)
				{
					continue;
				}

				mp.Reset();

				// Compacts matchIndexes in place, keeping Free matches in their original order;
				// [3,8,12] with match 8 no longer Free becomes [3,12] after the tail is removed.
				int destIndex = 0;
				int sourceIndex = 0;
				int mpCount = mp.matchIndexes.Count;
				while (sourceIndex < mpCount)
				{
					int value = mp.matchIndexes[sourceIndex];
					PepPrecursorProductMatch ppm = this._rawMatch[value];
					if (ppm.Status == PepPrecursorProductMatch.State.Free)
					{
						indexesWithUndeterminedStatus.Add(value);
						mp.matchIndexes[destIndex++] = value;
					}

					sourceIndex++;
				}

				mp.matchIndexes.RemoveRange(destIndex, sourceIndex - destIndex);
			}

			// Indexes are re-accumulated in raw-match order, and the Free status is re-checked
			// before counting.
			indexesWithUndeterminedStatus.Sort();
			foreach (int findex in indexesWithUndeterminedStatus)
			{
				PepPrecursorProductMatch ppm = this._rawMatch[findex];
				if (ppm.Status == PepPrecursorProductMatch.State.Free)
				{
					MinimumProteinStatistics mp =
						statisticsByProtein[ppm.pepData.sequence.Protein.Key];
					if (mp != null)
					{
						mp.totalPeptides++;
						mp.totalFragments += (uint) ppm.statistics.numFragsMatched;

						if (ppm.statistics.IsTopRank)
						{
							mp.sumProductIntensity += ppm.statistics.prodIntensitySum;

							if (_processingParams.UseNonRedundantBYMin)
							{
								mp.numTopRankFragments +=
									(uint)
									(ppm.statistics.numFragsBNonRedundant
									 + ppm.statistics.numFragsYNonRedundant);
							}
							else
							{
								mp.numTopRankFragments += (uint) ppm.statistics.numFragsMatched;
							}

							mp.numTopRankPeptides++;
						}
					}
				}
			}

			// Unlike the full calculation, only the peptide minimum is applied here and no match
			// status is changed; proteins below NumPepMin just lose their entry.
			foreach (int proteinKey in modifiedProteins)
			{
				MinimumProteinStatistics mp = statisticsByProtein[proteinKey];
				if (mp == null)
				{
					continue;
				}

				if (mp.totalPeptides < _processingParams.NumPepMin)
				{
					statisticsByProtein[proteinKey] = null;
				}
			}
		}

		/// <summary>
		/// Calculate minimum protein statistics - match, peptide and fragment counts - the plurality of
		/// which are used to filter proteins that don't meet minimum input protein statistics thresholds.
		/// </summary>
		private void CalculateMinimumProteinStatistics(MinimumProteinStatistics[] statisticsByProtein)
		{
			// The array is indexed by protein key, so its length must exceed the largest key of
			// any counted match. Existing entries are reset before recounting.
			foreach (MinimumProteinStatistics mp in statisticsByProtein)
			{
				if (mp == null)
				{
					continue;
				}

				mp.Reset();
			}

			// Count the peptides and fragments per protein
			for (int ipm = 0; ipm < _rawMatch.Count; ipm++)
			{
				PepPrecursorProductMatch ppm = _rawMatch[ipm];
				// Both Matched and Free matches count toward the totals; entries are created the
				// first time a protein is seen.
				if ((ppm.Status == PepPrecursorProductMatch.State.Matched)
					|| (ppm.Status == PepPrecursorProductMatch.State.Free))
				{
					MinimumProteinStatistics mp =
						statisticsByProtein[ppm.pepData.sequence.Protein.Key];
					if (mp == null)
					{
						mp = new MinimumProteinStatistics();
						statisticsByProtein[ppm.pepData.sequence.Protein.Key] = mp;
					}

					mp.matchIndexes.Add(ipm);

					mp.totalPeptides++;
					mp.totalFragments += (uint) ppm.statistics.numFragsMatched;

					if (ppm.statistics.IsTopRank)
					{
						mp.sumProductIntensity += ppm.statistics.prodIntensitySum;

						if (_processingParams.UseNonRedundantBYMin)
						{
							mp.numTopRankFragments +=
								(uint)
								(ppm.statistics.numFragsBNonRedundant
								 + ppm.statistics.numFragsYNonRedundant);
						}
						else
						{
							mp.numTopRankFragments += (uint) ppm.statistics.numFragsMatched;
						}

						mp.numTopRankPeptides++;
					}
				}
			}

			// Before we calculate top rank based only on fragment counts, we need to remove proteins that don't have
			// enough residues and peptides.
			// NOTE: This has no effect when NumPepMin and NumBYLOfProtMin == 0
			List<int> pepDepleted = new List<int>();
			List<int> proDepleted = new List<int>();

			for (int iProt = 0; iProt < statisticsByProtein.Length; iProt++)
			{
				MinimumProteinStatistics mp = statisticsByProtein[iProt];
				if (mp == null)
				{
					continue;
				}

				// The peptide minimum is tested before the fragment minimum, so a protein failing
				// both is depleted as DepletedBYPepLimit. This test uses all fragments, not only
				// top-rank ones.
				if (mp.totalPeptides < _processingParams.NumPepMin)
				{
					pepDepleted.AddRange(mp.matchIndexes);
					statisticsByProtein[iProt] = null;
				}
				else if (mp.totalFragments < _processingParams.NumBYLOfProtMin)
				{
					proDepleted.AddRange(mp.matchIndexes);
					statisticsByProtein[iProt] = null;
				}
			}

			pepDepleted.Sort();
			foreach (int index in pepDepleted)
			{
				PepPrecursorProductMatch ppm = _rawMatch[index];
				// Only Free matches are depleted; Matched matches of a removed protein keep their
				// status.
				if (ppm.Status == PepPrecursorProductMatch.State.Free)
				{
					ppm.Status = PepPrecursorProductMatch.State.DepletedBYPepLimit;
				}
			}

			proDepleted.Sort();
			foreach (int index in proDepleted)
			{
				PepPrecursorProductMatch ppm = _rawMatch[index];
				if (ppm.Status == PepPrecursorProductMatch.State.Free)
				{
					ppm.Status = PepPrecursorProductMatch.State.DepletedBYProtLimit;
				}
			}
		}

		/// <summary>
		/// Each entry is the head of one precursor's candidate chain, linked through nextMatchID
		/// and ending at -1.
		/// </summary>
		private void ReRank(List<int> firstMatches)
		{
			foreach (int firstMatchIndex in firstMatches)
			{
				int index = firstMatchIndex;
				int maxNumFragsMatched = 0;
				float maxInten = 0;

				// First pass - find max numFragsMatched and max inten
				while (index != (-1))
				{
					// Only Free candidates set the fragment-count and intensity bars, but the
					// second pass assigns IsTopRank to every candidate in the chain.
					PepPrecursorProductMatch pm = _rawMatch[index];
					if (pm.Status == PepPrecursorProductMatch.State.Free)
					{
						// On a tie in fragment count, the intensity bar rises to the largest
						// intensity among the tied matches.
						if (pm.statistics.numFragsMatched > maxNumFragsMatched)
						{
							maxInten = pm.statistics.prodIntensitySum;
							maxNumFragsMatched = pm.statistics.numFragsMatched;
						}
						else if (pm.statistics.numFragsMatched == maxNumFragsMatched)
						{
							maxInten = Math.Max(maxInten, pm.statistics.prodIntensitySum);
						}
					}

					index = pm.nextMatchID;
				}

				// Second pass - calculate IsTopRank
				int threshhold = maxNumFragsMatched - 2;
				index = firstMatchIndex;
				while (index != (-1))
				{
					PepPrecursorProductMatch pm = _rawMatch[index];
					if ((pm.statistics.numFragsMatched >= threshhold)
						|| (pm.statistics.prodIntensitySum >= maxInten))
					{
						pm.statistics.IsTopRank = true;
					}
					else if (pm.statistics.hasPhosphoTell)
					{
						pm.statistics.IsTopRank = true;
					}
					else
					{
						pm.statistics.IsTopRank = false;
					}

					index = pm.nextMatchID;
				}
			}
		}

		/// <summary>
		/// Rank the candidate matches of every precursor that has found a match.
		/// </summary>
		private void RankAmrts()
		{
			// Precursors with a negative MatchID have no candidates; each chain head is ranked
			// once, in ascending index order.
			List<int> firstMatches = new List<int>(_le.Count);
			foreach (ParentChild pc in _parentChildren)
			{
				// Skip Precursors that have not found a match
				if (pc.MatchID < 0)
				{
					continue;
				}

				firstMatches.Add(pc.MatchID);
			}

			firstMatches.Sort();
			this.ReRank(firstMatches);
		}

		/// <summary>
		/// Calculates peptide candidate match statistics for Isotopic Envelopes
		/// and depletes matches that do not meet the minimum fragment and intensity ratio requirements.
		/// 
		/// This function calculates:
		///		- frags B and Y nonredundant - number of distinct fragment positions matched on each side of the peptide.
		///		- frags No Loss - number of product ions with no neutral loss.
		///		- frags Matched.
		///		- product intensity sum and its ratio to the precursor intensity.
		///		- whether the match carries a phospho tell ion.
		/// </summary>
		private void CalculateRankMatchStatistics()
		{
			// Fills the per-match statistics that ReRank and the protein totals read, and may
			// deplete the match at the end. Only Free matches are processed.
			for (int ipm = 0; ipm < _rawMatch.Count; ipm++)
			{
				PepPrecursorProductMatch ppm = _rawMatch[ipm];

				// Skip already depleted matches
				if (ppm.Status != PepPrecursorProductMatch.State.Free)
				{
					continue;
				}

				// Product ion counters.
				int numFragsMatched = 0;
				int numFragsNoLoss = 0;
				float prodIntensitySum = 0.0f;

				// nb
				//		 bFragsTemp[fragment position] is set to true, if type B ion position is set
				//		 yFragsTemp[fragment position] is set to true, if type Y ion position is set
				int fSize = ppm.pepData.sequence.Length;
				// The scratch arrays are fields reused across matches; they hold Length+1 entries
				// so positions 0 through the sequence length can be indexed, and they grow only
				// when a longer peptide appears. Otherwise just that prefix is cleared.
				if (fSize >= bFragsTemp.Length)
				{
					bFragsTemp = new bool[fSize + 1];
					yFragsTemp = new bool[fSize + 1];
				}
				else
				{
					Array.Clear(bFragsTemp, 0, fSize + 1);
					Array.Clear(yFragsTemp, 0, fSize + 1);
				}

				int numFragsNonRedundantB = 0;
				int numFragsNonRedundantY = 0;
				bool hasPhosphoTell = false;

				foreach (PepPrecursorProductMatch.ProductMatch ppmatch in ppm.products)
				{
					AmrtData product = ppmatch.product;

					// Skip already depleted fragments
					if (ppmatch.Status != PepPrecursorProductMatch.State.Free
						|| product.Status != AmrtData.State.Free)
					{
						continue;
					}

					// The fragment position must lie between 0 and the sequence length, or the
					// scratch arrays are indexed out of range.
					int iTheIndex = ppmatch.fragment.position;

					// A, B and C ions share one position array and X, Y and Z ions the other, so
					// two ion kinds at the same position count as one non-redundant fragment;
					// other kinds count only toward the totals.
					switch (ppmatch.fragment.Kind)
					{
						case Fragment.Type.A:
						case Fragment.Type.B:
						case Fragment.Type.C:
							if (!bFragsTemp[iTheIndex])
							{
								bFragsTemp[iTheIndex] = true; // One B ion;
								numFragsNonRedundantB += 1;
							}

							break;

						case Fragment.Type.X:
						case Fragment.Type.Y:
						case Fragment.Type.Z:
							if (!yFragsTemp[iTheIndex])
							{
								yFragsTemp[iTheIndex] = true; // One Y ion;
								numFragsNonRedundantY += 1;
							}

							// This section detects whether the first Y Ion, something
							// we've previously marked as non redundant is ALSO a
							// phospho tell ion.
							if (iTheIndex == fSize)
							{
								Neutral.LossType neutralLoss = ppmatch.fragment.Loss;
								if ((neutralLoss == Neutral.LossType.p ||
									 neutralLoss == Neutral.LossType.pp ||
									 neutralLoss == Neutral.LossType.p98
									 || neutralLoss == Neutral.LossType.p49))
								{
									hasPhosphoTell = true;
								}
							}

							break;
					}

					if (ppmatch.fragment.Loss == Neutral.LossType.None)
					{
						numFragsNoLoss++;
					}

					numFragsMatched++;
					prodIntensitySum += product.Counts;
				}

				AmrtData prec = ppm.parentChild.Parent;

				// This is float division, so a precursor count of zero gives infinity, or NaN when
				// no product intensity was summed.
				float ratioIntenProdPrec = prodIntensitySum / prec.Counts;

				ppm.statistics.numFragsBNonRedundant = numFragsNonRedundantB;
				ppm.statistics.numFragsYNonRedundant = numFragsNonRedundantY;
				ppm.statistics.numFragNoLossMatched = numFragsNoLoss;
				ppm.statistics.numFragsMatched = numFragsMatched;
				ppm.statistics.prodIntensitySum = prodIntensitySum;
				ppm.statistics.ratioIntenProdPrec = ratioIntenProdPrec;
				ppm.statistics.hasPhosphoTell = hasPhosphoTell;

				// NoLossScoring takes precedence over UseNonRedundantBYMin; for example, 12
				// matched, 9 without loss, and 4 B plus 5 Y non-redundant fragments give 9 under
				// either option and 12 under neither.
				int numFragsMatchedCalc = ppm.statistics.numFragsMatched;
				if (_processingParams.NoLossScoring)
				{
					numFragsMatchedCalc = numFragsNoLoss;
				}
				else if (_processingParams.UseNonRedundantBYMin)
				{
					numFragsMatchedCalc =
						ppm.statistics.numFragsBNonRedundant
						+ ppm.statistics.numFragsYNonRedundant;
				}

				// The fragment minimum applies to every match; the theoretical-ratio and
				// intensity-ratio limits apply only to enriched, unlabeled data.
				if (this._processingParams.NumBYLMin > numFragsMatchedCalc)
				{
					ppm.Status = PepPrecursorProductMatch.State.DepletedBYPepLimit;
				}
				else if (this._bIsEnriched && !this._isLabeled)
				{
					if (numFragsMatchedCalc < (ppm.statistics.byTheoretical * _processingParams.MinRatioTheoreticalBY))
					{
						ppm.Status = PepPrecursorProductMatch.State.DepletedCalcRatio;
					}
					else
					{
						bool iExceedsRatio = this._processingParams.MaxSumProdIntenToPrec < ppm.statistics.ratioIntenProdPrec;
						bool iUnderflowsRatio = this._processingParams.MinSumProdIntenToPrec > ppm.statistics.ratioIntenProdPrec;

						if (iExceedsRatio)
						{
							ppm.Status = PepPrecursorProductMatch.State.DepletedProdPrecRatioUp;
						}

						// If both ratio limits are crossed, this later assignment leaves the
						// status as DepletedProdPrecRatioDown.
						if (iUnderflowsRatio)
						{
							ppm.Status = PepPrecursorProductMatch.State.DepletedProdPrecRatioDown;
						}
					}
				}
			}
		}
	}
}
