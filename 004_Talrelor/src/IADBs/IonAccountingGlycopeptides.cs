using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;



using Talrelor.Utilities;

using System.Diagnostics.Contracts;  // for Code Contracts
namespace Talrelor.IADBs
{
	public partial class IonAccounting
	{
		void FindNLinkedGlycoAmrts(List<ProteinMatched> subProteinList,
															 List<Talrelor.Utilities.Pair<ProteinMatched, List<PepPrecursorProductMatch>>> rawPepsMatched,
															 List<ParentChild> parentChildByTime,
															 Dictionary<int, Tuple<int, int>> possibleGlycosPerHeID)
		{
			_nLinkedGlycoModIndex = ModificationDescription.NewModificationDescription("N-Glycosylation", "FALSE", false, false, ModificationDescription.ModPositionType.SIDE_CHAIN,
																																								 false, "N", (double)0, false, false);
			GlycoDB glycoDB = new GlycoDB(_processingParams.NLinkedParams);
			glycoDB.CalcPolySaccharides();
			MatchGlycoPeptides(subProteinList, GlycoDB.GlycoType.N_LINKED, _nLinkedGlycoModIndex, glycoDB, rawPepsMatched, parentChildByTime, possibleGlycosPerHeID);
		}

		void FindOLinkedGlycoAmrts(List<ProteinMatched> subProteinList,
															 List<Talrelor.Utilities.Pair<ProteinMatched, List<PepPrecursorProductMatch>>> rawPepsMatched,
															 List<ParentChild> parentChildByTime,
															 Dictionary<int, Tuple<int, int>> possibleGlycosPerHeID)
		{
			int iGlycoMod = ModificationDescription.NewModificationDescription("O-Glycosylation", "FALSE", false, false, ModificationDescription.ModPositionType.SIDE_CHAIN,
																																				 false, "ST", (double)0, false, false);
			GlycoDB glycoDB = new GlycoDB(_processingParams.OLinkedParams);
			glycoDB.CalcPolySaccharides();
			MatchGlycoPeptides(subProteinList, GlycoDB.GlycoType.O_LINKED, iGlycoMod, glycoDB, rawPepsMatched, parentChildByTime, possibleGlycosPerHeID);
		}

		/// <summary>
		/// Merges overlapping index ranges in place and yields each merged range as enumeration
		/// reaches it. A range merges only with ranges after it, and the Contract.Assume requires
		/// that a later range never starts before the earlier one, so input ordered by
		/// start is expected. Example: (0,5),(3,8),(10,12) yields (0,8) then (10,12).
		/// </summary>
		IEnumerable<Tuple<int, int>> CollapseRanges(List<Tuple<int, int>> inRanges)
		{
			for (int i = 0; i < inRanges.Count; ++i)
			{
				Tuple<int, int> ri = inRanges[i];
				for (int j = i + 1; j < inRanges.Count;)
				{
					Tuple<int, int> rj = inRanges[j];
					// If rj overlaps ri then extend ri and remove rj entry
					if (rj.Item1 <= ri.Item2)
					{
						// merge rj into ri then remove rj from the list
						Contract.Assume(rj.Item1 >= ri.Item1);
						ri = new Tuple<int, int>(ri.Item1, Math.Max(ri.Item2, rj.Item2));
						// Removing rj shifts the next range into slot j, so j is not advanced
						// here.
						inRanges.RemoveAt(j);
						continue;
					}
					++j;
				}
				// the updated ri value will stay aligned with i (who could not merge with any following)
				inRanges[i] = ri;
				yield return ri;
			}
		}

