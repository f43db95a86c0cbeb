using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Timers;

using Talrelor.Processing.Math.Models;
using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Isotope3D
{
    partial class Deisotope3D
    {
        /// <summary>
        /// Selects from the isotope fragments in the given list those that are
        /// likely to be part of a true mono-isotopic isotope string: there must either be a gap (of at least one
        /// C13) between the M0 ion and the rest of the isotopes, or there must be a long enough sequence
        /// of isotopes starting with M0 to consititue at least five or so signficant isotopes (dictated by
        /// our isotope ratio threshold). In the former case, isoLst is ignored and an artificial list is
        /// synthesized from the fiducial isotope itself (its M-1 isotope from the m/z point our of MS^)
        /// plus the candidate NextIsotope list from the above algorithm).
        /// </summary>
        /// <returns> IEnumerable<IsotopeString></returns>
        private IEnumerable<IsotopeString> GetIsoChains(bool bA0Established, IsotopeString isotopeString, float maxIntensity, int zNum)
        {
            Isotope fidIso = isotopeString.FiducialIsotope;
            List<List<IonData>> isoChains = new List<List<IonData>>();
            Isotope pureMIso = isotopeString.FiducialIsotope;
            if (pureMIso.PrevIsotope != null)
                pureMIso = pureMIso.PrevIsotope;
            int fidIsoIndex = pureMIso.IsotopeIndex;
            if (fidIso.PrevIsotope != null)
                isoChains.Add(new List<IonData>() { fidIso.PrevIsotope.Ion });
            IIsotopePattern isoPattern = _isoPattern.Value;
            int numIsotopes = isoPattern.Count;
            //now search for valid neighbors (M-i and M+j) for our fiducial isotope.
            int numValidIsotopes = 1;
            // If we haven't yet established ourselves as A0 (monoisotopic isotope string), then we need to search backwards and forwards
            // as far as the isotope pattern allows in hopes of bumping into A0 backwards.
            // Otherwise, we simply build forwards until we've hit M+(numIsotopes - 1).
            if (!bA0Established || fidIso.IsotopeIndex > 0)
            {
                if (fidIso.PrevIsotope != null)
                {
                    bool bSearchBackwards = true;
                    int isoIndex;
                    // Starts at -2 because the M-1 ion is already taken from fidIso.PrevIsotope;
                    // the search stops at the first offset with no match or after numIsotopes - 1
                    // steps back.
                    for (isoIndex = -2; bSearchBackwards && isoIndex > -numIsotopes; isoIndex--)
                    {
                        // Once A0 is established, no candidate may sit below index 0 relative to
                        // it.
                        if (bA0Established && (fidIso.IsotopeIndex + isoIndex) < 0)
                            break;
                        List<IonData> candIons = FindMatch(isotopeString.m_zFid, isotopeString.RetTime, isotopeString.FwhmMax, isotopeString.Mobility, isotopeString.MobilityFWHM, false, zNum, isoIndex).ToList();
                        bSearchBackwards = (candIons.Count > 0);
                        if (bSearchBackwards)
                        {
                            fidIsoIndex = fidIso.IsotopeIndex + isoIndex;
                            isoChains.Add(candIons);
                            // Counts the combinations produced later; a value of 1 means every
                            // backward slot holds exactly one ion, so there is nothing to trim.
                            numValidIsotopes *= candIons.Count;
                        }
                    }
                    // LOOK FOR BAD RESULTS HERE - TRIM BAD RESULTS (isotopes with weights that aren't within acceptable ratios)
                    if ((numValidIsotopes > 1) && !bA0Established)
                    {
                        bool bFoundGood = false;
                        int modelIndex = isoChains.Count - 1;
                        for (; modelIndex >= 0; modelIndex--)
                        {
                            int currentIonIndex = (modelIndex + 1); // M+1 is at isoChains[0], M+2 at isoChains[1].
                            float refProp = (float)isoPattern.ModelIsotopeRatio(currentIonIndex, 0);
                            float testerHigh = refProp * _params.upperC13_C12RatioFactor;
                            float testerLow = refProp / _params.lowerC13_C12RatioFactor;
                            List<IonData> isoMCandidates = isoChains[modelIndex];
                            int candidateIndex = 0;
                            while (candidateIndex < isoMCandidates.Count)
                            {
                                IonData candIon = isoMCandidates[candidateIndex];
                                // The ratio is fiducial over candidate, so it is compared with
                                // ModelIsotopeRatio(current index, 0), which relates M+current to
                                // M+0.
                                float prop = fidIso.Ion.Counts / candIon.Counts;
                                if (prop < testerLow || prop > testerHigh)
                                {
                                    isoMCandidates.RemoveAt(candidateIndex);
                                }
                                else
                                {
                                    bFoundGood = true;
                                    candidateIndex++;
                                }
                            }
                            if (bFoundGood)
                                break;   // We want to throw away only bogus stuff closest to M+0.
                        }
                        if (bFoundGood)
                        {
                            // Keep candidates from M-2 down through the first slot with a
                            // ratio-consistent ion; slots further back than that are dropped.
                            isoChains = isoChains.Take(modelIndex + 1).ToList();
                        }
                        else
                        {
                            // No backward slot had a plausible ion, so the whole backward chain is
                            // discarded, the M-1 entry included.
                            isoChains.Clear();
                        }
                    }
                }
            }
            // Backward slots were collected nearest-first (M-1, M-2, ...); reversing puts the
            // lowest isotope first so the chain runs in ascending m/z before the fiducial is
            // appended.
            isoChains.Reverse();
            isoChains.Add(new List<IonData>() { fidIso.Ion });
            if (fidIso.NextIsotope != null)
            {
                isoChains.Add(new List<IonData>() { fidIso.NextIsotope.Ion });
                bool bSearchForwards = true;
                for (int isoIndex = 2; bSearchForwards && isoIndex < numIsotopes; isoIndex++)
                {
                    List<IonData> candIons = FindMatch(isotopeString.m_zFid, isotopeString.RetTime, isotopeString.FwhmMax, isotopeString.Mobility, isotopeString.MobilityFWHM, false, zNum, isoIndex).ToList();
                    bSearchForwards = (candIons.Count > 0);
                    if (bSearchForwards)
                    {
                        isoChains.Add(candIons);
                    }
                }
            }
            // Each combination takes one ion per slot, so the number of strings yielded is the
            // product of the slot sizes; with three slots of 2, 3 and 1 ions that is 6 strings.
            foreach (List<IonData> isoChain in ListHelper.GenerateCombinations<IonData>(isoChains))
            {
                // Combined fiducial and A0-relative iso synthesized strings.
                int isoIndex = 0;
                // When A0 is known, indices start from the lowest index reached in the backward
                // search; otherwise they start at 0 and are renumbered by the caller.
                if (bA0Established)
                    isoIndex = fidIsoIndex;
                // The false flag is passed to the copy constructor; the chain links are rebuilt
                // below from this combination's ions.
                IsotopeString combinedIsoString = new IsotopeString(isotopeString, false);
                Isotope prevIso = null;
                foreach (IonData ion in isoChain)
                {
                    Isotope curIso = new Isotope(combinedIsoString, ion, isoIndex++);
                    // The fiducial is matched by ion ID, because each combination builds new
                    // Isotope objects around the same ions.
                    if (ion.IonID == fidIso.Ion.IonID)
                    {
                        combinedIsoString.FiducialIsotope = curIso;
                    }
                    if (prevIso != null)
                        prevIso.NextIsotope = curIso;
                    else
                        combinedIsoString.FirstIsotope = curIso;
                    curIso.PrevIsotope = prevIso;
                    prevIso = curIso;

                }
                yield return combinedIsoString;
            }
        }

        /// <summary>
        /// Takes the input isotope strings, verifies that they are consistent with our chemical formula modeling for
        /// isotopic distributions of peptides, and extends them as necessary to reach the A + 0 isotope of the peptide
        /// (the mono-isotopic peak.  The results are returned to the caller.
        /// </summary>
        /// <param name="isotopeString"> The parent isotope string list.
        /// <param name="maxIntensity"> The maximum intensity of all isotopes in the list.
        /// <param name="zNum"> The z-state of the isotope list.
        /// <returns> IEnumerable<IsotopeString> </returns>
        private IEnumerable<IsotopeString> ExtendAndValidateIsotopeStrings(bool bA0Established, IsotopeString isotopeString, float maxIntensity, int zNum)
        {
            bool bFidIsoEstablished = bA0Established;
            var isoChains = GetIsoChains(bFidIsoEstablished, isotopeString, maxIntensity, zNum);
            IsotopeString validatedIsoString = null;
            IIsotopePattern isoPattern = _isoPattern.Value;

            foreach (var isoChain in isoChains)
            {
                // Validate iso chain against our modeled distribution, and expand it out as needed.  This can be done to find A0
                // if we've found a chain that actually represents A1+ or above.
                bA0Established = bFidIsoEstablished;

                Isotope fidIso = isoChain.FiducialIsotope;
                Isotope firstIso = isoChain.FirstIsotope;
                int fidIsoIndex = fidIso.IsotopeIndex;
                int finalIsoIndex = 0;

                if (!bA0Established)             // Short cut for A0 - we are already verifed, so the next code isn't needed!
                {
                    // This next section attempts to relocate A0...
                    fidIsoIndex = fidIso.IsotopeIndex - firstIso.IsotopeIndex;
                    // At most shifts 0 and 1 are tried, meaning the first ion is taken as A0 or as
                    // A1, and never beyond the model's fiducial isotope index.
                    int maxAllowedIndex = System.Math.Min(1, isoPattern.ModelFiducialIonIsotope());
                    int shifter = 0;
                    while (!bA0Established && shifter <= maxAllowedIndex)
                    {
                        firstIso = isoChain.FirstIsotope;
                        fidIsoIndex = fidIso.IsotopeIndex - firstIso.IsotopeIndex + shifter;

                        // Each first-ion candidate is walked up toward the fiducial; fidIsoIndex
                        // falls by one per step so it stays the fiducial's offset from the current
                        // candidate.
                        while (!bA0Established && firstIso != fidIso)
                        {
                            // Is this pairwise ratio (M+fidIsoIndex vs. candidateA0) corrrect?
                            float prop = (float)isoPattern.ModelIsotopeRatio(fidIsoIndex, shifter);
                            float eprop = (float)(fidIso.Ion.Counts / firstIso.Ion.Counts);
                            float testerHigh = prop * _params.upperC13_C12RatioFactor;
                            float testerLow = prop / _params.lowerC13_C12RatioFactor;

                            if (eprop >= testerLow && eprop <= testerHigh)
                            {
                                // Check each of the ratios between the intermediate isotopes from A0+shifter up to M+fidIsoIndex - we want to verify that none of the intermediate steps is out of bounds
                                bool bLargerBottom = false;
                                Isotope curIso = firstIso;

                                for (int isoIndex = shifter; isoIndex < fidIsoIndex; isoIndex++)
                                {
                                    if (curIso.NextIsotope != null)
                                    {
                                        prop = (float)isoPattern.ModelPairIsotopeRatio(isoIndex);
                                        eprop = (float)(curIso.NextIsotope.Ion.Counts / curIso.Ion.Counts);
                                        float testerHighPair = prop * _params.upperC13_C12RatioFactor;
                                        float testerLowPair = prop / _params.lowerC13_C12RatioFactor;
                                        if (eprop < testerLowPair || eprop > testerHighPair)
                                        {
                                            bLargerBottom = true;
                                            break;
                                        }
                                        prop = (float)isoPattern.ModelIsotopeRatio(fidIsoIndex, isoIndex);
                                        eprop = (float)(fidIso.Ion.Counts / curIso.Ion.Counts);
                                        float testerHighFid = prop * _params.upperC13_C12RatioFactor;
                                        float testerLowFid = prop / _params.lowerC13_C12RatioFactor;
                                        if (eprop < testerLowFid || eprop > testerHighFid)
                                        {
                                            bLargerBottom = true;
                                            break;
                                        }
                                        curIso = curIso.NextIsotope;
                                    }
                                }
                                if (!bLargerBottom)
                                {
                                    bA0Established = true;
                                    break;
                                }
                            }
                            firstIso = firstIso.NextIsotope;
                            // For example, if the fiducial is 3 above the first ion, after one
                            // step it is 2 above the next candidate.
                            fidIsoIndex--;            // when looking from the A0 up to M+fidIsoIndex, the given isotope has been bumped up
                        }
                        if (!bA0Established)
                        {
                            // When no earlier ion fits, the fiducial itself is tested as the base
                            // by comparing it with its successor.
                            firstIso = fidIso;
                            if (firstIso.NextIsotope != null)
                            {
                                // Relative to A0, M+1 is always the next ion...
                                float prop = (float)isoPattern.ModelIsotopeRatio(shifter + 1, shifter);
                                float eprop = firstIso.NextIsotope.Ion.Counts / firstIso.Ion.Counts;

                                float testerHigh = prop * _params.upperC13_C12RatioFactor;
                                float testerLow = prop / _params.lowerC13_C12RatioFactor;
                                if (eprop >= testerLow && eprop <= testerHigh)
                                {
                                    bA0Established = true;
                                    break;
                                }
                            }
                        }
                        if (!bA0Established)
                            shifter++;
                    }
                    // No shift produced a match, so indices are assigned from 0 starting at
                    // whatever firstIso was left at.
                    if (!bA0Established)
                        shifter = 0;

                    // Run up the isotopes (beginning with A0) to calculate new isotope indices based on the final value for fidIsoIndex as determined above...
                    int curArrayIndex = shifter;
                    Isotope indexIso = firstIso;
                    while (indexIso != null)
                    {
                        indexIso.IsotopeIndex = curArrayIndex;
                        finalIsoIndex = curArrayIndex;
                        indexIso = indexIso.NextIsotope;
                        curArrayIndex++;
                    }
                }
                else
                {
                    // The established path counts back from the fiducial to the head of the chain
                    // and then renumbers the chain in order.
                    int curArrayIndex = fidIsoIndex;
                    Isotope curIso = isoChain.FiducialIsotope;
                    while (curIso.PrevIsotope != null)
                    {
                        curIso = curIso.PrevIsotope;
                        curArrayIndex--;
                    }
                    while (curIso != null)
                    {
                        curIso.IsotopeIndex = curArrayIndex;
                        finalIsoIndex = curArrayIndex;
                        curIso = curIso.NextIsotope;
                        curArrayIndex++;
                    }
                }


                // OKAY, we've (hopefully) found A0, (had it all along) or we've restored to M+xxx showing overwhelming evidence that we can't find A0...
                firstIso.PrevIsotope = null;
                isoChain.FirstIsotope = firstIso;
                // Recalculate props and other values...

                CalcAverageValues(isoChain, firstIso, firstIso.NextIsotope);

                // Chains with no A0 established are dropped here, though their averages have
                // already been recalculated.
                if (!bA0Established)
                    continue;

                // We really need to trim the tail here - look for bogus after A0 ones!
                // of the form (i^prop_nj_nj-1)*i_nj < i_nj-1, if we find one, nuke all of the following ions.
                Isotope nukeStart = firstIso;
                bool bWeNuked = false;
                // Tail trim: a bad ratio below the fiducial moves the start past that ion, and a
                // bad ratio at or above it cuts the chain there.
                for (Isotope curIso = firstIso; curIso != null; curIso = curIso.NextIsotope)
                {
                    if (curIso.NextIsotope != null)
                    {
                        float prop = (float)isoPattern.ModelPairIsotopeRatio(curIso.IsotopeIndex);
                        float testerHigh = prop * _params.upperC13_C12RatioFactor;
                        float testerLow = prop / _params.lowerC13_C12RatioFactor;
                        float eprop = (float)(curIso.NextIsotope.Ion.Counts / curIso.Ion.Counts);
                        if (eprop < testerLow || eprop > testerHigh)
                        {
                            // Failures before the fiducial only advance nukeStart; after such a
                            // failure, later checks for this chain may still cut the tail.
                            if (curIso.IsotopeIndex < fidIsoIndex)
                            {
                                bA0Established = false;
                                nukeStart = curIso.NextIsotope;
                            } else {
                                bWeNuked = true;
                                curIso.NextIsotope = null;  // We hit something after M+fidIsoIndex that's degenrate, so shut this puppy down.
                                break;
                            }
                        }
                        // Perform the same test for the Fid Iso
                        prop = (float)isoPattern.ModelIsotopeRatio(fidIsoIndex, curIso.IsotopeIndex);
                        testerHigh = prop * _params.upperC13_C12RatioFactor;
                        testerLow = prop / _params.lowerC13_C12RatioFactor;
                        eprop = (float)(fidIso.Ion.Counts / curIso.Ion.Counts);
                        if (eprop < testerLow || eprop > testerHigh)
                        {
                            if (curIso.IsotopeIndex < fidIsoIndex)
                            {
                                bA0Established = false;
                                nukeStart = curIso.NextIsotope;
                            }
                            else {
                                bWeNuked = true;
                                curIso.NextIsotope = null;  // We hit something after M+fidIsoIndex that's degenrate, so shut this puppy down.
                                break;
                            }
                        }
                    }
                }

                // Averages are recalculated only when the head or the tail actually changed.
                if (nukeStart != firstIso)
                {
                    firstIso = nukeStart;
                    firstIso.PrevIsotope = null;
                    isoChain.FirstIsotope = firstIso;
                    CalcAverageValues(isoChain, firstIso, firstIso.NextIsotope);
                }
                else if (bWeNuked)
                    CalcAverageValues(isoChain, firstIso, firstIso.NextIsotope);

                float curMax = 0;
                int numIsotopes = 0;
                for (Isotope curIso = firstIso; curIso != null; curIso = curIso.NextIsotope)
                {
                    numIsotopes++;
                    finalIsoIndex = curIso.IsotopeIndex;
                    if (curIso.Ion.Counts > curMax)
                        curMax = curIso.Ion.Counts;
                }
                isoChain.NumIsotopes = numIsotopes;
                // Ensure we have at least two isotopes for this to be a valid chain - we'll trim some more later, but for now
                // this'll ensure that we pass our candidates on to our trimmer, below.
                bool ACertain = (finalIsoIndex >= isoPattern.ModelFiducialIonIsotope());
                bool bKillThisChain = false;
                if ((zNum == 1 || ACertain) && numIsotopes >= 2)
                {
                    // Check for degenerate A0 chains that consist of a single monoisotopic only, or that appear off in the end of the chain.
                    if (firstIso.IsotopeIndex == 0 && bA0Established && curMax > maxIntensity)
                        bKillThisChain = true;

                    // Only consecutive duplicates are caught, because each chain is compared with
                    // the previously accepted one, never with all earlier ones.
                    if (validatedIsoString != null && validatedIsoString.NumIsotopes == isoChain.NumIsotopes)
                    {
                        // Check for identical ion IDs
                        bool bSame = true;
                        Isotope isoA = validatedIsoString.FirstIsotope;
                        Isotope isoB = isoChain.FirstIsotope;
                        while (isoA != null && bSame)
                        {
                            bSame = (isoA.Ion.IonID == isoB.Ion.IonID);
                            isoA = isoA.NextIsotope;
                            isoB = isoB.NextIsotope;
                        }
                        // Because this continue skips the assignment below, the earlier chain
                        // remains the reference for the next comparison.
                        if (bSame)           // Already have one, so skip this one and continue on through the validatedIsoStrings
                            continue;
                    }
                    if (!bKillThisChain)
                        yield return isoChain;
                    validatedIsoString = isoChain;
                }
            }
        }



        /// <summary>
        /// Selects from the IsotopeStrings the best fit for isotopic distributions of peptides
        /// in relation to our chemical formula modeling, and reports the results back to the caller,
        /// one by one.
        /// </summary>
        /// <param name="fidIsoString"> The parent isotope string list.
        /// <param name="maxIntensity"> The maximum intensity of all isotopes in the list.
        /// <param name="zNum"> The z-state of the isotope list.
        /// <returns> IEnumerable<IsotopeString> </returns>
        private IEnumerable<IsotopeString> DeIsotope(IsotopeString fidIsoString, float maxIntensity, int zNum)
        {
            double newFidMZ = MHPlusToMz(fidIsoString.MHPlus, zNum, fidIsoString.FiducialIsotope.IsotopeIndex);
            // The search is for ions at the fiducial's A0 m/z (offset 0) that are weaker than
            // maxIntensity.
            var candIons = from ions in FindMatch(newFidMZ, fidIsoString.RetTime, fidIsoString.FwhmMax, fidIsoString.Mobility, fidIsoString.MobilityFWHM, true, zNum, 0) where ions.Counts < maxIntensity select ions;
            foreach (IonData cIon in candIons)
            {
                foreach (IsotopeString newIso in CreateIsotopeString(fidIsoString, cIon, maxIntensity, zNum))
                {
                    // A string whose first isotope is not index 0 is kept only if it agrees with
                    // the parent string about the missing isotope.
                    if (newIso.FirstIsotope.IsotopeIndex != 0)
                    {
                        if (!ConsistentMissingIso(fidIsoString, newIso))
                            continue;
                        // We missed this one on our search backward, but we know it does belong to the string (assuming that it ties out o.k. with this loop), insert
                        // it, as well as the ions leading up to it and recalculate the various display values.
                        int shifter = fidIsoString.FiducialIsotope.IsotopeIndex - newIso.FiducialIsotope.IsotopeIndex;
                        Isotope curIso = newIso.FiducialIsotope;
                        while (curIso.PrevIsotope != null)
                            curIso = curIso.PrevIsotope;
                        newIso.FirstIsotope = curIso;
                        while (curIso != null)
                        {
                            curIso.IsotopeIndex += shifter;
                            // Isotopes pushed below index 0 by the shift are unlinked, and the
                            // first isotope moves forward past each one.
                            if (curIso.IsotopeIndex < 0)
                            {
                                if (curIso.NextIsotope != null)
                                    curIso.NextIsotope.PrevIsotope = null;
                                newIso.FirstIsotope = curIso.NextIsotope;
                            }
                            curIso = curIso.NextIsotope;
                        }
                        yield return newIso;
                    }
                    else
                    {
                        yield return newIso;
                    }
                }
            }
        }


    }

}
