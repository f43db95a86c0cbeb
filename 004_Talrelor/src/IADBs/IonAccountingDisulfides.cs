/*
 * Finds pairs of cysteine-containing peptides that could be joined by a disulfide bond, and adds
 * the accepted matches to their proteins. FindDiSulfides digests each eligible protein and pairs
 * its peptides with each other and with those of later proteins. For each pair,
 * MatchDisulfidePeptide treats the partner's mass as a modification on one cysteine and scores the
 * result with MatchPeptide. MatchDisulfidePair or CreateLinkedPeptide then attach the partner
 * peptide, and PassesDiSulfideRules filters the combined match. The disulfide description's
 * MassDifference is set through GetMod for each candidate, so the order of those calls matters.
 */
using System.Collections.Generic;
using System.Linq;
using static Talrelor.IADBs.AminoAcidDB;
using System;

namespace Talrelor.IADBs
{
    public partial class IonAccounting
    {
        /// <summary>
        /// Works in three stages: digest and filter peptides per protein, score every allowed
        /// peptide pair, then keep matches whose precursor Status is still the default and append
        /// them to their protein's match list.
        /// </summary>
        private void FindDiSulfides()
        {
            _progReporter.ReportDescription("DiSulfides");
            _progReporter.ReportProgress(0);

            float prodMuWindowPPM = _processingParams.ProdMuWindowPPM * 1.0f;
            float precMuWindowPPM = _processingParams.PrecMuWindowPPM * 1.0f;

            // Creates a side-chain modification description for residue C and keeps its index in
            // _iDisulfideMod; its MassDifference is overwritten for each candidate pair further
            // down.
            _iDisulfideMod = ModificationDescription.NewModificationDescription("DiSulfide", "FALSE",
                false, false, ModificationDescription.ModPositionType.SIDE_CHAIN,
                false, "C", 0, false, false);
            ModificationDescription disulfideMod = ModificationDescription.GetMod(_iDisulfideMod);

            // Allows peptides as short as two residues for the disulfide digest. The minimum and
            // maximum lengths are reset from the processing parameters once the per-protein loop
            // ends.
            _digest.SetMinAACids(2);
            // The C entry is replaced by _unModifiedCystein for the whole search. The previous
            // entry is kept so it can be swapped back at the end.
            AminoAcid savedAA = _digest.AADB.SwapAminoAcid('C', _unModifiedCystein);

            List<PepPrecursorProductMatch> disulfideMatches = new List<PepPrecursorProductMatch>();

            int proteinCount = _sortedProts.Count;
            List<List<Pair<ProteinMatched, Digest.DigestResult>>> allPeps = new List<List<Pair<ProteinMatched,Digest.DigestResult>>>();

            int cTotalPeps = 0;

            // The key order fixes the order of allPeps, which decides which peptide of a pair is
            // visited first and the order in which matches are collected.
            IOrderedEnumerable<ProteinMatched> proteins = _sortedProts.OrderBy(prot => prot.protein.Key);    // ensure consistent matching

            _progReporter.ReportDescription("DiSulfides: Matching");
            _progReporter.ReportProgress(0);

            _progReporter.SetupProgressIteration(1.0f, proteinCount);

            foreach (ProteinMatched protein in proteins)
            {
                _progReporter.IncrementProgress();
                List<Pair<ProteinMatched, Digest.DigestResult>> proteinPeps = new List<Pair<ProteinMatched, Digest.DigestResult>>();

                // If the global settings calls for matching against reverse proteins, allow matching to reverse proteins...
                if (_processingParams.MatchPass2Randoms || protein.protein.Type == ProteinData.DBType.Regular)
                {
                    var Peps = _digest.CreateDigest(protein.protein, false).Concat(_digest.CreateDigest(protein.protein, true));
                    foreach (Digest.DigestResult pep in Peps)
                    {
                        // A peptide is kept only if _homologMatch reports it as a first match and
                        // it has at least one C, the residue the disulfide mod is placed on.
                        if (_homologMatch.IsFirstMatch(pep.Sequence) && pep.Sequence.IndexOf('C') != -1)
                        {
                            proteinPeps.Add(PairUtil.MakePair(protein, pep));
                        }
                    }
                    // Proteins with no such peptides get no entry, so allPeps indices are not
                    // protein indices.
                    if (proteinPeps.Count > 0)
                    {
                        allPeps.Add(proteinPeps);
                        cTotalPeps += proteinPeps.Count;
                    }
                }
            }

            _digest.SetMinAACids((byte)_processingParams.PepMinNumAAcids);
            _digest.SetMaxAACids((byte)_processingParams.PepMaxNumAAcids);

            List<PepPrecursorProductMatch> rawPepsmatched = new List<PepPrecursorProductMatch>();
            List<PepPrecursorProductMatch> rawPepsmatched2 = new List<PepPrecursorProductMatch>();

            // Visits each unordered pair once. In the reference protein j starts at i, so a
            // peptide is also paired with itself; in later proteins j starts at 0.
            for (int refProtIndex = 0; refProtIndex < allPeps.Count; refProtIndex++)
            {
                var proteinPeps = allPeps[refProtIndex];
                for (int i = 0; i < proteinPeps.Count; ++i)
                {
                    var refProt = proteinPeps[i].First;
                    var refPep = proteinPeps[i].Second;

                    int startJ = i;
                    // With FindInternalDiSulfides set, pairing stays inside the reference protein;
                    // otherwise every later entry of allPeps is included.
                    int maxJIndex = (_processingParams.FindInternalDiSulfides) ? refProtIndex + 1 : allPeps.Count;
                    for (int secProtIndex = refProtIndex; secProtIndex < maxJIndex; ++secProtIndex)
                    {
                        var secondProtPeps = allPeps[secProtIndex];
                        for (int j = startJ; j < secondProtPeps.Count; ++j)
                        {
                            // These are reloaded for each j because the swap below may have
                            // exchanged them in the previous iteration.
                            refProt = proteinPeps[i].First;
                            refPep = proteinPeps[i].Second;

                            var secProt = secondProtPeps[j].First;
                            var secPep = secondProtPeps[j].Second;

                            // The longer peptide becomes the reference; on equal length the
                            // original order stays.
                            if (secPep.Sequence.Length > refPep.Sequence.Length)
                            {
                                ProteinMatched tmpProt = refProt;
                                Digest.DigestResult tmpPep = refPep;

                                refProt = secProt;
                                refPep = secPep;

                                secProt = tmpProt;
                                secPep = tmpPep;
                            }

                            // The partner's neutral mass less two hydrogen atoms: MH+ minus the
                            // proton mass 1.007276466 and minus 2 × 1.0078250321 for the hydrogens
                            // lost when the S–S bond forms. Example: MH+ 1000.5 gives 1000.5 −
                            // 2.0156500642 − 1.007276466 = 997.4770734698.
                            double disulfideDeltaMass = secPep.MHPlus - 1.0078250321 - 1.0078250321 - 1.007276466;

                            rawPepsmatched.Clear();
                            Digest.DigestResult linkedRefPep;
                            // Scores the reference with the partner's mass on one of its
                            // cysteines; this call also sets the disulfide description's
                            // MassDifference to that delta.
                            MatchDisulfidePeptide(refPep, disulfideDeltaMass, _iDisulfideMod, refProt.protein, rawPepsmatched, precMuWindowPPM, prodMuWindowPPM, out linkedRefPep);

                            rawPepsmatched2.Clear();
                            // The same derivation in the other direction. After this call
                            // MassDifference holds the reference-derived delta, which
                            // MatchDisulfidePair relies on.
                            disulfideDeltaMass = refPep.MHPlus - 1.0078250321 - 1.0078250321 - 1.007276466;
                            Digest.DigestResult linkedSecPep;
                            MatchDisulfidePeptide(secPep, disulfideDeltaMass, _iDisulfideMod, secProt.protein, rawPepsmatched2, precMuWindowPPM, prodMuWindowPPM, out linkedSecPep);


                            PepPrecursorProductMatch matched = null;
                            PepPrecursorProductMatch second = null;
                            PepPrecursorProductMatch.PepDescription secondaryPep = null;

                            // If both orientations matched, MatchDisulfidePair reconciles them. If
                            // only one matched, its first result becomes the primary match and the
                            // other peptide is attached unscored through CreateLinkedPeptide. If
                            // neither matched, nothing is kept.
                            if (rawPepsmatched.Count > 0)
                            {
                                if (rawPepsmatched2.Count > 0)
                                {
                                    MatchDisulfidePair(rawPepsmatched, rawPepsmatched2, linkedRefPep, linkedSecPep, refProt, secProt, prodMuWindowPPM, ref matched, ref second, ref secondaryPep);
                                }
                                else
                                {
                                    matched = rawPepsmatched[0];
                                    CreateLinkedPeptide(secPep, secProt, _iDisulfideMod, ref secondaryPep);
                                }
                            }
                            else if (rawPepsmatched2.Count > 0)
                            {
                                matched = rawPepsmatched2[0];
                                CreateLinkedPeptide(refPep, refProt, _iDisulfideMod, ref secondaryPep);
                            }
                            else
                            {
                                matched = null;
                            }

                            // SecondaryPep is set before the rules check because
                            // PassesDiSulfideRules reads it to find the partner's link position.
                            if (matched != null)
                                matched.SecondaryPep = secondaryPep;
                            if (matched != null && PassesDiSulfideRules(matched, _iDisulfideMod))
                            {
                                matched.pepMatchType = PepPrecursorProductMatch.MatchType.DiSulfide;

                                disulfideMatches.Add(matched);
                            }
                        }
                        startJ = 0;
                    }
                }
            }

            // Sort disulfideMatches ascending by number of products present
            disulfideMatches.Sort((x, y) => x.products.Count - y.products.Count);

            // Groups the sorted matches by protein key; each list keeps the ascending
            // product-count order.
            Dictionary<int, List<PepPrecursorProductMatch>> protein2PepMatches = new Dictionary<int, List<PepPrecursorProductMatch>>();

            foreach (PepPrecursorProductMatch pppMatch in disulfideMatches)
            {
                // Matches whose precursor Status differs from default(AmrtData.State) are dropped
                // here, after all pairs have been scored.
                if (pppMatch.parentChild.Parent.Status != default(AmrtData.State))
                {
                    continue;
                }
                pppMatch.pepMatchType = PepPrecursorProductMatch.MatchType.DiSulfide;

                List<PepPrecursorProductMatch> peps;
                if (!protein2PepMatches.TryGetValue(pppMatch.pepData.sequence.Protein.Key, out peps))
                {
                    peps = new List<PepPrecursorProductMatch>();
                    protein2PepMatches.Add(pppMatch.pepData.sequence.Protein.Key, peps);
                }
                peps.Add(pppMatch);
            }

            foreach (KeyValuePair<int, List<PepPrecursorProductMatch>> kvp in protein2PepMatches)
            {
                ProteinMatched prot = _protDictionary[kvp.Key];
                prot.matches.AddRange(kvp.Value);
            }

            // Puts back the cysteine entry saved at the start.
            _digest.AADB.SwapAminoAcid('C', savedAA);

            _progReporter.ReportProgress(100);
        }