		/// <summary>
		/// Lower-bound search. The list must be sorted ascending by Parent.RetT. Returns the first
		/// index whose RetT is not below searchRT, or Count when every entry is below it.
		/// </summary>
		int BinarySearchParentChildrenByRT(List<ParentChild> parentChildByTime, float searchRT)
		{
			int min = 0;
			int max = parentChildByTime.Count - 1;
			while (min <= max)
			{
				int mid = min + ((max - min) >> 1);
				float pcRT = parentChildByTime[mid].Parent.RetT;
				if (pcRT < searchRT)
					min = mid + 1;
				else
					max = mid - 1;
			}

			// Must return the first index in case of duplicates, but limit to a linear search
			if (min > 0 && min < parentChildByTime.Count)
			{
				if (parentChildByTime[min].Parent.RetT == searchRT)
				{
					for (; min > 0 && parentChildByTime[min - 1].Parent.RetT == searchRT; --min) ;
				}
			}

			return min;
		}

		/// <summary>
		/// Yields (index, entry) pairs from the lower bound for lowRT and stops at the first entry
		/// whose RetT exceeds highRT.
		/// </summary>
		IEnumerable<Tuple<int, ParentChild>> FindPcByRt(List<ParentChild> parentChildByTime, float lowRT, float highRT)
		{
			// This is a lazy generator, yield return will not be excuted until the IEnumerable is enumerated.
			int firstPC = BinarySearchParentChildrenByRT(parentChildByTime, lowRT);

			for (int i = firstPC; i < parentChildByTime.Count;)
			{
				ParentChild pc = parentChildByTime[i];
				if (pc.Parent.RetT > highRT) yield break;
				yield return new Tuple<int, ParentChild>(i, pc);

				// Protect against always increasing if somehow RT is not found earlier by binary search.
				if (pc.Parent.RetT < lowRT)
				{
					for ( ; i < parentChildByTime.Count && parentChildByTime[i].Parent.RetT < lowRT; ++i) ;
				}
				else if (pc.Parent.RetT > highRT)
				{
					for ( ; i > 0 && parentChildByTime[i].Parent.RetT > highRT; --i) ;
				}
				else
				{
					++i;
				}
			}
		}



