/*
 * Searches for peptides with variable modifications and checks such matches. VariableMods runs
 * only when variable mods are configured. It removes unpaired SILAC matches, caps mods per
 * peptide, and runs FindVariableMods once, then again with missed cleavages unless the digest is
 * non-specific. FindVariableMods digests proteins in parallel and scores each peptide with
 * MatchPeptide. It writes every match with enough products, with PTM statistics attached.
 * PassesVarModRules checks that fragment ions bracket each non-fixed mod closely enough to place
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Talrelor.IADBs
{
    public partial class IonAccounting
    {
        private void VariableMods()
        {
            if (_processingParams.VariableModifications.Count > 0)
            {
                RemoveUnpairedSILACMatches();
                _digest.MaxVarMods = _processingParams.MaxVarMods;

                _progReporter.ReportDescription("VariableMods");
                _progReporter.ReportProgress(0);

                FindVariableMods(_processingParams.VariableModifications, "VariableMods", false);

                //another pass to pick up missed cleavages
                if (!_digest.IsNonSpecificDigest)
                {
                    _progReporter.ReportDescription("VariableMods: Missed Cleavages");
                    _progReporter.ReportProgress(0);

                    FindVariableMods(_processingParams.VariableModifications, "VariableMods", true);
                }
                _progReporter.ReportProgress(100);
            }
        }

        /// <summary>
        /// Proteins are handled independently by the parallel loop. Each thread gets its own raw
        /// match list from the ThreadLocal, cleared before every peptide, so matches are written
        /// out before the next Clear.
        /// </summary>
        private void FindVariableMods(List<int> varMods, string process, bool bMissedCleavages)
        {
            int totalProteins = _sortedProts.Count;
            var prodMuWindowPPMtmp = _processingParams.ProdMuWindowPPM * 1.0f;
            var precMuWindowPPMtmp = _processingParams.PrecMuWindowPPM * 1.0f;

            ThreadLocal<List<PepPrecursorProductMatch>> rawPepsMatchedTLS = new ThreadLocal<List<PepPrecursorProductMatch>>(ppmListFactory);

            _progReporter.SetupProgressIteration(1.0f, totalProteins);

            bool[] isEnriched = new bool[ModificationDescription.NumMods()];
            bool[] isVarmod = new bool[ModificationDescription.NumMods()];

            for (int i = 0; i < isEnriched.Length; ++i)
            {
                var modDesc = ModificationDescription.Modifications[i];
                isVarmod[i] = !modDesc.IsFixed && !modDesc.IsLabeled;
                isEnriched[i] = modDesc.IsEnriched;
            }

            Parallel.ForEach(_sortedProts, _parallelOptions, prot =>
            {
                _progReporter.IncrementProgress();

                // If the global settings calls for matching against reverse proteins, allow matching to reverse proteins...
                if (!(prot.protein.Type == ProteinData.DBType.Regular || _processingParams.MatchPass2Randoms))
                {
                    return;
                }

                Digest.DigestResult[] varmodPeps = _digest.CreateVariableDigest(prot.protein, bMissedCleavages).ToArray();

                var rawPepsmatched = rawPepsMatchedTLS.Value;

                foreach (Digest.DigestResult varmodPep in varmodPeps)
                {
                    // Only sequences _homologMatch reports as first matches are scored.
                    if (_homologMatch.IsFirstMatch(varmodPep.Sequence))
                    {
                        rawPepsmatched.Clear();
                        int iRank;
                        MatchPeptide(prot.protein, varmodPep, rawPepsmatched, false, precMuWindowPPMtmp, prodMuWindowPPMtmp, _processingParams.NumBYLMin, _processingParams.IonLeMuMin, false, false, false, null, -1.0F, 0, out iRank);

                        for (int matchIndex = 0; matchIndex < rawPepsmatched.Count; ++matchIndex)
                        {
                            PepPrecursorProductMatch match = rawPepsmatched[matchIndex];
                            // Matches with fewer products than NumBYLMin are dropped; with
                            // NumBYLMin 3, a 2-product match is not written.
                            if (match.products.Count < _processingParams.NumBYLMin)
                            {
                                continue;
                            }

                            // isPTM is set before the write, and the LE statistics are computed
                            // after it.
                            match.statistics.isPTM = true;
                            WriteMatchToPPM(match);

                            CalcLEMatchStats(match);
                        }
                    }
                }
            });

            _progReporter.ReportProgress(100);
        }

        /// <summary>
        /// Accepts a match that passes the pass-2 rules and covers enough cleavage sites. In
        /// addition, each non-fixed mod must either sit between covered segments or have enough
        /// fragments around it.
        /// </summary>
        private bool PassesVarModRules(PepPrecursorProductMatch pppMatch)
        {
            float cutOff = 7.5f;     // Smaller => less noise... less matches

            if (!PassesPass2Rules(pppMatch, _processingParams.NumBYLMin, false, cutOff))
                return false;

            int seqLen = pppMatch.pepData.sequence.Length;

            // Keeps non-fixed mods, turns complemented positions back into residue indices and
            // sorts them; unfixedModsArray[k].pos is the 0-based index of the k-th mod.
            var unfixedModsOrderedbyPosition = pppMatch.pepData.Modifications.Select(mod => { return new { mod, descrip = ModificationDescription.GetMod(mod.iModDescription) }; }).Select(a => { return new { entry = a, pos = (a.mod.position < 0) ? ~a.mod.position : a.mod.position }; })
                                                                                                    .Where(a => !a.entry.descrip.IsFixed)
                                                                                                    .OrderBy(a => a.pos)
                                                                                                    .Select(a => new { descrip = a.entry.descrip, pos = a.pos });
            var unfixedModsArray = unfixedModsOrderedbyPosition.ToArray();

            // With no non-fixed mods, only the pass-2 rules apply.
            if (unfixedModsArray.Length == 0)
            {
                return true;
            }

            bool[] isAtNTerm = new bool[seqLen];
            bool[] isAtCTerm = new bool[seqLen];
            bool[] cleavPair = new bool[seqLen];

            foreach (PepPrecursorProductMatch.ProductMatch pp in pppMatch.products)
            {
                int pos = pp.fragment.position;

                // With NoLossScoring, neutral-loss fragments are not counted.
                if (_processingParams.NoLossScoring)
                {
                    if (pp.fragment.Loss != Neutral.LossType.None)
                        continue;
                }
                switch (pp.fragment.Kind)
                {
                    case Fragment.Type.A:
                    case Fragment.Type.B:
                    case Fragment.Type.C:
                        // An N-terminal ion at position p sets index p − 1, and a C-terminal ion
                        // sets index seqLen − p. Example: with seqLen 10, b3 sets index 2 and y7
                        // sets index 3.
                        isAtNTerm[pos - 1] = cleavPair[pos - 1] = true;
                        break;
                    case Fragment.Type.X:
                    case Fragment.Type.Y:
                    case Fragment.Type.Z:
                        isAtCTerm[seqLen - pos] = cleavPair[seqLen - pos] = true;
                        break;
                }
            }

            // Count cleavage sites covered by at least one fragment ion.
            {
                // Index 0 is not counted. The covered indices must number at least the non-fixed
                // mods plus NumBYLMin; 2 mods with NumBYLMin 3 need 5.
                int nCleavPairs = 0;

                for (int i = 1; i < seqLen; ++i)
                {
                    if (cleavPair[i])
                    {
                        ++nCleavPairs;
                    }
                }

                int MinFragmentsRequired = unfixedModsArray.Length + _processingParams.NumBYLMin;

                if (nCleavPairs < MinFragmentsRequired)
                {
                    return false;
                }
            }

            // Counts N-terminal indices per segment: segment g holds indices below mod g's
            // position and at or above the previous mod's position. The last segment takes the
            // rest and gets one extra count. Example: mods at 2 and 6 with indices 1, 4 and 8 give
            // [1, 1, 2].
            int[] aModGroupCount = new int[unfixedModsArray.Length + 1];
            {
                int pos = 0;
                for (int i = 0; i < seqLen; ++i)
                {
                    if (isAtNTerm[i])
                    {
                        for (; pos < unfixedModsArray.Length; ++pos)
                        {
                            if (i < unfixedModsArray[pos].pos)
                                break;
                        }
                        ++(aModGroupCount[pos]);
                    }
                }
                ++(aModGroupCount[unfixedModsArray.Length]);
            }

            // The same segmenting for C-terminal indices, again with one extra count in the last
            // segment.
            int[] cModGroupCount = new int[unfixedModsArray.Length + 1];
            {
                int pos = 0;
                for (int i = 0; i < seqLen; ++i)
                {
                    if (isAtCTerm[i])
                    {
                        for (; pos < unfixedModsArray.Length; ++pos)
                        {
                            if (i < unfixedModsArray[pos].pos)
                                break;
                        }
                        ++(cModGroupCount[pos]);
                    }
                }
                ++(cModGroupCount[unfixedModsArray.Length]);
            }

            // Segment lengths: the first is the first position − 1 (not below 0), each middle one
            // is the gap between consecutive positions, and the last is seqLen − last position −
            // 1. Example: seqLen 10 with mods at 2 and 6 gives [1, 4, 3].
            int[] aModGroupDist = new int[unfixedModsArray.Length + 1];

            aModGroupDist[0] = unfixedModsArray[0].pos - 1;
            if (aModGroupDist[0] < 0)
            {
                aModGroupDist[0] = 0;
            }
            for (int i = 1; i < unfixedModsArray.Length; i++) aModGroupDist[i] = unfixedModsArray[i].pos - unfixedModsArray[i - 1].pos;
            aModGroupDist[unfixedModsArray.Length] = seqLen - unfixedModsArray[unfixedModsArray.Length - 1].pos - 1;

            bool[] adjacent = new bool[unfixedModsArray.Length];

            // A mod is marked adjacent unless a neighbouring segment has no N- or C-terminal ions
            // and spans at least 2 residues.
            for (int i = 0; i < unfixedModsArray.Length; ++i)
            {
                if (aModGroupCount[i] <= 0 && cModGroupCount[i] <= 0 && aModGroupDist[i] >= 2)
                    continue;
                if (aModGroupCount[i + 1] <= 0 && cModGroupCount[i + 1] <= 0 && aModGroupDist[i + 1] >= 2)
                    continue;
                adjacent[i] = true;
            }

            // For every other mod, the ions in its two neighbouring segments must reach
            // MinRequirements. It starts at 4 and drops by one each for a segment before under 3,
            // a segment after under 3, and both together under 5.
            for (int i = 0; i < unfixedModsArray.Length; ++i)
            {
                if (adjacent[i]) continue;   // already discovered adjacent mods..

                int aBeforeMod = 0;
                int cBeforeMod = 0;

                if (i < aModGroupCount.Length)
                {
                    aBeforeMod = aModGroupCount[i] + cModGroupCount[i];
                    cBeforeMod = aModGroupDist[i];
                }

                int aAfterMod = 0;
                int cAfterMod = 0;

                if (i + 1 < aModGroupCount.Length)
                {
                    aAfterMod = aModGroupCount[i + 1] + cModGroupCount[i + 1];
                    cAfterMod = aModGroupDist[i + 1];
                }

                var MinRequirements = 4;

                if (cBeforeMod < 3)
                    --MinRequirements;

                if (cAfterMod < 3)
                    --MinRequirements;

                if (cBeforeMod + cAfterMod < 5)
                    --MinRequirements;

                // Example: 0 ions over 4 residues before and 1 ion over 3 residues after keep the
                // requirement at 4, so the match is rejected. With distances 1 and 2 it drops to
                // 1, and one ion is enough.
                if (aBeforeMod + aAfterMod < MinRequirements)
                    return false;
            }
            return true;
        }
    }
}