        /// <summary>
        /// Builds an unscored description of the partner from its MH+, its sequence, its fixed mods
        /// and only its first variable-mod set, then adds a disulfide mod on its first cysteine. If
        /// a second cysteine exists, that position is stored as its bitwise complement; for example
        /// index 2 becomes −3, which the rules code turns back with ~.
        /// </summary>
        private void CreateLinkedPeptide(Digest.DigestResult secPep, ProteinMatched secProtein, int iDisulfideMod, ref PepPrecursorProductMatch.PepDescription secondaryPep)
        {
            secondaryPep = new PepPrecursorProductMatch.PepDescription();
            secondaryPep.Mass = secPep.MHPlus;
            secondaryPep.sequence = secPep.Sequence;

            secondaryPep.Modifications = new List<Modification>(secPep.FixedMods);
            if (secPep.VarMods.Count > 0)
            {
                secondaryPep.Modifications.AddRange(secPep.VarMods[0]);
            }

            int iC = secPep.Sequence.IndexOf('C');
            Modification disulfideMod = new Modification();
            disulfideMod.iModDescription = iDisulfideMod;
            disulfideMod.position = iC;

            // Searches only the residues after iC; a count of Length − iC − 1 keeps the search
            // inside the sequence.
            if (secPep.Sequence.IndexOf('C', iC + 1, secPep.Sequence.Length - iC - 1) != -1)
            {
                disulfideMod.position = ~disulfideMod.position;
            }

            secondaryPep.Modifications.Add(disulfideMod);
        }

