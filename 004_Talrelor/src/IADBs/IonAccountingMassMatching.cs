/*
 * Flags LE precursors as possible glyco ions by matching their HE fragments against configured
 * fragment "tells". It also picks the highest-count free product ion inside a ppm window, depletes
 * duplicate peptide matches, and supplies comparers for ranking and grouping matches.
 * MarkPossibleGlycoAmrts first calls ExtendTells, which inserts tell-mass HE amrts into the child
 * lists of nearby free precursors, so the later complement checks can see them. The mass searches
 * share one pattern: binary-search the lower edge of a window in a list sorted by mass, then walk
 * forward until a mass passes the upper edge. Shared state is _heByMass, _childParents, _leIDToPC
 * and _parentChildren, and the result is the IsPossibleGlycoIon flag on each ParentChild.
 */
namespace Talrelor.IADBs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Talrelor.Utilities;

    public partial class IonAccounting
    {
        /// <summary>
        /// Sets IsPossibleGlycoIon on ParentChild records. With required tells, the first required
        /// tell seeds the search and every other required tell must have a matching child. Without
        /// required tells, each optional tell in turn is the seed and enough optional complements
        /// must follow it.
        /// </summary>
        private void MarkPossibleGlycoAmrts(GlycosylationParameters gParams)
        {
            _progReporter.ReportDescription("GlycoAmrts: MarkPossibleGlycoAmrts");
            _progReporter.ReportProgress(0f);

            // The ppm tolerance here is the product window with a multiplier of 1, so it is the
            // same as the product window.
            float massTol = _processingParams.ProdMuWindowPPM * 1;

            // Must run before matching: the complement checks below read pc.Children, which
            // ExtendTells may have grown with tell-mass HE amrts.
            ExtendTells(gParams, _heByMass);

            var requiredTells = gParams.FragmentTells.Where(tell => tell.Required).ToArray();
            var unrequiredTells = gParams.FragmentTells.Where(tell => !tell.Required).ToArray();
            var numUnrequired = unrequiredTells.Length;

            // compute minimum number of required tells
            int numRequiredFrags = gParams.MinTells - requiredTells.Length;
            // Example: MinTells 3 with one required tell needs 2 optional matches. If MinTells is
            // below the required count, the value goes negative and the optional pass below is
            // skipped by its > 0 check.
            if (requiredTells.Length == 0 && numRequiredFrags == 0 && gParams.FragmentTells.Count > 0)
                numRequiredFrags = 1; // default to 1 match if no tells specified

            if (requiredTells.Count() > 0)
            { // identify HE amrts that match an unmodified 
                // glycopeptide fragment tell and test whether
                // the parent also matches a modified tell
                var firstReqTell = requiredTells[0];

                // do a mass matching pass first to see if the amrt is
                // a possible fragment ion from a peptide
                foreach (var heAmrt in _heByMass.GetMassMatched(firstReqTell.Mass, massTol))
                {
                    // Indexed by the HE amrt's OriginalID; a null entry means this fragment has no
                    // recorded parents.
                    var potentialParents = _childParents[heAmrt.OriginalID];
                    if (potentialParents != null)
                    { // Check to see if this fragment is from a precursor of interest
                        foreach (var potentialParentAmrt in potentialParents.Parents)
                        { // potentialParentAmrt are the LE amrts that produced this fragment
                            // Indexed by LE ID; null means the parent has no ParentChild record,
                            // so it cannot be flagged.
                            var pc = _leIDToPC[potentialParentAmrt.ID];
                            if (pc != null)
                            {
                                // Set optimistically, then cleared at the first required tell
                                // (after the seed) with no child in tolerance. A parent reached
                                // through several seed amrts is re-evaluated, with the same
                                // outcome, because the test reads only pc.Children.
                                pc.IsPossibleGlycoIon = true;
                                for (int i = 1; i < requiredTells.Length; ++i)
                                { // check each modified tell to see if we have a complementary match

                                    var potentialComplements = pc.Children.GetMassMatched(requiredTells[i].Mass, massTol);
                                    if (!potentialComplements.Any())
                                    {
                                        pc.IsPossibleGlycoIon = false;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }

                // Eliminate parent/fragment complements that lack sufficient matches to optional tells,
                // if required by user parameters
                if (numRequiredFrags > 0)
                {
                    // Only parents that passed the required-tell test are checked. The inner loop
                    // stops as soon as numOptional reaches the target. Example: target 2 and
                    // optional tells A, B, C where A and C match gives 2, so the parent stays
                    // flagged.
                    var potentialParentChildren = _parentChildren.Where(pc => pc.IsPossibleGlycoIon);
                    foreach (var parentChild in potentialParentChildren)
                    {
                        var numOptional = 0;
                        for (int i = 0; i < numUnrequired && numOptional < numRequiredFrags; ++i)
                        {
                            var potentialComplements = parentChild.Children.GetMassMatched(unrequiredTells[i].Mass, massTol);
                            if (potentialComplements.Any())
                                numOptional++;
                        }

                        if (numOptional < numRequiredFrags)
                            parentChild.IsPossibleGlycoIon = false;
                    }
                }
            }

            else
            {   // no required fragment ions; this must be a glycan/glycopeptide adduct or M+H ion
                // Each optional tell takes a turn as the seed, and the seed itself counts as one
                // match. Only tells after the seed are checked for complements. Already-flagged
                // parents are skipped, but a parent rejected for one seed can still pass with a
                // later seed.
                for (int i = 0; i < numUnrequired; ++i)
                {
                    // do a mass matching pass first to see if the amrt is
                    // a possible fragment ion from a peptide
                    foreach (var heAmrt in _heByMass.GetMassMatched(unrequiredTells[i].Mass, massTol))
                    {
                        var potentialParents = _childParents[heAmrt.OriginalID];
                        if (potentialParents != null)
                        { // Check to see if this fragment is from a precursor of interest
                            foreach (var potentialParentAmrt in potentialParents.Parents)
                            { // potentialParentAmrt are the LE amrts that produced this fragment
                                var pc = _leIDToPC[potentialParentAmrt.ID];
                                if (pc != null && !pc.IsPossibleGlycoIon)
                                {
                                    pc.IsPossibleGlycoIon = true;
                                    int numMatched = 1;
                                    // Example: target 2 and tells T0, T1, T2 seeded on T1; only T2
                                    // is tested, and a T2 child makes numMatched 2. When the
                                    // target is 1 or less the loop never runs, and the parent
                                    // stays flagged.
                                    for (int j = i + 1; j < numUnrequired && numMatched < numRequiredFrags ; ++j)
                                    { // check each modified tell to see if we have a complementary match
                                        var potentialComplements = pc.Children.GetMassMatched(unrequiredTells[j].Mass, massTol);
                                        if (potentialComplements.Any())
                                            numMatched++;
                                    }
                                    if (numMatched < numRequiredFrags)
                                        pc.IsPossibleGlycoIon = false;
                                }

                            }
                        }
                    }
                }
            }

            // Progress is reported only at the start and the end, not per tell.
            _progReporter.ReportProgress(100f);
        }

        /// <summary>
        /// ExtendTells will add any children of parents which are not in the original 
        /// children lists (because they weren't over threshold).
        /// We do this to allow some quick checking of potential glyco peptides.
        /// Only free LE amrts are considered as parents.
        /// </summary>
        private void ExtendTells(GlycosylationParameters gParams, AmrtData[] heMassSorted)
        {
            // A multiplier of 1 leaves the product window unchanged.
            var massTol = _processingParams.ProdMuWindowPPM * 1; //! multiplier to add play for this operation
            // Only free LE amrts can receive extra children; they are ordered by retention time
            // for the time-range lookup by GetRTMatch.
            var freeLeByRT = _le.Where(leDE => leDE.Value.Status == AmrtData.State.Free)
                .OrderBy(leDE => leDE.Value.RetT).Select(leDE => leDE.Value).ToList();
            foreach (var tell in gParams.FragmentTells.Where(tell => tell.Extend))
            { // add he amrt to the children of free le amrts eluting nearby, if no child of that mass exists yet
                // The same window is used to pick HE candidates and to test whether a parent
                // already holds a child of this mass, so the two checks agree.
                var muWin = GetMuWindowFromPPM(tell.Mass, massTol);
                var massLow  = tell.Mass - muWin;
                var massHigh = tell.Mass + muWin;
                foreach (AmrtData heAmrt in heMassSorted.GetMassMatched(massLow, massHigh))
                {
                    // look for LE Amrts within x min of heAmrt.
                    var heMinWdith = 2.5f * Math.Max(_processingParams.ChromFWHMMin, heAmrt.Fwhm);
                    var low = heAmrt.LoRT - heMinWdith;
                    var high = heAmrt.TdRT + heMinWdith;
                    foreach (var leMatch in freeLeByRT.GetRTMatch(low, high))
                    {
                        var pc = _leIDToPC[leMatch.ID];
                        if (pc == null)
                            continue;

                        // insert heAmrt into parent child in correct location
                        var children = pc.Children;
                        // The index is the first child at or above massLow. When it is past the
                        // end or its mass exceeds massHigh, no child lies in the window. Inserting
                        // at that index keeps the children in mass order. Once one HE amrt is
                        // inserted, later ones for the same tell find it, so each parent gains at
                        // most one child per tell.
                        var mIndex = children.BinarySearchMass(0, children.Length, massLow);
                        if (mIndex >= children.Length || children[mIndex].MassCal > massHigh)
                        {
                            // The children are copied, extended and handed back through
                            // SetChildren rather than edited in place.
                            var childrenList = children.ToList();
                            childrenList.Insert(mIndex, heAmrt);
                            pc.SetChildren(childrenList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the unassigned product amrt with the highest counts that
        /// is closest to the parent of predAmrt
        /// </summary>
        /// <param name="parentChild">amrt for parent</param>
        /// <param name="prodMass">expected mass of the product amrt</param>
        /// <param name="prodMuWindowPPM">matching tolerance for the product mass in ppm</param>
        /// <returns>the matched product or null if not found</returns>
        private AmrtData MatchProduct(ParentChild parentChild, double prodMass, float prodMuWindowPPM)
        {
            // Returns unassigned amrt closest in mass to prodMass
            // Here we use a tolerance and then select the highest amrt within that tolerance, if there are any.
            var muWin = GetMuWindowFromPPM(prodMass, _processingParams.MaxMuWindowPPM);
            // The search span uses the broad MaxMuWindowPPM; each candidate is then tested below
            // against the narrower prodMuWindowPPM, which may be widened.
            var massLow = prodMass - muWin;
            var massHigh = prodMass + muWin;
            var index = parentChild.Children.BinarySearchMass(0, parentChild.Children.Length, massLow);
            float closest = -1;
            AmrtData highestCountsAmrt = null;
            for (int i = index; i < parentChild.Children.Length; i++)
            {
                var child = parentChild.Children[i];
                if (child.MassCal > massHigh) break;
                if (child.Status == AmrtData.State.Free)
                {
                    var err = Math.Abs(child.MassCal - prodMass);
                    // Example: prodMass 1000 at 10 ppm gives a range of 0.01 Da.
                    var range =  prodMass * prodMuWindowPPM / 1E6; // convert window from PPMs to Daltons
                    if (!_processingParams.ProdMuWindowPPMIsUserSet)
                    {   // The constraint window in PPM converted to a range based daltons
                        // is a constant value across the mass spectrum. We only need to adjust
                        // the window when instrument resolution limits our mass accuracy, and
                        // we only adjust for this on the low end
                        var aveRsln = child.MassCal / child.MassFwhm;
                        if (aveRsln < _processingParams.Resolution)
                            range *= _processingParams.Resolution / aveRsln;
                    }

                    if (err > range) continue;
                    // The winner is the free child with the most counts, not the one closest in
                    // mass. Starting at -1 lets any non-negative count win the first comparison.
                    if (child.Counts > closest)
                    {
                        closest = child.Counts;
                        highestCountsAmrt = child;
                    }
                }
            }
            // Null when no free child falls within its own accepted range.
            return highestCountsAmrt;
        }

        /// <summary>
        /// Falls back to searching all HE amrts when the parent's children hold no match. The
        /// fallback keeps free ones whose RetT lies inclusively in [lowRT, highRT] and takes the
        /// highest counts. This fallback applies the plain ppm window with no resolution widening.
        /// </summary>
        private AmrtData MatchProduct(ParentChild match, double prodMass, float lowRT, float highRT, float prodMuWindowPPM)
        {
            var prod = MatchProduct(match, prodMass, prodMuWindowPPM);
            if (prod != null) return prod;

            var massTol = prodMuWindowPPM;
            var muWin = GetMuWindowFromPPM(prodMass, massTol);
            var massLow = prodMass - muWin;
            var massHigh = prodMass + muWin;
            var index = this._heByMass.BinarySearchMass(0, _heByMass.Length, massLow);
            // prod is null at this point, so it stays null if no candidate passes.
            float highestCounts = -1;
            for (var i = index; i < this._heByMass.Length; i++)
            {
                var child = this._heByMass[i];
                if (child.MassCal > massHigh)
                    break;
                if (child.RetT < lowRT || child.RetT > highRT || child.Status != AmrtData.State.Free)
                    continue;

                // Beyond this point, only consider amrts in the time window.
                if (child.Counts > highestCounts)
                {
                    highestCounts = child.Counts;
                    prod = child;
                }
            }
            return prod;
        }
        // Eliminates glycopeptide/hydroxylated peptide pairs
        private void DepleteDuplicates(Dictionary<double, List<PepPrecursorProductMatch>> matchesByMass, PepPrecursorProductMatch match)
        {
            // Only matches stored under exactly the same mass key are compared.
            if (matchesByMass.TryGetValue(match.pepData.Mass, out List<PepPrecursorProductMatch> sortedPeptideMatches))
            {
                // A duplicate is another match, not the same instance, with the same protein key,
                // start, length and identical modifications in the same order.
                var duplicates = sortedPeptideMatches.Where(otherMatch => !ReferenceEquals(match, otherMatch) &&
                    otherMatch.pepData.sequence.Protein.Key == match.pepData.sequence.Protein.Key &&
                    otherMatch.pepData.sequence.Start == match.pepData.sequence.Start &&
                    otherMatch.pepData.sequence.Length == match.pepData.sequence.Length &&
                    SameMods(match.pepData.Modifications, otherMatch.pepData.Modifications));
                foreach (var duplicate in duplicates)
                {
                    // Only Free duplicates become Depleted; the match passed in and matches
                    // already in other states are untouched.
                    if (duplicate.Status == PepPrecursorProductMatch.State.Free)
                        duplicate.Status = PepPrecursorProductMatch.State.Depleted;
                }
            }
        }

        /// <summary>
        /// Compares in list order: the same count and, at each index, the same description and
        /// position. Two empty lists compare equal, and the same mods in a different order do not.
        /// </summary>
        private bool SameMods(List<Modification> reference, List<Modification> target)
        {
            if (reference.Count == target.Count)
            {
                for (int i = 0; i < target.Count; ++i)
                {
                    var refMod = reference[i];
                    var iMod = target[i];
                    if (refMod.iModDescription != iMod.iModDescription ||
                        refMod.position != iMod.position)
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Yields each element from the first index at or above massLow while MassCal stays at or
        /// below massHigh. The data must be sorted by MassCal.
        /// </summary>
        private IEnumerable<AmrtData> GetMassMatched(AmrtData[] data, int start, int length, double searchMass, float ppmTolerance)
        {
            var muWin = GetMuWindowFromPPM(searchMass, ppmTolerance);
            var massLow = searchMass - muWin;
            var massHigh = searchMass + muWin;
            var index = data.BinarySearchMass(start, length, massLow);

            for (int i = index; i < length; i++)
            {
                var child = data[i];
                if (child.MassCal > massHigh)
                    break;

                yield return child;
            }

        }

        private IEnumerable<DeltaMassPair> GetMassMatched(List<DeltaMassPair> data, double searchMass, float ppmTolerance)
        {
            var muWin = GetMuWindowFromPPM(searchMass, ppmTolerance);
            var massLow = searchMass - muWin;
            var massHigh = searchMass + muWin;
            // A probe pair holding the window's lower edge is used as the search key.
            var tmpAmrt = new AmrtData { MassCal = massLow };
            var tmpDeltaMassPair = new DeltaMassPair { DeltaMass = massLow, ParentChild = new ParentChild(tmpAmrt), HEAmrt = tmpAmrt };
            // The comparer orders by the sign of the DeltaMass difference, so data must be sorted
            // ascending by DeltaMass. A miss returns the complement of the insertion index, which
            // is undone below to get the first element above massLow.
            var index = data.BinarySearch(tmpDeltaMassPair, new Talrelor.Utilities.ListHelper.Comparison2Comparer<DeltaMassPair>((x, y) => Math.Sign(x.DeltaMass - y.DeltaMass)));
            if (index < 0)
                index = ~index;

            for (int i = index; i < data.Count; i++)
            {
                var child = data[i];
                if (child.DeltaMass > massHigh)
                    break;

                yield return child;
            }
        }

        private IEnumerable<PolySaccharide> GetMassMatched(List<PolySaccharide> data, double searchMass, double totalMass, float ppmTolerance, IComparer<PolySaccharide> comparer)
        {
            // The window width comes from totalMass but is centred on searchMass, so the ppm
            // tolerance of the whole ion is applied around a partial mass.
            var muWin = GetMuWindowFromPPM(totalMass, ppmTolerance);
            var massLow = searchMass - muWin;
            var massHigh = searchMass + muWin;

            var tempPoly = new PolySaccharide { Mass = massLow };
            // The comparer passed in must order by Mass the same way data is sorted, or the start
            // index is meaningless.
            var index = data.BinarySearch(tempPoly, comparer);
            if (index < 0)
                index = ~index;

            for (int i = index; i < data.Count; i++)
            {
                var child = data[i];
                if (child.Mass > massHigh)
                    break;

                yield return child;
            }
        }

        /// <summary>
        /// Pairs a delta mass with the parent-child record and the HE amrt it came from, so pairs
        /// can be searched by DeltaMass.
        /// </summary>
        private class DeltaMassPair
        {
            public double DeltaMass { get; set; }
            public ParentChild ParentChild { get; set; }
            public AmrtData    HEAmrt      { get; set; }
        }

        /// <summary>
        /// Orders matches by raw score ascending, with a boost for N- and O-glycopeptide matches:
        /// one scoring below the offset has the offset added. Example: offset 5 turns 3 into 8,
        /// while 6 stays 6. Ties sort the higher match-type value first, then the lower protein
        /// key.
        /// </summary>
        private class SortByRawPepScoreWithGlycoOffset : IComparer<PepPrecursorProductMatch>
        {
            private float _glycoOffset;

            public SortByRawPepScoreWithGlycoOffset(float glycoOffset)
            {
                _glycoOffset = glycoOffset;
            }

            public int Compare(PepPrecursorProductMatch x, PepPrecursorProductMatch y)
            {
                float xRawPepScore = x.statistics.rawPepScore;
                if (x.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide
                        || x.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide)
                {
                    if (xRawPepScore < _glycoOffset)
                        xRawPepScore += _glycoOffset;
                }
                float yRawPepScore = y.statistics.rawPepScore;
                if (y.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide
                        || y.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide)
                {
                    if (yRawPepScore < _glycoOffset)
                        yRawPepScore += _glycoOffset;
                }

                float diff = xRawPepScore - yRawPepScore;

                if (diff != 0)
                    return Math.Sign(diff);
                else if (x.pepMatchType != y.pepMatchType)
                    return (byte)y.pepMatchType - (byte)x.pepMatchType;
                else
                    return x.pepData.sequence.Protein.Key - y.pepData.sequence.Protein.Key;
            }
        }

        /// <summary>
        /// The same ordering as the glyco-offset comparer but on unadjusted raw scores.
        /// </summary>
        private class SortByRawPepScore : IComparer<PepPrecursorProductMatch>
        {
            public int Compare(PepPrecursorProductMatch x, PepPrecursorProductMatch y)
            {
                float diff = x.statistics.rawPepScore - y.statistics.rawPepScore;
                if (diff != 0)
                    return Math.Sign(diff);
                else if (x.pepMatchType != y.pepMatchType)
                    return (byte)y.pepMatchType - (byte)x.pepMatchType;
                else
                    return x.pepData.sequence.Protein.Key - y.pepData.sequence.Protein.Key;
            }
        }

        /// <summary>
        /// Treats two matches as buddies when they share protein, start and length and have the
        /// same match type, or both are PepFrag1 or PepFrag2. Their parents must also elute close
        /// together, and their unlabeled modifications must match.
        /// </summary>
        private class BuddyComparer : IEqualityComparer<PepPrecursorProductMatch>
        {
            private Dictionary<int, AmrtData> _le;

            private float _binFractionFWHM;
            private float _nominalChromFWHM;

            public BuddyComparer(Dictionary<int, AmrtData> le, float binfractionFWHM, float nominalChromFWHM)
            {
                _le = le;
                _binFractionFWHM = binfractionFWHM;
                _nominalChromFWHM = nominalChromFWHM;
            }

            /// <summary>
            /// Floors an amrt FWHM at the nominal chromatographic FWHM.
            /// </summary>
            private float BoundChrFwhm(float amrtFWHM)
            {
              return Math.Max(_nominalChromFWHM, amrtFWHM);
            }

            public bool Equals(PepPrecursorProductMatch x, PepPrecursorProductMatch y)
            {
                if (x.pepData.sequence.Protein.Key == y.pepData.sequence.Protein.Key
                        && x.pepData.sequence.Start == y.pepData.sequence.Start
                        && x.pepData.sequence.Length == y.pepData.sequence.Length)
                {
                    if (x.pepMatchType != y.pepMatchType)
                    {
                        // Because && binds tighter than ||, the types fail when either side is
                        // neither PepFrag1 nor PepFrag2.
                        if (x.pepMatchType != PepPrecursorProductMatch.MatchType.PepFrag1 &&
                            x.pepMatchType != PepPrecursorProductMatch.MatchType.PepFrag2 ||
                            y.pepMatchType != PepPrecursorProductMatch.MatchType.PepFrag1 &&
                            y.pepMatchType != PepPrecursorProductMatch.MatchType.PepFrag2)
                            return false;
                    }

                    var diffRt = Math.Abs(x.parentChild.Parent.RetT - y.parentChild.Parent.RetT);
                    // Example: nominal 0.2, parent FWHMs 0.15 and 0.3, and bin fraction 0.5 give a
                    // threshold of 0.15.
                    var threshold = Math.Max(_nominalChromFWHM, Math.Max(x.parentChild.Parent.Fwhm, y.parentChild.Parent.Fwhm)) * _binFractionFWHM;
                    if (diffRt > threshold)
                        return false;

                    // filter out any modifications that may exist; buddy analysis should
                    // match based on unmodified peptide sequence only
                    var xMods = x.pepData.Modifications.Where(mod => !ModificationDescription.GetMod(mod.iModDescription).IsLabeled).ToList();
                    var yMods = y.pepData.Modifications.Where(mod => !ModificationDescription.GetMod(mod.iModDescription).IsLabeled).ToList();
                    if (xMods.Count != yMods.Count)
                        return false;

                    // Each x modification needs some matching y modification under ModMatches;
                    // together with the equal counts, this accepts the same mods in any order.
                    foreach (var xMod in xMods)
                    {
                        var isMatched = false;
                        foreach (var yMod in yMods)
                        {
                            if (ModMatches(xMod, yMod))
                            {
                                isMatched = true;
                                break;
                            }
                        }
                        if (!isMatched)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Uses only start and length, which equal matches always share, so the hash agrees
            /// with Equals; matches from different proteins can collide and are separated by
            /// Equals.
            /// </summary>
            public int GetHashCode(PepPrecursorProductMatch m) { return (m.pepData.sequence.Start << 16) | m.pepData.sequence.Length; }
        }

        /// <summary>
        /// Holds per-fragment flags for b and y ions alongside model and observed weight arrays.
        /// </summary>
        private class ScoreTemp
        {
            public bool[] bFrags;
            public bool[] yFrags;
            public double[] modelWeights;
            public double[] observedWeights;
        }

        /// <summary>
        /// Treats amrts as equal by ID alone and hashes by that ID.
        /// </summary>
        private class AmrtIDComparer : IEqualityComparer<AmrtData>
        {
            public bool Equals(AmrtData x, AmrtData y)
            {
                return (x.ID == y.ID);
            }

            public int GetHashCode(AmrtData obj)
            {
                return obj.ID;
            }
        }

        /// <summary>
        /// Running totals for one protein's matches, plus the indexes of those matches.
        /// </summary>
        private class MinimumProteinStatistics
        {
            public float                sumProductIntensity;
            public uint                 numTopRankFragments;
            public uint                 numTopRankPeptides;
            public uint                 totalPeptides;
            public uint                 totalFragments;
            public List<int> matchIndexes = new List<int>();

            /// <summary>
            /// Zeroes the numeric totals; matchIndexes is left as it is.
            /// </summary>
            public void Reset()
            {
                sumProductIntensity = 0;
                numTopRankFragments = 0;
                numTopRankPeptides = 0;
                totalPeptides = 0;
                totalFragments = 0;
            }
        }
    }
}