		/// <summary>
		/// Runs in parallel over proteins. Each task collects its matches locally, and they are
		/// merged into rawPepsMatched under a lock. The O-linked pass reads _nLinkedGlycoModIndex,
		/// so the N-linked index must already be set for N-linked sites to be recognised.
		/// </summary>
		void MatchGlycoPeptides(List<ProteinMatched> subProteinList, GlycoDB.GlycoType glycoType, int iGlycoMod, GlycoDB glycoDB,
														List<Talrelor.Utilities.Pair<ProteinMatched, List<PepPrecursorProductMatch>>> rawPepsMatched,
														List<ParentChild> parentChildByTime,
														Dictionary<int, Tuple<int, int>> possibleGlycosPerHeID)
		{
			const int maxMultiAALen = 3;
			// Product and precursor windows are widened by 1.5x, and the sugar window never goes
			// below 10 ppm. Example: PrecMuWindowPPM 4 gives 6, which is raised to 10;
			// PrecMuWindowPPM 10 gives 15.
			float prodMuWindowPPM = _processingParams.ProdMuWindowPPM * 1.5f;
			float sugarPPM = _processingParams.PrecMuWindowPPM * 1.5f;
			sugarPPM = (sugarPPM < 10f) ? 10f : sugarPPM;	// Make sure its at least 10 PPM wide...
			var isNLinked = glycoType == GlycoDB.GlycoType.N_LINKED;

			var deltaMassSearch = new DeltaMassSearch(prodMuWindowPPM, _aaDB, glycoDB, maxMultiAALen, _processingParams.VariableModifications);
			// Compares polysaccharides by mass alone.
			var glycoComparer = new ListHelper.Comparison2Comparer<PolySaccharide>(
				(x, y) => Math.Sign(x.Mass - y.Mass)
				);
			var motif = new Regex(glycoDB.GParams.Motif, RegexOptions.Compiled);
			Regex nLinkedMotif = null;
			if (!isNLinked && _processingParams.NLinkedParams != null)
			{
				nLinkedMotif = new Regex(_processingParams.NLinkedParams.Motif, RegexOptions.Compiled);
			}

			bool isNlinkedEnabled = _nLinkedGlycoModIndex >= 0;

			int numSubProtein = subProteinList.Count;

			_progReporter.ReportDescription(isNLinked ? "N-Linked-Glycosylations: Matching" : "O-Linked-Glycosylations: Matching");
			_progReporter.ReportProgress(0);
			_progReporter.SetupProgressIteration(1, numSubProtein);

			// see http://msdn.microsoft.com/en-us/library/dd460703.aspx for examples of this pattern:
			var newTask = new Func<List<Talrelor.Utilities.Pair<ProteinMatched, List<PepPrecursorProductMatch>>>>(() => new List<Talrelor.Utilities.Pair<ProteinMatched, List<PepPrecursorProductMatch>>>());
			var newValue = new Func<List<int>>(() => new List<int>());
			// The lists are reused per thread, so each iteration clears them before use.
			var nLinkedMotifPositionsTLS = new ThreadLocal<List<int>>(newValue);
			var motifPositionsTLS = new ThreadLocal<List<int>>(newValue);
			Parallel.ForEach(subProteinList, _parallelOptions, newTask, (matchedProt, loopState, taskMatched) =>
			{
				// Report progress to the progress bar
				_progReporter.IncrementProgress();

				// Create list for ALL peptides with possibleGlycos that match their metric in the retentiuon time to the precursor list
				List<PepPrecursorProductMatch> pepCandidates = new List<PepPrecursorProductMatch>();

				// Create a list of peptides using different digestion rules.
				IEnumerable<Digest.DigestResult> digests = _digest.CreateDigest(matchedProt.protein, false).Concat(
																										 _digest.CreateDigest(matchedProt.protein, true)).Concat(
																										 _digest.CreateVariableDigest(matchedProt.protein, false)).Concat(
																										 _digest.CreateVariableDigest(matchedProt.protein, true));

				// In addition, to ensure that all peptides with processed N-termi are included, append the addtional digestion list for N-Term'inus processed peptides.
				if (this._processingParams.FindProcessedPeptides)
				{
					digests = digests.Concat(NTermProcessedDigest(matchedProt)) // processed at the N-terminus -- new and homolog peptides
						.Concat(CTermProcessedDigest(matchedProt)); // processed at the C-terminus -- new and homolog peptides
				}

				var nLinkedMotifPositions = nLinkedMotifPositionsTLS.Value;
				nLinkedMotifPositions.Clear();
				// Possible optimization:  The motif won't match unless the residue is 'N' or 'S' or 'T'
				Match m = motif.Match(matchedProt.protein.Sequence);
				var motifPositions = motifPositionsTLS.Value;
				motifPositions.Clear();
				if (m.Success)
				{
					// For an O-linked pass, N-linked motif positions are recorded so that
					// overlapping O sites can be skipped, and so that peptides holding an N-linked
					// site are scored as N-linked.
					if (!isNLinked && isNlinkedEnabled)
					{
						// For O-Linked store the N-Linked motif positions...
						for (Match n = nLinkedMotif.Match(matchedProt.protein.Sequence); n.Success; n = n.NextMatch())
						{
							nLinkedMotifPositions.Add(n.Index);
						}
					}

					do
					{
						// Locate overlaps with N-Linked motif if this is for O-Linked.
						if (nLinkedMotifPositions.Count > 0)
						{
							// Skips an O-linked motif match whose index, minus 2, is an N-linked
							// motif start. Regex matches come in ascending order, which keeps both
							// lists sorted for BinarySearch.
							int idx = nLinkedMotifPositions.BinarySearch(m.Index - 2);
							if (idx >= 0)
							{
								m = m.NextMatch();
								continue;
							}
						}

						motifPositions.Add(m.Index);

						m = m.NextMatch();
					} while (m.Success);

					// Continue only if peptide digests is detected to have a Motif
					foreach (var digestResult in digests)
					{
						if (!_homologMatch.IsFirstMatch(digestResult.Sequence))
							continue;

						// Create Peptide from digest filtered list of residues 
						// - avoids any modifications not allowed for the peptide.
						int iPos = 0;
						bool hasMotifPos = HasMotif(digestResult, motifPositions, ref iPos);
						if (hasMotifPos)
						{
							// The initial state are the default values, usually no change will be needed...
							bool use_NLinkedMod = isNLinked;
							int use_iPos = iPos;
							int use_iGlycoMod = iGlycoMod;
							if (!use_NLinkedMod)
							{
								int nLinkedPos = 0;
								bool hasNLinkedMotifPos = HasMotif(digestResult, nLinkedMotifPositions, ref nLinkedPos);
								if (hasNLinkedMotifPos)
								{
									// An N-linked site with no N-linked mod index causes the whole
									// peptide to be skipped.
									if (!isNlinkedEnabled)
										continue;
									use_NLinkedMod = true;
									use_iPos = nLinkedPos;
									use_iGlycoMod = _nLinkedGlycoModIndex;
								}
							}



							// Captured before the MH+ is overwritten with the glycan-added mass
							// below. Later tells and deltas use this unmodified value.
							double peptideMass = digestResult.MHPlus;
							// Only precursors at least 203.0794 above the peptide are searched.
							// Example: MH+ 1000.5 gives a floor of 1203.5794.
							double minMass = 203.0794 + peptideMass;
							// Only do this once per peptide per mrRec. Group the entries by common ID so that this is done
							// only once per distinct ID value.
							var foundAmrtRowByMass = FindMatchingAmrts(_heByMass, 0, _heByMass.Length, minMass, prodMuWindowPPM);
							var heID_pcIdxRange = new List<Tuple<int, int>>();
							foreach (var amrt in foundAmrtRowByMass)
							{
								Tuple<int, int> heRange;
								if (possibleGlycosPerHeID.TryGetValue(amrt.ID, out heRange))
								{
									// RT range for particular amrt row and the 'parentChild' entries that fall in that RT range.
									// heRange is the range of indices in the parentChild list that correspond to the RT range of the peak
									// for that row.
									heID_pcIdxRange.Add(heRange);
								}
							}

							heID_pcIdxRange.Sort((a, b) => a.Item1.CompareTo(b.Item1));
							IEnumerable<Tuple<int, int>> pcRanges = CollapseRanges(heID_pcIdxRange);

							// The ranges index into parentChildByTime, so they must come from that
							// same time-sorted list.
							var parentChildCandidates = pcRanges.SelectMany(r => parentChildByTime.Range(r.Item1, r.Item2), (r, pc) => pc);
							foreach (var parentChild in parentChildCandidates)
							{
								double deltaPrecursorMass = parentChild.Parent.MassCal - peptideMass;
								var foundGP = FindMatchingGlyco(glycoDB.PolySaccharides, deltaPrecursorMass, parentChild.Parent.MassCal, sugarPPM, glycoComparer);
								// Only the first mass match is used as the glycan.
								var polySaccharide = foundGP.FirstOrDefault();  // there should only be one matching, so just take the first.
								if (polySaccharide != null)
								{
									// The RT window is ±2.5 × max(Fwhm, ChromFWHMMin). Example:
									// RetT 20.0, Fwhm 0.1, minimum 0.2 gives 19.5 to 20.5.
									float watchRange = Math.Max(parentChild.Parent.Fwhm, _processingParams.ChromFWHMMin);
									float loRT = parentChild.Parent.RetT - (2.5f * watchRange);
									float hiRT = parentChild.Parent.RetT + (2.5f * watchRange);

									// Cycle thru each possible var mod location - skip if no varMods
									int nVarMod = digestResult.VarMods.Count;
									bool bNoVarMods = nVarMod == 0;
									// Mutates the digest result. The stored match mass is
									// therefore peptide plus glycan.
									digestResult.MHPlus = peptideMass + polySaccharide.Mass;
									// Runs once with only the fixed mods when there are no
									// variable mods. Otherwise it runs once per variable-mod set.
									for (int iVarMod = 0; iVarMod < nVarMod || (bNoVarMods && iVarMod == 0); ++iVarMod)
									{
										IEnumerable<Modification> useMods;
										if (bNoVarMods)
											useMods = digestResult.FixedMods;
										else
											useMods = digestResult.FixedMods.Concat(digestResult.VarMods[iVarMod]);

										ProteinData.SubSequence seq = digestResult.Sequence;
										// Compute and compare product ions incl. CHG and TNO.
										var products = new List<PepPrecursorProductMatch.ProductMatch>();
										int countFrags;
										int countNTerm;
										int countCTerm;
										int countNTermLoss;
										int countCTermLoss;
										MatchFragments(parentChild, seq, useMods, _processingParams.EnabledFragmentTypes, prodMuWindowPPM, _fragLimits, ref products,
											out countFrags, out countNTerm, out countCTerm, out countNTermLoss, out countCTermLoss);

										int countGP = 0;
										bool passTells = true;
										foreach (var tell in glycoDB.GParams.FragmentTells)
										{
											AmrtData foundTell = MatchProduct(parentChild, tell.Mass, loRT, hiRT, prodMuWindowPPM);
											if (foundTell != null)
											{
												++countGP;
												products.Add( // add the fragment to the list of matched products.
													new PepPrecursorProductMatch.ProductMatch()
													{
														fragment = new Fragment()
														{
															Kind = Fragment.Type.GF,
															position = 1,
															Mass = tell.Mass,
															Loss = Neutral.LossType.None
														},
														product = foundTell
													}
												);
											}
											else if (tell.Required)
											{
												// One missing required tell rejects this candidate.
												// Later tells are not checked.
												passTells = false; // failed the tell test
												break;
											}
										}

										int countGPP = 0;
										if (passTells)
										{
											foreach (var tell in glycoDB.GParams.PeptideTells)
											{
												double tellMass = tell.Mass + peptideMass;
												AmrtData foundTell = MatchProduct(parentChild, tellMass, loRT, hiRT, prodMuWindowPPM);
												if (foundTell != null)
												{
													++countGPP;
													products.Add(// add the fragment to the list of matched products.
														new PepPrecursorProductMatch.ProductMatch()
														{
															fragment = new Fragment()
															{
																Kind = (int)tell.Mass == 203 ? Fragment.Type.GP203 : Fragment.Type.GP,  // added GP203
																position = 1,
																Mass = tellMass,
																DeltaMass = tell.Mass,
																Loss = Neutral.LossType.None
															},
															product = foundTell
														}
													);
												}
												else if (tell.Required)
												{
													passTells = false; // failed the tell test
													break;
												}
											}
										}


										// The required tells must all be present, and the counts
										// must meet MinTells and MinPeptideTells.
										if (passTells && countGP >= glycoDB.GParams.MinTells && countGPP >= glycoDB.GParams.MinPeptideTells)
										{
											if (_homologMatch.AddMatch(seq))
											{
												var mods = new List<Modification>(digestResult.FixedMods);
												if (!bNoVarMods)
													mods.AddRange(digestResult.VarMods[iVarMod]);

												PepPrecursorProductMatch.PepDescription pepDescript = new PepPrecursorProductMatch.PepDescription()
												{
													sequence = digestResult.Sequence,
													Mass = digestResult.MHPlus,
													Modifications = mods
												};

												var match = new PepPrecursorProductMatch()
												{
													parentChild = parentChild,
													pepData = pepDescript
												};
												match.products = products;

												FindDeltaMassGlycoFragments(peptideMass + GlycoDB._saccharideMasses[(int)MonoSaccharide.HexNAc], // HexNAc
																										match, deltaMassSearch);
												// Positions are renumbered from 1 within each
												// fragment kind, in ascending mass order.
												ushort countPos = 1;
												foreach (Fragment frag in match.products
																							 .Where(frag => frag.fragment.Kind == Fragment.Type.GF)
																							 .OrderBy(frag => frag.fragment.Mass)
																							 .Select(frag => frag.fragment))
												{
													frag.position = countPos++;
												}
												countPos = 1;
												foreach (Fragment frag in match.products
																							 .Where(frag => frag.fragment.Kind == Fragment.Type.GP)
																							 .OrderBy(frag => frag.fragment.Mass)
																							 .Select(frag => frag.fragment))
												{
													frag.position = countPos++;
												}
												countPos = 1;
												foreach (Fragment frag in match.products
																							 .Where(frag => frag.fragment.Kind == Fragment.Type.GP203)
																							 .OrderBy(frag => frag.fragment.Mass)
																							 .Select(frag => frag.fragment))
												{
													frag.position = countPos++;
												}
												countPos = 1;
												foreach (Fragment frag in match.products
																							 .Where(frag => frag.fragment.Kind == Fragment.Type.GD)
																							 .OrderBy(frag => frag.fragment.Mass)
																							 .Select(frag => frag.fragment))
												{
													frag.position = countPos++;
												}




												match.pepMatchType =
													use_NLinkedMod ? PepPrecursorProductMatch.MatchType.N_GlycoPeptide : PepPrecursorProductMatch.MatchType.O_GlycoPeptide;
												// Glycosylation modifications.  These are added so the result can be viewed like any other mod in Result viewer.
												match.pepData.Modifications.Add(new Modification() { iModDescription = use_iGlycoMod, position = use_iPos });
												match.glycan = polySaccharide.Name;
												match.countTells = countGP;
												match.rawPepMass = peptideMass;
												pepCandidates.Add(match);
											}
										}
									}
								}
							}
						}
					}

					if (pepCandidates.Count > 0)
					{
						taskMatched.Add(new Talrelor.Utilities.Pair<ProteinMatched, List<PepPrecursorProductMatch>>()
						{
							First = matchedProt,
							Second = pepCandidates
						});
					}
				}//end if has glycosylation site

				return taskMatched;
			}, (taskMatched) =>
			{
				// rawPepsMatched is shared across tasks, so the per-task results are appended
				// under this lock.
				lock (rawPepsMatched)
				{
					rawPepsMatched.AddRange(taskMatched);
				}
			});

			_progReporter.ReportProgress(100.0f);

		}