        /// <summary>
        /// If the two top matches hit the same precursor, the reference match is primary and the
        /// sec match secondary. Otherwise the side with more products keeps its top match (the
        /// reference side on ties), and the other side's linked peptide is rescored against that
        /// spectrum. In either case the secondary products are flagged IsSecondary and appended to
        /// matched.products.
        /// </summary>
        void MatchDisulfidePair(List<PepPrecursorProductMatch> refPepsMatched, List<PepPrecursorProductMatch> secPepsMatched, Digest.DigestResult refLinkedPep, Digest.DigestResult secLinkedPep, ProteinMatched refProt, ProteinMatched secProt, float prodMuWindowPPM, ref PepPrecursorProductMatch matched, ref PepPrecursorProductMatch second, ref PepPrecursorProductMatch.PepDescription secondaryPep)
        {
            if (refPepsMatched[0].parentChild.Parent.ID == secPepsMatched[0].parentChild.Parent.ID)
            {
                matched = refPepsMatched[0];
                second = secPepsMatched[0];
                secondaryPep = secPepsMatched[0].pepData;
            }
            else
            {
                Digest.DigestResult linkedPep = null;
                int linkedProteinKey = -1;

                bool swap = false;
                // In this branch no adjustment is needed, because MassDifference still holds the
                // reference-derived delta from the second MatchDisulfidePeptide call, the delta
                // secLinkedPep was built with.
                if (refPepsMatched[0].products.Count >= secPepsMatched[0].products.Count)
                {
                    matched = refPepsMatched[0];

                    linkedPep = secLinkedPep;
                    linkedProteinKey = secProt.protein.Key;
                }        
                else
                {
                    swap = true;
                    matched = secPepsMatched[0];

                    linkedPep = refLinkedPep;
                    linkedProteinKey = refProt.protein.Key;

                    ModificationDescription disulfideMod = ModificationDescription.GetMod(_iDisulfideMod);
                    // This turns MassDifference back into the delta refLinkedPep was built with.
                    // It holds refMH − 2H − p, and refLinkedPep.MHPlus is refMH + (secMH − 2H −
                    // p), so the result is secMH − 2 × 1.0078250321 − 1.007276466. Example: with
                    // secMH 1000.5 the result is 997.4770734698 for any refMH.
                    disulfideMod.MassDifference = refLinkedPep.MHPlus - (disulfideMod.MassDifference + 1.0078250321 + 1.0078250321 + 1.007276466);
                }

                // Scores every variable-mod variant of the linked peptide against
                // matched.parentChild, the spectrum already assigned to matched. second stays null
                // if linkedPep has no variants.
                PickBestSecondaryMatch(linkedPep, linkedProteinKey, matched, prodMuWindowPPM, out second);

                // Swapping back leaves the reference-side result in matched and the sec-side
                // result in second in both branches.
                if (swap)
                {
                    var tmp = matched;
                    matched = second;
                    second = tmp;
                }
            }

            if (second != null)
            {
                secondaryPep = second.pepData;

                foreach (PepPrecursorProductMatch.ProductMatch product in second.products)
                {
                    // Flags the partner's fragments so PassesDiSulfideRules measures them against
                    // the partner's link position.
                    product.fragment.IsSecondary = true;
                }

                // The combined list raises matched.products.Count, which the sort in
                // FindDiSulfides uses.
                matched.products.AddRange(second.products);
            }
        }

