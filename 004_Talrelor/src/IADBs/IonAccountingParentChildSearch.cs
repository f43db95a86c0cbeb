/*
 * Lookup and matching helpers for IonAccounting over parent-child pairs held in arrays sorted by
 * parent mass or in lists sorted by parent retention time. Both range scans binary-search to a
 * start index and walk forward until the parent value passes the upper bound, so they return a
 * full range only when their input is sorted ascending on that key. Precursor matching and
 * neutral-loss selection use only pairs whose parent Status is still Free. EnrichedVarModMatch
 * digests proteins in parallel and appends typed peptide matches to each protein.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BinaryFormat;
using Pep = Talrelor.IADBs.PepPrecursorProductMatch.PepDescription;
using Talrelor.Processing.Math.Models;

namespace Talrelor.IADBs
{
	public partial class IonAccounting
	{
		/// <summary>
		/// Each pair is yielded with its list index so callers can keep scanning from that
		/// position.
		/// </summary>
		private IEnumerable<Tuple<int, ParentChild>> GetParentChildByTimeListEnumerable(List<ParentChild> parentChildByTime, float lowRT, float highRT)
		{
			int firstPC = BinarySearchParentChildrenByRT(parentChildByTime, lowRT);

			for(int i = firstPC; i < parentChildByTime.Count; i++)
			{
				var pc = parentChildByTime[i];
				if(pc.Parent.RetT > highRT)
					yield break;
				yield return new System.Tuple<int, ParentChild>(i, pc);
			}
		}

		delegate IEnumerable<Digest.DigestResult> Digester(ProteinMatched prot);

		delegate bool RuleTester(PepPrecursorProductMatch match);

		void EnrichedVarModMatch(List<ProteinMatched> prots)
		{
			float prodMuWindowPPM = _processingParams.ProdMuWindowPPM * 1.0f;
			float precMuWindowPPM = _processingParams.PrecMuWindowPPM * 1.0f;

			// Each thread reuses one list and clears it before every peptide, which is safe
			// because its contents are copied into the protein's matches by AddRange.
			ThreadLocal<List<PepPrecursorProductMatch>> rawPepsMatchedTLS = new ThreadLocal<List<PepPrecursorProductMatch>>(() =>
				new List<PepPrecursorProductMatch>());

			// Both arrays are indexed by Modification.iModDescription, so they must follow the
			// order of ModificationDescription.Modifications.
			bool[] isEnriched = ModificationDescription.Modifications.Select(md => md.IsEnriched).ToArray();
			bool[] isVarmod = ModificationDescription.Modifications.Select(md => !md.IsFixed && !md.IsLabeled).ToArray();

			bool bMissedCleavages = false;

			System.Threading.Tasks.Parallel.ForEach(prots, matchedProt =>
				{
					_progReporter.IncrementProgress();

					var bestPeptides = _digest.CreateVariableDigest(matchedProt.protein, bMissedCleavages);

					List<PepPrecursorProductMatch> rawPepsMatched = rawPepsMatchedTLS.Value;

					foreach (var pep in bestPeptides)
					{
						rawPepsMatched.Clear();

						int iSeqFilter1Drop = 0, iSeqFilter2Drop = 0;
						bool bMatched = MatchDigestPeptide(matchedProt.protein, pep, false, rawPepsMatched, precMuWindowPPM, prodMuWindowPPM, _processingParams.NumBYLMin, 0.0, false, false, true, PassesVarModRules, ref iSeqFilter1Drop, ref iSeqFilter2Drop);
						// A peptide is dropped if it matched nothing or if _homologMatch.AddMatch
						// rejects its sequence.
						if (!bMatched
							|| !_homologMatch.AddMatch(pep.Sequence)) // declare homologs repeats regardless of charge
							continue;



						if (_bIsEnriched)
						{
							foreach (PepPrecursorProductMatch match in rawPepsMatched)
							{
								// In an enriched search a match becomes VarMod if any of its
								// modifications is variable but not enriched, and PepFrag2
								// otherwise. A peptide with no modifications therefore becomes
								// PepFrag2.
								bool bContainsUnenrichedVarMod = false;
								foreach (Modification mod in match.pepData.Modifications)
								{
									if (isVarmod[mod.iModDescription] && !isEnriched[mod.iModDescription])
									{
										bContainsUnenrichedVarMod = true;
										break;
									}

								}
								if (bContainsUnenrichedVarMod)
								{
									match.pepMatchType = PepPrecursorProductMatch.MatchType.VarMod;
								}
								else
								{
									match.pepMatchType = PepPrecursorProductMatch.MatchType.PepFrag2;
								}
							}
						}
						else // normal variable modification search - mark entire peptide as a variable modification peptide
						{
							foreach (PepPrecursorProductMatch match in rawPepsMatched)
								match.pepMatchType = PepPrecursorProductMatch.MatchType.VarMod;
						}

						matchedProt.matches.AddRange(rawPepsMatched);
					}
				});
		}

		// returns the parent-children (sorted by mass) whose parent mass lies within [lowMass, highMass]
		private IEnumerable<ParentChild> FindMatchingParentChildren(double lowMass, double highMass, ParentChild[] parentChildren)
		{
			int firstPC = BinarySearchParentChildren(parentChildren, lowMass);

			for (int i = firstPC; i < parentChildren.Length; i++)
			{
				var pc = parentChildren[i];
				if (pc.Parent.MassCal > highMass)
					yield break;
				yield return pc;
			}
		}

		// returns a list of all precursors that match a peptide entity
		IEnumerable<PepPrecursorProductMatch> GetPepPrecursorMatches
			(double mu, float rt, float precursorWindow, float prodWindow, bool bRestrictByRT, float binWidth, Pep pep,
			Fragment.Type enabledTypes)
		{
			// Find precursor ions whose masses match the peptide:
			double dMuWindow = mu * precursorWindow / 1000000.0;
			double lowMass = mu - dMuWindow;
			double highMass = mu + dMuWindow;

			float dLowRTWindow = rt - binWidth;
			float dHighRTWindow = rt + binWidth;

			// Regular pairs are yielded before in-source pairs, and both arrays must be sorted by
			// parent MassCal.
			var parentChildren = FindMatchingParentChildren(lowMass, highMass, _parentChildren)
				.Concat(FindMatchingParentChildren(lowMass, highMass, _inSourceParentChildren));

			foreach (ParentChild pc in parentChildren)
			{
				// Status is read through the root bin, so a parent whose linked clone was Matched
				// is skipped as well.
				if (pc.Parent.Status != AmrtData.State.Free
					|| (bRestrictByRT
						&& !(pc.Parent.RetT >= dLowRTWindow && pc.Parent.RetT <= dHighRTWindow)))
				{
					continue; // skip this precursor
				}


				PepPrecursorProductMatch partialMatch = new PepPrecursorProductMatch
				{
					parentChild = pc,
					pepData = pep
				};

				// Products are filled only when some fragment type is enabled, and the counts
				// returned by MatchFragments are not used here.
				if (enabledTypes != 0) // if any fragment type is selected, do the matching
				{
					int iNumMatchedProds, iNumMatchedHeavy, iNumSuspectedYBIons, iNumMatchedAnyType, iLightFragCount;
					MatchFragments(partialMatch.parentChild, partialMatch.pepData.sequence, partialMatch.pepData.Modifications,
						enabledTypes, prodWindow, _fragLimits, ref partialMatch.products,
						out iNumMatchedProds, out iNumMatchedHeavy, out iNumSuspectedYBIons, out iNumMatchedAnyType,
						out iLightFragCount);
				}

				yield return partialMatch;
			}

		}

		// returns the free parent-children whose parent mass, less one or more phosphoric acid losses, matches a product
		IEnumerable<ParentChild> GetNeutralLossParentChildren()
		{
			const double phosphoricAcidMass = 97.9768950947;
			float prodMuWindowPPM = _processingParams.ProdMuWindowPPM * 1.0f;

			foreach (ParentChild pc in _parentChildren)
			{
				if (pc.Parent.Status != AmrtData.State.Free)
					continue;

				// Losses of 1 up to MaxVarMods phosphoric acids are tried, and a pair is yielded
				// once, at the first matching loss. For example, with MassCal 1195.95, two losses
				// give 1000.0. When MaxVarMods is below 1, no pair is yielded.
				for (int i = 1; i <= _processingParams.MaxVarMods; i++)
				{
					double mass = pc.Parent.MassCal - i * phosphoricAcidMass;
					if (MatchProduct(pc, mass, prodMuWindowPPM) != null)
					{
						yield return pc;
						break;
					}
				}
			}
		}
	}
}