		/// <summary>
		/// motifPositions must be sorted ascending. Only the first motif position at or after the
		/// peptide start is considered, and iPos gets its zero-based offset. iPos is left unchanged
		/// when the result is false. An empty list returns false.
		/// </summary>
		bool HasMotif(Digest.DigestResult digestResult, List<int> motifPositions, ref int iPos)
		{
			bool hasMotif = false;
			// check for valid peptide residues in an optimized search
			// Find a motif position that is within the range of this peptide digest
			int idx = motifPositions.BinarySearch(digestResult.Sequence.Start);
			if (idx < 0)
				idx = ~idx;
			if (idx < motifPositions.Count)
			{
				int nextmPos = motifPositions[idx];
				// Toss motif positions that are past this peptide
				if (nextmPos >= digestResult.Sequence.Start && nextmPos < digestResult.Sequence.Start + digestResult.Sequence.Length)
				{
					hasMotif = true;
					iPos = nextmPos - digestResult.Sequence.Start;
				}
			}

			return hasMotif;
		}

		/// <summary>
		/// Adds as GD fragments the products that a chain of glycan deltas joins to the product at
		/// minMass, the peptide plus one HexNAc; products the match already holds are not added
		/// again.
		/// </summary>
		void FindDeltaMassGlycoFragments(double minMass, PepPrecursorProductMatch match, DeltaMassSearch deltaMassSearch)
		{
			double window = GetMuWindowFromPPM(minMass, _processingParams.ProdMuWindowPPM * 1.5f);
			var graph = deltaMassSearch.Search(match.parentChild.Parent, match.parentChild.Children.Where(child => child.MassCal >= minMass - window));
			var found = new HashSet<int>(match.products.Select(prod => prod.product.ID));
			var reached = new Queue<Node<AmrtData, DeltaMass>>(graph.Nodes.Where(node => Math.Abs(node.Data.MassCal - minMass) <= window));
			while (reached.Count > 0)
			{
				foreach (var edge in reached.Dequeue().OutEdges)
				{
					if (found.Add(edge.ToNode.Data.ID))
					{
						match.products.Add(new PepPrecursorProductMatch.ProductMatch()
						{
							fragment = new Fragment()
							{
								Kind = Fragment.Type.GD,
								position = 1,
								Mass = edge.FromNode.Data.MassCal + edge.Data.mass,
								DeltaMass = edge.Data.mass,
								Loss = Neutral.LossType.None
							},
							product = edge.ToNode.Data
						});
						reached.Enqueue(edge.ToNode);
					}
				}
			}
		}