        /// <summary>
        /// From the possible assignments for linkedPep, this function will select the one that matches the 
        /// largest number of fragments. 
        /// </summary>
        void PickBestSecondaryMatch(Digest.DigestResult linkedPep, int linkedProteinKey, PepPrecursorProductMatch matched, float prodMuWindowPPM, out PepPrecursorProductMatch bestMatch)
        {
            // Tracks the highest product count so far, the summed Counts of the current best, and
            // whether a later candidate equalled the best in count, intensity and product IDs.
            int maxProductCount = 0;
            bool isTied = false;
            bestMatch = null;
            float highestProdInts = default(float);

            // There is one candidate per variable-mod set; with no sets the loop does nothing and
            // bestMatch stays null.
            for (int i = 0; i < linkedPep.VarMods.Count; ++i)
            {
                var modCollection = linkedPep.FixedMods.Concat(linkedPep.VarMods[i]);

                var prot = _proteins[linkedProteinKey];
                // The sequence is taken from the linked protein at the peptide's start and length.
                var pep = prot.GetPepSequence(linkedPep.Sequence.Start, linkedPep.Sequence.Length);

                // Products
                List<PepPrecursorProductMatch.ProductMatch> productMatches = new List<PepPrecursorProductMatch.ProductMatch>();

                int nBnonred, nYs, nMatches, nGpModFragments, nBYL; 
                MatchFragments(matched.parentChild, pep, modCollection, _processingParams.EnabledFragmentTypes, prodMuWindowPPM, _fragLimits, ref productMatches, out nBnonred, out nYs, out nBYL, out nGpModFragments, out nMatches);

                int productCount = productMatches.Count;

                // Candidates with fewer products than the best so far are dropped. maxProductCount
                // starts at 0, so the first candidate always enters.
                if (productCount >= maxProductCount)
                {
                    List<Modification> modifications = new List<Modification>(modCollection);
                    PepPrecursorProductMatch.PepDescription secondaryPep = new PepPrecursorProductMatch.PepDescription();
                    secondaryPep.sequence = pep;
                    secondaryPep.Mass = linkedPep.MHPlus;
                    secondaryPep.Modifications = modifications;

                    var match = new PepPrecursorProductMatch();
                    match.parentChild = matched.parentChild;
                    match.pepData = secondaryPep;
                    match.products = productMatches;

                    // A strictly higher count, or the first candidate, becomes the best and clears
                    // any tie.
                    if (productCount > maxProductCount || bestMatch == null)
                    {
                        maxProductCount = productCount;
                        bestMatch = match;

                        isTied = false;
                        highestProdInts = 0f;
                        foreach (var pp in match.products)
                            highestProdInts += pp.product.Counts;
                    }
                    else
                    {
                        // On an equal count the higher summed product Counts wins. Example: two
                        // candidates with 6 products each and sums 1200 and 1500; the second
                        // replaces the first.
                        float prodInts = 0f;
                        foreach (var pp in match.products)
                            prodInts += pp.product.Counts;

                        if (prodInts > highestProdInts)
                        {
                            bestMatch = match;

                            isTied = false;
                            highestProdInts = prodInts;
                        }
                        else if (prodInts == highestProdInts)
                        {
                            // On equal count and equal intensity, product IDs are compared in list
                            // order. If every compared pair agrees, isTied is set while bestMatch
                            // stays the earlier candidate.
                            var bestProducts = bestMatch.products.GetEnumerator();
                            var candidateProducts = match.products.GetEnumerator();

                            bool sameProductsSoFar = true;

                            while (bestProducts.MoveNext() && candidateProducts.MoveNext())
                            {
                                if (bestProducts.Current.product.ID != candidateProducts.Current.product.ID)
                                {
                                    sameProductsSoFar = false;
                                    break;
                                }
                            }

                            if (sameProductsSoFar)
                                isTied = true;
                        }
                    }

                    // productCount equals match.products.Count here and is not below the previous
                    // maximum, so the maximum stays the same or rises.
                    maxProductCount = match.products.Count;
                }
            }

            // When the winner could not be told apart from another candidate, each non-fixed mod
            // position of the winner is complemented with ~, the same encoding CreateLinkedPeptide
            // uses when a peptide has more than one cysteine.
            if (bestMatch != null && isTied)
            {
                foreach (var ptm in bestMatch.pepData.Modifications)
                {
                    var mod = ModificationDescription.GetMod(ptm.iModDescription);
                    if (mod.IsFixed == false)
                        ptm.position = ~ptm.position;
                }
            }
        }

