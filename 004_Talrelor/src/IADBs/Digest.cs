/*
 * Cuts a protein sequence into candidate peptides by residue cleavage rules, or into every window
 * of allowed length when a digestion has no cleavages, and wraps each piece as a DigestResult
 * carrying its mass and modifications. CreateDigestPairs yields (start, length) pairs. With
 * several digestions, each piece of the first is cut again by each later digestion through
 * ReDigest. CreateDigestPairsPerDigest scans residue by residue, and GetMissedCleavages or
 * GetSpecialMissedCleavages join the current piece with earlier pieces held in a save list.
 * Variable modifications must first be grouped by SetVariableMods, because GetDigestWithVarMods
 * pairs each piece with single-mod sets from GetSingleVariableMods and combined sets from
 * GetMultipleVariableMods, and it yields nothing while the groups are empty. All results come from
 * iterators, so each is computed only when the caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Talrelor.IADBs.InputParams;

namespace Talrelor.IADBs
{
    //----------------------------------------------
    public class Digest
    {
        /// <summary>
        /// Digestions in the order they are applied. The first constructor keeps the caller's list
        /// object without copying it, so the caller's DigestDescription objects are shared, and
        /// SetMinAACids and SetMaxAACids change them in place.
        /// </summary>
        private readonly List<DigestDescription> _digestions;
        /// <summary>
        /// When true, CreateDigestPairs ignores cleavage rules and enumerates every window whose
        /// length lies within the first digestion's bounds.
        /// </summary>
        private bool _isNonSpecific;
        private AminoAcidDB _aaDB = null;
        /// <summary>
        /// Upper limit on how many single modifications GetMultipleVariableMods combines. At 1 or
        /// less, GetDigestWithVarMods makes no combined results.
        /// </summary>
        private int _maxVarMods = 5;

        /// <summary>
        /// Filled by SetVariableMods. Each inner list holds modification indices with equal Type
        /// and MassDifference, and IsEnriched decides whether an index goes to this list or the
        /// next. GetDigestWithVarMods yields nothing while both lists are empty.
        /// </summary>
        List<List<int>> _equivalentEnrichedMods = new List<List<int>>();
        List<List<int>> _equivalentVarMods = new List<List<int>>();

        /// <summary>
        /// Derives the non-specific flag right away: one digestion with no cleavages makes the
        /// whole digest non-specific.
        /// </summary>
        public Digest(List<DigestDescription> digestions, AminoAcidDB aaDB)
        {
            _aaDB = aaDB;
            _digestions = digestions;
            TestForNonSpecificDigest();
        }

        /// <summary>
        /// Unlike the list constructor, this one does not inspect the cleavages.
        /// IsNonSpecificDigest stays false until MakeNonSpecific or ResetNonSpecific is called,
        /// even for a digestion with no cleavages.
        /// </summary>
        public Digest(DigestDescription digestion, AminoAcidDB aaDB)
        {

            _aaDB = aaDB;
            _digestions = new List<DigestDescription>(){digestion};
        }

        public AminoAcidDB AADB
        {
            get{ return _aaDB; }
            set { _aaDB = value; }
        }

        /// <summary>
        /// Sets the flag when at least one digestion has an empty cleavage list. With an empty
        /// _digestions list the flag ends false.
        /// </summary>
        private void TestForNonSpecificDigest()
        {
            _isNonSpecific = false;
            foreach (DigestDescription digestion in _digestions)
            {
                if (digestion.Cleavages.Count == 0)
                {
                    _isNonSpecific = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Forces window enumeration whatever the cleavages are. The flag stays set until
        /// ResetNonSpecific recomputes it.
        /// </summary>
        public void MakeNonSpecific()
        {
            _isNonSpecific = true;
        }

        public void ResetNonSpecific()
        {
            //This will reset the nonspecific flag to what the cleavages of the digestions imply
            TestForNonSpecificDigest();
        }

        public bool IsNonSpecificDigest
        {
            get{ return _isNonSpecific; }
        }

        public int MaxVarMods
        {
            get { return _maxVarMods; }
            set { _maxVarMods = value; }
        }

        /// <summary>
        /// Writes the same lower bound into every digestion. The non-specific path reads only
        /// _digestions[0]'s bounds, while the cleavage path reads each digestion's own.
        /// </summary>
        public void SetMinAACids(byte minAA)
        {
            foreach (DigestDescription digestion in _digestions)
            {
                digestion.minAAcids = minAA;
            }
        }

        /// <summary>
        /// Works like SetMinAACids for the upper bound. A maximum below the minimum makes every
        /// length check fail, so no piece or join is produced.
        /// </summary>
        public void SetMaxAACids(byte maxAA)
        {
            foreach (DigestDescription digestion in _digestions)
            {
                digestion.maxAAcids = maxAA;
            }
        }

        //-----------------------------------------
        public class DigestResult
        {
            /// <summary>
            /// pepPair is read as (start, length), the same order the next constructor takes, and
            /// every constructor ends in Initialize.
            /// </summary>
            public DigestResult(
                ProteinData protein,
                Pair<int, int> pepPair,
                AminoAcidDB aaDB,
                List<List<Modification>> varMods)
            {
                Initialize(protein.GetPepSequence(pepPair.First, pepPair.Second), aaDB, varMods);
            }

            public DigestResult(
                ProteinData protein,
                int start,
                int length,
                AminoAcidDB aaDB,
                List<List<Modification>> varMods)
            {
                Initialize(protein.GetPepSequence(start, length), aaDB, varMods);
            }

            public DigestResult(
                ProteinData.SubSequence subSequence,
                AminoAcidDB aaDB,
                List<List<Modification>> varMods)
            {
                Initialize(subSequence, aaDB, varMods);
            }

            /// <summary>
            /// Only varMods[0] adds to MHPlus and sets the enrichment flags; later sets are stored
            /// in VarMods but not weighed. Example: base mass m and varMods = [[e, v]], with e
            /// enriched and v not, gives MHPlus = m + Δe + Δv, EnrichedOnly false and
            /// AtLeastOneEnriched true. With varMods empty, both flags keep their default false.
            /// With varMods = [[]], as CreateDigest passes, EnrichedOnly becomes true and
            /// AtLeastOneEnriched false.
            /// </summary>
            private void Initialize(
                ProteinData.SubSequence subsequence,
                AminoAcidDB aaDB,
                List<List<Modification>> varMods)
            {
                Sequence = subsequence;
                VarMods = varMods;
                // Base mass and fixed modifications both come from this Peptide built on aaDB, so
                // a different table changes both.
                Peptide peptide = new Peptide(Sequence, aaDB, false);
                double mass = peptide.Mass;

                if (varMods.Count > 0)
                {
                    EnrichedOnly = true;
                    AtLeastOneEnriched = false;
                    foreach (Modification mod in varMods[0])
                    {
                        ModificationDescription modDesc =
                            ModificationDescription.GetMod(mod.iModDescription);
                        mass += modDesc.MassDifference;
                        if (!modDesc.IsEnriched) EnrichedOnly = false;
                        else AtLeastOneEnriched = true;
                    }
                }
                MHPlus = mass;
                FixedMods = peptide.Modifications;
            }

            /// <summary>
            /// Recomputes MHPlus, FixedMods and the enrichment flags for the stored Sequence and
            /// VarMods against another amino-acid table, by the same steps as Initialize. When
            /// VarMods is empty, the enrichment flags keep their current values.
            /// </summary>
            public void LabeledDB(AminoAcidDB aaDB)
            {
                Peptide peptide = new Peptide(Sequence, aaDB, false);
                double mass = peptide.Mass;

                if (VarMods.Count > 0)
                {
                    EnrichedOnly = true;
                    AtLeastOneEnriched = false;
                    foreach (Modification mod in VarMods[0])
                    {
                        ModificationDescription modDesc =
                            ModificationDescription.GetMod(mod.iModDescription);
                        mass += modDesc.MassDifference;
                        if (!modDesc.IsEnriched) EnrichedOnly = false;
                        else AtLeastOneEnriched = true;
                    }
                }
                MHPlus = mass;
                FixedMods = peptide.Modifications;
            }

            /// <summary>
            /// Gives the copy its own FixedMods list and its own outer and inner VarMods lists, so
            /// adding or removing entries on the copy leaves the source's lists untouched. Sequence
            /// is assigned as it stands.
            /// </summary>
            public DigestResult(DigestResult src)
            {
                EnrichedOnly = src.EnrichedOnly;
                AtLeastOneEnriched = src.AtLeastOneEnriched;
                Sequence = src.Sequence;
                MHPlus = src.MHPlus;
                FixedMods = new List<Modification>(src.FixedMods);
                VarMods = new List<List<Modification>>();
                foreach (List<Modification> vm in src.VarMods)
                {
                    List<Modification> newVms = new List<Modification>(vm);
                    VarMods.Add(newVms);
                }
            }

            public bool EnrichedOnly
            {
                get;
                set;
            }

            public bool AtLeastOneEnriched
            {
                get;
                set;
            }

            public ProteinData.SubSequence Sequence
            {
                get;
                set;
            }

            public double MHPlus
            {
                get;
                set;
            }

            public List<Modification> FixedMods
            {
                get;
                set;
            }

            public List<List<Modification>> VarMods
            {
                get;
                set;
            }
        }
        //------------------------

        #region Digestion

        public IEnumerable<DigestResult> CreateEnrichedDigest(
            ProteinData protein, bool performMissedCleavages)
        {
            // Plain pieces come first, each with one empty mod set. The second loop runs the
            // digest again through GetDigestWithVarMods.
            foreach (DigestResult res in CreateDigest(protein, performMissedCleavages))
            {
                yield return res;
            }
            //then return the varmodded results that carry at least one enriched mod

            foreach (DigestResult res in GetDigestWithVarMods(protein, performMissedCleavages))
            {
                // AtLeastOneEnriched reflects only VarMods[0]. A combined result whose first set
                // has no enriched mod is dropped even if a later set has one.
                if (res.AtLeastOneEnriched) yield return res;
            }
        }

        public IEnumerable<DigestResult> CreateDigest(
            ProteinData protein, bool performMissedCleavages)
        {
            // One varMods list holding a single empty set is shared by every result of this call,
            // so all their VarMods point to the same list object. Through Initialize, this makes
            // EnrichedOnly true and AtLeastOneEnriched false for plain pieces.
            List<List<Modification>> varMods = new List<List<Modification>>();
            varMods.Add(new List<Modification>());

            foreach (Pair<int, int> pepPair in
                    CreateDigestPairs(protein, performMissedCleavages))
            {
                yield return new DigestResult(protein, pepPair, _aaDB, varMods);
            }
        }

        private IEnumerable<Pair<int, int>> CreateDigestPairs(
            ProteinData protein, bool performMissedCleavages)
        {
            if (this.IsNonSpecificDigest) //If no cleavages are defined
            {
                int proteinSequenceLength = protein.Sequence.Length;

                // In non-specific mode a missed-cleavage pass has nothing to add, because the
                // plain pass already lists every window within the bounds.
                if (performMissedCleavages)
                {
                    yield break;
                }
                else
                {
                    //Enumerate every fragment whose length lies between the minimum and maximum
                    int fragLengthLB = (int)_digestions[0].minAAcids;
                    // Only the first digestion's bounds are used here, even when several
                    // digestions are configured.
                    int fragLengthUB = (int)_digestions[0].maxAAcids;

                    if (proteinSequenceLength < fragLengthLB)
                    {
                        yield break;
                    }

                    // Windows come out ordered by start, then by increasing length. Example,
                    // protein length 10 with bounds 6 to 8: start 0 gives lengths 6, 7 and 8;
                    // start 3 gives 6 and 7, since 3 + 8 exceeds 10; start 4 gives only 6; start 5
                    // is past 10 − 6, so the outer loop ends.
                    for (int subSequenceStart = 0; subSequenceStart <=
                        proteinSequenceLength - fragLengthLB; subSequenceStart++)
                    {
                        int subSequenceLength;
                        for (subSequenceLength = fragLengthLB; subSequenceLength <=
                            fragLengthUB && subSequenceStart + subSequenceLength <=
                            proteinSequenceLength; subSequenceLength++)
                        {
                            //Stop extending this fragment once an unknown residue is reached
                            if (Enumerable.Range(subSequenceStart, subSequenceLength).Any(
                                k => DBConstants.IndexOfAA(protein.Sequence[k]) == -1))
                            {
                                // Lengths only grow, so once a window covers an unknown residue,
                                // every longer window from this start covers it too. The range
                                // check rescans the whole window at each length.
                                break;
                            }

                            yield return PairUtil.MakePair(
                                subSequenceStart, subSequenceLength);
                        }
                    }
                }
            }
            else
            {
                // The whole protein as a subsequence. Pieces of it are cut out with GetSubSequence
                // for redigestion.
                ProteinData.SubSequence sequence = new ProteinData.SubSequence(protein);

                //if we have one digest then we do not need to make list of list

                if (_digestions.Count == 1)
                {
                    foreach (Pair<int, int> item in
                        CreateDigestPairsPerDigest(sequence, _digestions[0],
                        performMissedCleavages))
                        yield return item;
                }
                else
                {
                    // Every digestion runs on the whole protein, and each piece from the first
                    // digestion also goes to ReDigest, starting at the second digestion. Example
                    // with digestions A, B and C: each piece of A is followed by B's pieces of it,
                    // each of those by C's pieces of it; afterwards come B's and C's pieces of the
                    // whole protein, which are not redigested.
                    int iDigestion = 0;
                    foreach (DigestDescription digestion in _digestions)
                    {
                        foreach (Pair<int, int> pair in
                        CreateDigestPairsPerDigest(
                            sequence, digestion, performMissedCleavages))
                        {
                            yield return pair;

                            //only the pieces of the first digestion are redigested
                            if (iDigestion != 0) continue;

                            foreach (Pair<int, int> subPair in
                                ReDigest(sequence.GetSubSequence(pair.First, pair.Second),
                                iDigestion + 1, performMissedCleavages))
                            {
                                yield return subPair;
                            }
                        }
                        iDigestion++;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first: each piece is yielded before the pieces the next digestion cuts from it.
        /// Recursion stops at the last digestion, so its depth is bounded by the number of
        /// digestions.
        /// </summary>
        private IEnumerable<Pair<int, int>> ReDigest(ProteinData.SubSequence sequence,
            int iDigestion, bool performMissedCleavages)
        {
            //This is to redigest a sequence
            DigestDescription digestion = _digestions[iDigestion];
            foreach (Pair<int, int> pointPair in
            CreateDigestPairsPerDigest(sequence, digestion, performMissedCleavages))
            {
                yield return pointPair;
                if (iDigestion >= _digestions.Count - 1) //redigest stops at the last digestion
                    continue;
                foreach (Pair<int, int> pairPoints in
                ReDigest(sequence.GetSubSequence(
                    pointPair.First, pointPair.Second), iDigestion + 1, performMissedCleavages))
                {
                    yield return pairPoints;
                }
            }
        }

        /// <summary>
        /// Scans the subsequence once. At each residue it cuts at the first matching, non-excluded
        /// rule, and the last residue always closes the current piece. A piece's start is reported
        /// as start + sequence.Start, shifted by the subsequence's own start.
        /// </summary>
        private IEnumerable<Pair<int, int>> CreateDigestPairsPerDigest(
            ProteinData.SubSequence sequence, DigestDescription digestion, bool performMissedCleavages)
        {
            int length = sequence.Length;

            // A subsequence shorter than the minimum cannot hold any piece or join within bounds,
            // so the scan is skipped.
            if (length < digestion.minAAcids)
            {
                yield break;
            }

            // Pieces cut since the last unknown residue or clear. The join helpers read it newest
            // first and may trim or clear it, and the cutting branch appends each new piece only
            // after they have run.
            LinkedList<Pair<int, int>> peptideSaveList = new LinkedList<Pair<int, int>>();
            // prevResidue holds the residue before the current one. It starts as '\0', so a
            // C-terminal-side exclusion can never match at the first residue.
            char noResidue = '\0';
            char prevResidue = noResidue;
            int start = 0;
            for (int i = 0; i < length; ++i)
            {
                char current = sequence[i];
                if (DBConstants.IndexOfAA(current) == -1)
                {
                    // An unknown residue ends the stretch: the next piece starts after it, and the
                    // saved pieces are dropped, so no piece or join spans it.
                    start = i + 1;
                    peptideSaveList.Clear();
                }
                else
                {
                    char nextResidue = noResidue;
                    // Cleavage rules are tried only before the last residue; at the last residue
                    // the else branch ends the piece.
                    if (i < length - 1)
                    {
                        nextResidue = sequence[i + 1];
                        foreach (CleavageDescription cleavage in digestion.Cleavages)
                        {
                            // Rules are tried in order and the first one that matches and is not
                            // excluded wins; the break at the end leaves the rule loop.
                            if (current != cleavage.CleaveAAcid.AAcid)
                                continue;
                            bool isExcluded = false;
                            foreach (InputParams.AAcidPosition ex in cleavage.ExcludeAAcids)
                            {
                                // A CTERM-side exclusion is compared with the residue before the
                                // cut residue, any other side with the residue after it. Example
                                // with the rules from CreateTrypsin: in ...KP..., the K is
                                // followed by P, the NTERM-side exclusion matches nextResidue, and
                                // no cut is made.
                                if (ex.Side == InputParams.AAcidPosition.TermSide.CTERM)
                                {
                                    if (ex.AAcid == prevResidue)
                                    {
                                        isExcluded = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (ex.AAcid == nextResidue)
                                    {
                                        isExcluded = true;
                                        break;
                                    }
                                }
                            }
                            if (isExcluded)
                                continue;
                            int end;
                            // An NTERM-side rule cuts before the residue, ending the piece at i −
                            // 1 so the next piece starts with this residue. A CTERM-side rule cuts
                            // after it. Example: start 0 and a C-terminal K at i = 4 give piece
                            // length 5, and the next piece starts at 5.
                            if (cleavage.CleaveAAcid.Side == InputParams.AAcidPosition.TermSide.NTERM)
                            {
                                if (i == 0)
                                    continue; //no clavage for NTERM if first AA
                                else
                                    end = i - 1;
                            }
                            else//CTERM
                            {
                                end = i;
                            }
                            int length2 = end - start + 1;
                            Pair<int, int> nextPep = PairUtil.MakePair(start + sequence.Start, length2);

                            // Without missed cleavages the piece itself is yielded when in bounds.
                            // With them, only joins with saved pieces come out here, and the piece
                            // alone is not yielded.
                            if (!performMissedCleavages)
                            {
                                if (!(length2 < digestion.minAAcids || length2 > digestion.maxAAcids))
                                {
                                    //yield this base digestion list.
                                    yield return nextPep;

                                    //Also offer the first peptide without the protein's leading methionine
                                    if (start == 0 && sequence.Start == 0 && sequence[0] == 'M' &&
                                        length2 > digestion.minAAcids)
                                    {
                                        // Only the first piece of a subsequence at offset 0
                                        // qualifies. Requiring length2 > minAAcids keeps the
                                        // shortened piece at or above the minimum. Example: bounds
                                        // 6 to 60 and a first piece of M plus six residues, length
                                        // 7, give (0, 7) and (1, 6).
                                        yield return PairUtil.MakePair(start + 1 + sequence.Start, length2 - 1);
                                    }
                                }

                                // IsTrypsin digests get extra joins around K/R and D/E pieces even
                                // in the plain pass.
                                if (digestion.IsTrypsin)
                                {
                                    foreach (Pair<int, int> specialCleavage in
                                                GetSpecialMissedCleavages(sequence, nextPep,
                                                peptideSaveList, digestion))
                                    {
                                        yield return specialCleavage;
                                    }
                                }
                            }
                            else //performMissedCleavages...
                            {
                                foreach (Pair<int, int> outPep in
                                    GetMissedCleavages(sequence, nextPep, peptideSaveList, digestion))
                                {
                                    yield return outPep;
                                }
                            }

                            // The piece is saved only after the join helpers ran, so they saw
                            // earlier pieces only; start then moves past the cut.
                            peptideSaveList.AddLast(nextPep);
                            start = end + 1;
                            break;
                        }
                    }
                    else
                    {
                        //Last residue at the end of the sequence
                        int end2 = i;
                        // The final piece runs from start to the last residue. It is not added to
                        // peptideSaveList, since nothing follows it.
                        int length3 = end2 - start + 1;
                        Pair<int, int> nextPep2 = PairUtil.MakePair(start + sequence.Start, length3);

                        if (!performMissedCleavages)
                        {
                            if (!(length3 < digestion.minAAcids || length3 > digestion.maxAAcids))
                            {
                                yield return nextPep2;
                            }

                            if (digestion.IsTrypsin)
                            {
                                foreach (Pair<int, int> pair in
                                    GetSpecialMissedCleavages(sequence, nextPep2, peptideSaveList, digestion))
                                {
                                    yield return pair;
                                }
                            }
                        }
                        else
                        {
                            foreach (Pair<int, int> outPep2 in
                                GetMissedCleavages(
                                    sequence, nextPep2, peptideSaveList, digestion))
                            {
                                yield return outPep2;
                            }
                        }
                        start = end2 + 1;
                    }
                    // Updated only for known residues, for the CTERM-side exclusion check at the
                    // next residue.
                    prevResidue = current;
                }
            }
        }

        private IEnumerable<Pair<int, int>> GetMissedCleavages(
            ProteinData.SubSequence proteinSequence, Pair<int, int> nextPep,
            LinkedList<Pair<int, int>> peptideSaveList, DigestDescription digestion)
        {
            //peptideSaveList is the list of Missed Cleavages, and nextPep is the start and
            //Length using the protein as the basis (so it is the in-protein reference.)
            if (digestion.missedCleavages != 0) //This means that we have Missed Cleavages
            {
                // Joins the current piece with one, two and more saved pieces before it, newest
                // first, adding their lengths. A join is yielded when the number of cuts bridged
                // stays within missedCleavages and the total length is in bounds. For trypsin, a
                // join is also kept only when prevOne, the first residue of the piece just after
                // the bridged cut, is not D or E. Example: limit 2, saved (0,4) and (4,5), nextPep
                // (9,3) give lengths 8 then 12, so (4,8) and (0,12).
                int nextCount = nextPep.Second;
                int numMissedCleavages = 1;
                // nextPep.First already includes sequence.Start, so the residue is read from the
                // whole protein's sequence.
                char prevOne = proteinSequence.Protein.Sequence[nextPep.First];
                foreach (Pair<int, int> prev in peptideSaveList.Reverse())
                {
                    //so for VK, we will have nextPep as K, prev as V. So nextCount will be 2. numMissed will be 1. 
                    nextCount += prev.Second;

                    if (numMissedCleavages <= digestion.missedCleavages &&
                        (!digestion.IsTrypsin ||
                        ((prevOne == 'K' || prevOne == 'R') && numMissedCleavages > 1) ||
                        (prevOne != 'D' && prevOne != 'E')) &&
                        (nextCount >= digestion.minAAcids && nextCount <= digestion.maxAAcids))
                    {
                        yield return PairUtil.MakePair(prev.First, nextCount);
                    }
                    //So, if our mC <= to digestion constraints, and 
                    //if we're not doing Tryp OR (if it is K/R and mC > 1 OR E/D doesn't appear) 
                    //and if the peptide fits our size constraints,
                    //then yield this missed Cleavage peptide.
                    prevOne = proteinSequence.Protein.Sequence[prev.First];
                    numMissedCleavages++;
                }
                //keep only the most recent pieces
                while (peptideSaveList.Count >= digestion.missedCleavages)
                {
                    // Trims the list to missedCleavages − 1 pieces, so it holds at most
                    // missedCleavages once the caller appends the current piece. Example: limit 2
                    // with three saved keeps only the newest.
                    peptideSaveList.RemoveFirst();
                }
            }
        }

        private IEnumerable<Pair<int, int>> GetSpecialMissedCleavages(
            ProteinData.SubSequence proteinSequence, Pair<int, int> nextPep,
            LinkedList<Pair<int, int>> peptideSaveList, DigestDescription digestion)
        {
            // Decides on the first residue of the current piece, read from the whole protein. A
            // piece starting with K or R is joined with the newest saved piece only; one starting
            // with D or E is joined with a run of saved pieces; any other start clears the list so
            // no later join reaches past it. Example: saved (5, 3) and a current piece (8, 1)
            // starting with K give (5, 4) if in bounds.
            char lastResidue = proteinSequence.Protein.Sequence[nextPep.First];
            if (lastResidue == 'K' || lastResidue == 'R')
            {
                if (peptideSaveList.Count > 0)
                {
                    Pair<int, int> prev = peptideSaveList.Last();
                    int totalWithMC = prev.Second + nextPep.Second;
                    if (totalWithMC >= digestion.minAAcids && totalWithMC <= digestion.maxAAcids)
                    {
                        //This one is Pair of < First of "ML" as stored in the peptideSaveList, ML+R which is the totalWithMC>
                        yield return
                            PairUtil.MakePair(prev.First, totalWithMC);
                    }
                }
                // Clearing after a K/R piece means a later join can reach back only to this piece,
                // which the caller appends next.
                peptideSaveList.Clear();
            }
            else if (lastResidue == 'D' || lastResidue == 'E')
            {
                // Walks back newest first, adding lengths and yielding each join in bounds. After
                // each step it reads the first residue of the piece just added and goes further
                // back only while that residue is also D or E. The list is left as it is.
                int next = nextPep.Second;
                foreach (Pair<int, int> prev in peptideSaveList.Reverse())
                {
                    next += prev.Second;
                    if (!(next < digestion.minAAcids || next > digestion.maxAAcids))
                    {
                        yield return PairUtil.MakePair(prev.First, next);
                    }
                    lastResidue = proteinSequence.Protein.Sequence[prev.First];
                    if ((lastResidue != 'D') && (lastResidue != 'E'))
                        break;
                }
            }
            else
            {
                peptideSaveList.Clear();
            }
        }
        #endregion Digestion

        #region DigestVariableMod
        /// <summary>
        /// Overwrites the given description in place: bounds 6 to 60, no missed cleavages, and
        /// C-terminal-side rules for K and R. Both rules share one exclusion object for P on the
        /// NTERM side. CreateDigestPairsPerDigest compares that exclusion with the residue after
        /// the cut, so K or R followed by P is not cut.
        /// </summary>
        public static void CreateTrypsin(DigestDescription digestion)
        {
            digestion.Name = "Trypsin";
            digestion.minAAcids = 6;
            digestion.maxAAcids = 60;
            digestion.missedCleavages = 0;

            digestion.Cleavages.Clear();
            CleavageDescription cleavage = new CleavageDescription();
            cleavage.CleaveAAcid = new InputParams.AAcidPosition
            {
                Side = InputParams.AAcidPosition.TermSide.CTERM,
                AAcid = 'K'
            };
            cleavage.ExcludeAAcids.Clear();
            InputParams.AAcidPosition excludeProline = new InputParams.AAcidPosition
            {
                Side = InputParams.AAcidPosition.TermSide.NTERM,
                AAcid = 'P'
            };
            cleavage.ExcludeAAcids.Add(excludeProline);
            digestion.Cleavages.Add(cleavage);
            CleavageDescription cleavage2 = new CleavageDescription();
            cleavage2.CleaveAAcid = new InputParams.AAcidPosition
            {
                Side = InputParams.AAcidPosition.TermSide.CTERM,
                AAcid = 'R'
            };
            cleavage2.ExcludeAAcids.Clear();
            cleavage2.ExcludeAAcids.Add(excludeProline);
            digestion.Cleavages.Add(cleavage2);
        }

        public IEnumerable<DigestResult> CreateVariableDigest(
            ProteinData protein, bool cleavages)
        {
                // The bool is forwarded as the missed-cleavage flag of CreateDigestPairs.
                foreach (DigestResult dResult in GetDigestWithVarMods(protein, cleavages))
                {
                    yield return dResult;
                }
        }

        private IEnumerable<DigestResult> GetDigestWithVarMods(
            ProteinData protein, bool cleavages)
        {
            // For each piece, it first yields one result per enriched group and then one per
            // non-enriched group that has an applicable mod, and then the combined results. A
            // single-group result holds one one-mod set per candidate placement. Group members
            // share MassDifference, so MHPlus, taken from VarMods[0], is the same whichever
            // placement comes first.
            foreach (Pair<int, int> pepPair in
                                CreateDigestPairs(protein, cleavages))
            {
                //Remember that there are two separate streams: enriched and varmod
                //Singles:
                List<List<Modification>> singleModPositions =
                    new List<List<Modification>>();

                // singleModPositions collects each non-empty group's candidate list, enriched
                // groups first, as input for the combinations below.
                foreach (List<int> enrichedKey in _equivalentEnrichedMods)
                {
                    List<Modification> enrichedVarMods =
                        GetSingleVariableMods(protein, pepPair, enrichedKey)
                            .ToList();
                    if (enrichedVarMods.Count > 0)
                    {
                        singleModPositions.Add(enrichedVarMods);
                    }

                    List<List<Modification>> eList = new List<List<Modification>>();
                    foreach (Modification mod in enrichedVarMods)
                    {
                        eList.Add(new List<Modification>() { mod });
                    } //makes a list of list of modifications

                    if (eList.Count > 0)
                    {
                        yield return
                            new DigestResult(protein, pepPair, _aaDB, eList);
                    }


                }

                foreach (List<int> varModKey in _equivalentVarMods)
                {
                    List<Modification> varMods =
                        GetSingleVariableMods(protein, pepPair, varModKey)
                            .ToList();
                    if (varMods.Count > 0)
                    {
                        singleModPositions.Add(varMods);
                    }
                    
                    List<List<Modification>> vList =
                        new List<List<Modification>>();
                    foreach (Modification mod in varMods)
                    {
                        vList.Add(new List<Modification>() { mod });
                    } //makes a list of list of modifications

                    if (vList.Count > 0)
                    {
                        yield return
                            new DigestResult(protein, pepPair, _aaDB, vList);
                    }
                }

                //Doubles and triples: enriched + varmod

            
                if (_maxVarMods > 1 && singleModPositions.Count > 0)
                {
                    // Each yielded value is every mod list sharing one coefficient, and it becomes
                    // one DigestResult whose MHPlus comes from its first list only.
                    foreach (
                        List<List<Modification>> modificationsForVarModsIndex in
                            GetMultipleVariableMods(singleModPositions))
                    {
                        if (modificationsForVarModsIndex.Count > 0)
                        {
                            var res = new DigestResult(protein, pepPair,
                                _aaDB, modificationsForVarModsIndex);
                            yield return res;
                        }
                    }
                }
                   
            }
        }

        private IEnumerable<List<List<Modification>>> GetMultipleVariableMods(
            List<List<Modification>> singleModPositions)
        {
            // Flattens every candidate into (group index, index within group). Example: groups of
            // sizes 2 and 1 give (0,0), (0,1) and (1,0).
            var realPositions = new List<Tuple<int, int>>(singleModPositions.Count);
            for (int i = 0; i < singleModPositions.Count; i++)
                for (int j = 0; j < singleModPositions[i].Count; j++)
                    realPositions.Add(new Tuple<int, int>(i, j));

            // Never tries more mods than there are candidates. With _maxVarMods at 5 and three
            // candidates, passes run for 2 and 3.
            int maxNumberOfVarMods = Math.Min(realPositions.Count, _maxVarMods);

            //One pass for each number of combined mods, from two up to the maximum
            for (int numberOfVarMods = 2; numberOfVarMods <= maxNumberOfVarMods; numberOfVarMods++)
            {
                // Group g gets the cost 1 + g·(k + 1) for k mods, so a selection's coefficient is
                // k + (k + 1) times the sum of its group indices. Example: k = 2 gives costs 1, 4
                // and 7; one mod from group 0 and one from group 1 give 5, two from group 0 give
                // 2.
                int numPathsMultiplier = numberOfVarMods + 1;
                int pathCounter = 1;

                List<int> pathCostList = new List<int>();
                pathCostList.Add(1);
                for (int realPositionsIndex = 1;
                    realPositionsIndex < singleModPositions.Count; realPositionsIndex++)
                {
                    pathCounter += numPathsMultiplier;
                    pathCostList.Add(pathCounter);
                }

                var trialMods =
                    new Combinations<Tuple<int, int>>(realPositions,
                                                      numberOfVarMods, false);

                var combinations =
                    new Dictionary<int, List<List<Modification>>>();

                // Each selection of k positions from Combinations becomes a mod list filed under
                // its coefficient. A fresh dictionary per k keeps passes apart, and passes run in
                // increasing k.
                foreach (var trial in trialMods)
                {
                    var trialPositions = trial.ToList();
                    int coefficient = 0;
                    List<Modification> modList =
                        new List<Modification>(numberOfVarMods);

                    foreach (var trialTuple in trialPositions)
                    {
                        coefficient += pathCostList[trialTuple.Item1];
                        modList.Add(
                            singleModPositions[trialTuple.Item1][trialTuple.Item2]);
                    }

                    if (!combinations.ContainsKey(coefficient))
                    {
                        combinations[coefficient] =
                            new List<List<Modification>>();
                    }

                    combinations[coefficient].Add(modList);
                }

                foreach (List<List<Modification>> modSets in combinations.Values)
                {
                    yield return modSets;
                }
            }
        }

        private IEnumerable<Modification> GetSingleVariableMods(ProteinData protein,
            Pair<int, int> pepPair, List<int> mods)
        {
            //Given a List of mods (eg 140, 141) check whether they are consistent with the peptide sequence; yield return those that are.
            int endPoint = pepPair.First + pepPair.Second - 1;

            // endPoint is the protein index of the peptide's last residue, so (10, 5) gives 14.
            // Each mod of the group is checked in turn: a yield break ends the whole group, not
            // only this mod, while continue moves on to the next mod.
            foreach (int modIndex in mods)
            {
                ModificationDescription mod =
                    ModificationDescription.GetMod(modIndex);

                switch (mod.Type)
                {
                    // A protein N-terminal mod needs the peptide to start at 0. The integer cast
                    // truncates, so any mass difference from 42.0 to just under 43.0 also allows a
                    // start at 1.
                    case ModificationDescription.ModPositionType.PROTEIN_NTERM:
                        //a protein N-terminal mod of nominal mass 42 may also sit at position 1
                        if (pepPair.First != 0 && !(pepPair.First == 1 && (int)mod.MassDifference == 42))
                        {
                            yield break;
                        }
                        break;

                    case ModificationDescription.ModPositionType.PROTEIN_CTERM:
                        // A protein C-terminal mod needs the peptide to end at the protein's last
                        // residue.
                        if (!(endPoint == protein.Sequence.Length - 1))
                        {
                            yield break;
                        }
                        break;
                }
                // For residue-specific mods, a terminal residue that does not match ends the
                // group, while a side-chain mod with no site in the peptide is skipped.
                if (!mod.AppliesToAll)
                {
                    switch (mod.Type)
                    {
                        case ModificationDescription.ModPositionType.N_TERM:
                        case ModificationDescription.ModPositionType.PROTEIN_NTERM:
                            if (!mod.ModAminoAcidSearcher.Contains(
                                protein.Sequence[pepPair.First]))
                            {
                                yield break;
                            }
                            break;
                        case ModificationDescription.ModPositionType.C_TERM:
                        case ModificationDescription.ModPositionType.PROTEIN_CTERM:
                            if (!mod.ModAminoAcidSearcher.Contains(
                                protein.Sequence[endPoint]))
                            {
                                yield break;
                            }
                            break;

                        case ModificationDescription.ModPositionType.SIDE_CHAIN:
                            if (mod.ModAminoAcidSearcher.IndexOfAny(protein.Sequence,
                                pepPair.First, pepPair.Second) == -1) continue;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Terminal mods give one placement, at position 0 or at the peptide's last
                    // position, relative to the peptide start. Side-chain mods go on to the site
                    // search.
                    switch (mod.Type)
                    {
                        case ModificationDescription.ModPositionType.N_TERM:
                        case ModificationDescription.ModPositionType.PROTEIN_NTERM:
                            if (!mod.ModAminoAcidSearcher.Contains(
                                protein.Sequence[pepPair.First]))
                            {
                                continue;
                            }
                            yield return
                                new Modification
                                {
                                    iModDescription = modIndex,
                                    position = 0
                                };
                            continue;

                        case ModificationDescription.ModPositionType.C_TERM:
                        case ModificationDescription.ModPositionType.PROTEIN_CTERM:
                            if (!mod.ModAminoAcidSearcher.Contains(
                                protein.Sequence[endPoint]))
                            {
                                continue;
                            }
                            yield return
                                new Modification
                                {
                                    iModDescription = modIndex,
                                    position = pepPair.Second - 1
                                };
                            continue;

                        case ModificationDescription.ModPositionType.SIDE_CHAIN:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Each search resumes after the previous hit, with its count reduced so the
                    // window still ends at the peptide's last residue. Example: peptide (10, 5)
                    // covers 10 to 14; a hit at 12 gives position 2, and the next search covers 13
                    // and 14 with count 5 − 2 − 1 = 2.
                    for (int i = mod.ModAminoAcidSearcher.IndexOfAny(
                            protein.Sequence, pepPair.First, pepPair.Second);
                        i != -1; i = mod.ModAminoAcidSearcher.IndexOfAny(
                            protein.Sequence, i + 1, pepPair.Second - (i - pepPair.First) - 1))
                    {
                        int relativePosition = i - pepPair.First;
                        if (relativePosition > endPoint)
                        {
                            break;
                        }
                        yield return new Modification
                        {
                            iModDescription = modIndex,
                            position = relativePosition
                        };

                        if (relativePosition == endPoint)
                            break;
                    }
                }
                else
                {
                    // A mod that applies to all residues is placed once, without a residue check:
                    // at the last position for C-terminal types, otherwise at position 0.
                    int position = 0;
                    if (mod.Type == ModificationDescription.ModPositionType.C_TERM ||
                        mod.Type == ModificationDescription.ModPositionType.PROTEIN_CTERM)
                    {
                        position = pepPair.Second - 1;
                    }
                    yield return new Modification
                    {
                        iModDescription = modIndex,
                        position = position
                    };
                }

            }
        }

        #endregion DigestVariableMod

        public void SetVariableMods(List<int> varMods)
        {
            //Group equivalent modifications (same position type and mass difference), e.g. 140 and 141
            this._equivalentVarMods.Clear();
            // Rebuilds both group lists from scratch, so each call replaces the previous setup. It
            // has to run before a variable-mod digest for that digest to yield anything.
            this._equivalentEnrichedMods.Clear();

            foreach (int index in varMods)
            {
                ModificationDescription mod = ModificationDescription.GetMod(index);
                List<int> findKey = null;

                List<List<int>> lstEquivIndex;
                if (mod.IsEnriched)
                {
                    lstEquivIndex = this._equivalentEnrichedMods;
                }
                else
                {
                    lstEquivIndex = this._equivalentVarMods;
                }

                // A mod is compared with each group's first member only, with exact equality on
                // MassDifference. Groups are created only when nothing matches, so at most one
                // group can match. A repeated index is appended to its group again.
                foreach (List<int> key in lstEquivIndex)
                {
                    if (key.Count > 0)
                    {
                        ModificationDescription modKey =
                            ModificationDescription.GetMod(key[0]);
                        if (mod.Type == modKey.Type &&
                            mod.MassDifference == modKey.MassDifference)
                        {
                            findKey = key;
                        }
                    }
                }

                if (findKey != null)
                {
                    findKey.Add(index);
                }
                else
                {
                    // Enriched and non-enriched mods never share a group, even when type and mass
                    // are equal.
                    if (mod.IsEnriched)
                    {
                        this._equivalentEnrichedMods
                            .Add(new List<int>() { index });
                    }
                    else
                    {
                        this._equivalentVarMods
                            .Add(new List<int>() { index });
                    }
                }
            }
        }
    }
}