		/// <summary>
		/// Requires the ion to be a possible glyco ion. Only products still free, or that are
		/// homolog-unmatched, are counted.
		/// </summary>
		bool PassesGlycoPepRules(PepPrecursorProductMatch match)
		{
			bool matchPassed = match.parentChild.IsPossibleGlycoIon;
			if (matchPassed)
			{
				GlycosylationParameters glycoParams;
				if (match.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide)
					glycoParams = _processingParams.NLinkedParams;
				else
					glycoParams = _processingParams.OLinkedParams;

				bool passed = true;
				int nDelta = 0;
				int nPepTell = 0;  // could be 203 or peptide tell.
				int n203 = 0;
				int nTell = 0;
				// Lazy query, so it is re-evaluated for each required tell below.
				IEnumerable<PepPrecursorProductMatch.ProductMatch> discoveredFragments = match.products.Where(prod => (prod.product.Status == AmrtData.State.Free &&
																						prod.Status == PepPrecursorProductMatch.State.Free) ||
																						prod.Status == PepPrecursorProductMatch.State.HomologUnMatched);
				// Count up the fragments that we did find...
				foreach (PepPrecursorProductMatch.ProductMatch frag in discoveredFragments)
				{
					switch (frag.fragment.Kind)
					{
						case Fragment.Type.GD:
							++nDelta;
							break;
						case Fragment.Type.GP:
							++nPepTell;
							break;
						case Fragment.Type.GF:
							++nTell;
							break;
						case Fragment.Type.GP203:
							++n203;
							break;
					}
				}

				// Make sure that there are enough 203s

				if (n203 < 1)
				{
					passed = false;
				}
				else if (nPepTell + n203 < glycoParams.MinPeptideTells)  // 203 counts as peptide tell for this condition
				{
					passed = false;
				}
				else if (nTell < glycoParams.MinTells)
				{
					passed = false;
				}
				else
				{
					// Make sure that the required tells are present.
					IEnumerable<GlycosylationParameters.Tell> requiredPeptideTells = glycoParams.PeptideTells.Where(tell => tell.Required);
					const float chromRngFactor = 1.0f;
					// Required peptide tells are rechecked against the unscaled product ppm
					// window, not the 1.5x window used during matching.
					float MAX_DELTA_MASS_PPM = _processingParams.ProdMuWindowPPM * chromRngFactor;
					foreach (GlycosylationParameters.Tell tell in requiredPeptideTells)
					{
						double tellMass = tell.Mass + match.rawPepMass;
						// Converts the ppm window to an absolute mass tolerance at the tell mass.
						double maxDeltaMass = GetMuWindowFromPPM(tellMass, MAX_DELTA_MASS_PPM);

						// Does any number of the fragments that were found match the peptide tell - limit to peptide tells?
						bool hasTell = discoveredFragments
							.Select(pTell => new { pTell = pTell, deltaMass = Math.Abs(tellMass - pTell.product.MassCal) })
							.Where(a => (a.pTell.fragment.Kind == Fragment.Type.GP || a.pTell.fragment.Kind == Fragment.Type.GP203) && a.deltaMass < maxDeltaMass)
							.Select(a => a.pTell)
							.HasElements();

						if (!hasTell)
						{
							passed = false;
							break;
						}
					}


				}
				matchPassed = passed;   // update this as it is cleared for everything else anyway.
			}

			return matchPassed;
		}
	} // end class IonAccounting
}