        /// <summary>
        /// Builds a new DigestResult from refPep with MH+ raised by deltaMass and a disulfide mod
        /// added to each variable-mod variant, then scores it with MatchPeptide into
        /// rawPepsmatched. Callers get linkedPep back so PickBestSecondaryMatch can rescore the
        /// same variants. It also sets the disulfide description's MassDifference to deltaMass.
        /// </summary>
        void MatchDisulfidePeptide(Digest.DigestResult refPep, double deltaMass, int iDisulfideMod, ProteinData refProt, List<PepPrecursorProductMatch> rawPepsmatched, float precMuWindowPPM, float prodMuWindowPPM, out Digest.DigestResult linkedPep)
        {
            ModificationDescription disulfideMod = ModificationDescription.GetMod(iDisulfideMod);

            linkedPep = new Digest.DigestResult(refPep);

            linkedPep.MHPlus += deltaMass;
            disulfideMod.MassDifference = deltaMass;

            List<List<Modification>> unfixedModMatrix = new List<List<Modification>>();

            // Each existing variable-mod set is copied once per cysteine, so 2 cysteines and 3
            // sets give 6 variants. If refPep has no variable-mod sets, the list stays empty.
            for (int iCystein = refPep.Sequence.IndexOf('C'); iCystein != -1; iCystein = refPep.Sequence.IndexOf('C', iCystein + 1,
                                                                                        refPep.Sequence.Length - iCystein - 1))
            {
                Modification varMod = new Modification();
                varMod.iModDescription = iDisulfideMod;
                varMod.position = iCystein;

                foreach (List<Modification> modArray in refPep.VarMods)
                {
                    List<Modification> newModLst = new List<Modification>(modArray);
                    newModLst.Add(varMod);

                    unfixedModMatrix.Add(newModLst);
                }
            }

            linkedPep.VarMods = unfixedModMatrix;

            int iRank;
            MatchPeptide(refProt, linkedPep, rawPepsmatched, false, precMuWindowPPM, prodMuWindowPPM,
                            _processingParams.NumBYLMin,
                            _processingParams.IonLeMuMin,
                            false, false, false, null, -1.0F, 0, out iRank);
        }

        /// <summary>
        /// A match passes the general pass-2 rules first. Then, for each non-fixed mod, the
        /// fragments must include at least one ion containing the modified residue and one that
        /// does not. A match without non-fixed mods passes on the pass-2 rules alone.
        /// </summary>
        bool PassesDiSulfideRules(PepPrecursorProductMatch pppMatch, int iDisulfideMod)
        {
            float cutOff = 7.5f;     // Smaller => less noise... less matches

            if (!PassesPass2Rules(pppMatch, _processingParams.NumBYLMin, false, cutOff))
                return false;

            int seqLen = pppMatch.pepData.sequence.Length;
            foreach (Modification ptm in pppMatch.pepData.Modifications)
            {
                ModificationDescription modDesc = ModificationDescription.GetMod(ptm.iModDescription);
                if (!modDesc.IsFixed) // Don't care about fixed mods
                {
                    uint cNTerm = 0;  // N-terminal fragments including ptm
                    uint cNTermNoMod = 0;  // N-terminal fragments NOT including ptm
                    uint cCTermNoMod = 0;  // C-terminal fragments excluding ptm
                    uint cCTerm = 0;  // C-terminal fragments including ptm

                    int iPtmPos = ptm.position;
                    if (iPtmPos < 0)
                        iPtmPos = ~iPtmPos;

                    // Distances are 1-based counts from each terminus to the modified residue.
                    // Example: seqLen 10 and index 3 give nTermDist 4 and cTermDist 7; b3 lacks
                    // the mod, b4 carries it, y6 lacks it and y7 carries it.
                    int nTermDist = iPtmPos + 1;
                    int cTermDist = seqLen - iPtmPos;

                    // Only the disulfide mod of a match with a partner switches to the partner's
                    // link position, and only for fragments flagged IsSecondary.
                    bool isLinkedPeptideSearch = (pppMatch.SecondaryPep != null) && (ptm.iModDescription == iDisulfideMod);

                    int nTermDistForkedPep = nTermDist;
                    int cTermDistForkedPep = cTermDist;

                    if (isLinkedPeptideSearch)
                    {
                        // find second peptide's disulfide position
                        foreach (var secondPtm in pppMatch.SecondaryPep.Modifications)
                        {
                            if (secondPtm.iModDescription == iDisulfideMod)
                            {
                                iPtmPos = secondPtm.position;
                                if (iPtmPos < 0)
                                    iPtmPos = ~iPtmPos;
                                break;
                            }
                        }

                        nTermDistForkedPep = iPtmPos + 1;
                        cTermDistForkedPep = pppMatch.SecondaryPep.sequence.Length - iPtmPos;
                    }

                    foreach (PepPrecursorProductMatch.ProductMatch ppm in pppMatch.products)
                    {
                        int frag_pos = ppm.fragment.position;
                        // Explicitly allow termini ions
                        if (frag_pos == 1 || frag_pos == seqLen)
                        {
                            continue;
                        }

                        int ptmPos = nTermDist;             // peptide's disulfide position
                        int otherPtmPos = cTermDist;
                        // Partner fragment positions count residues of the partner sequence, so
                        // they are compared with the partner's distances.
                        if (isLinkedPeptideSearch && ppm.fragment.IsSecondary)
                        {
                            ptmPos = nTermDistForkedPep;
                            otherPtmPos = cTermDistForkedPep;
                        }

                        switch (ppm.fragment.Kind)
                        {
                            case Fragment.Type.A:
                            case Fragment.Type.B:
                            case Fragment.Type.C:
                                if (frag_pos < ptmPos)
                                    ++cNTermNoMod;
                                else
                                    ++cNTerm;
                                break;

                            case Fragment.Type.X:
                            case Fragment.Type.Y:
                            case Fragment.Type.Z:
                                if (frag_pos < otherPtmPos)
                                    ++cCTermNoMod;
                                else
                                    ++cCTerm;
                                break;
                        }
                    }

                    uint cWithPtm = cNTerm + cCTerm;
                    uint cNoPtm = cNTermNoMod + cCTermNoMod;
                    uint cTotalFragAt2xPtms = cNoPtm + cWithPtm;

                    // Rejects as soon as one mod has all of its fragments on one side of it.
                    if (cNoPtm == 0 || cWithPtm == 0 || cTotalFragAt2xPtms < 2)
                        return false;
                }
            }
            // Passed all modifications verified...
            return true;
        }
    }
}
