/*
 * Groups detected ions into peptide candidates. CreateCluster takes a fiducial ion, builds isotope
 * strings for it at one charge, extends each accepted string to neighbouring charges, and hands
 * every distinct charge chain to AddRawPeptide. Helper methods compute a string's summary values
 * as intensity-weighted means of its isotopes' retention time, mobility and MH+, with
 * inverse-variance errors. ConsistentMissingIso tests whether a string that starts above isotope 0
 * has a lower isotope ion that matches the modelled isotope ratio. Many short methods only forward
 * to other members of this partial class, and tolerances come from the shared _params,
 * _peakWidthMapper and _mobPWMapper. Deplete runs over the collected peptides in sorted order and
 * merges peptides produced by depletion back into the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Talrelor.Processing.Math.Models;
using Talrelor.Utilities;
using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;

namespace Talrelor.Processing.Math.Isotope3D
{
    partial class Deisotope3D
    {
        /// <summary>
        /// Builds every charge chain that can be anchored on fiducialIon at charge zNum, reaching
        /// down toward charge 1 and up to maxZ, and appends the distinct chains to peptides through
        /// AddRawPeptide.
        /// </summary>
        private void CreateCluster(Peptide3Dv2.IonData fiducialIon, int zNum, int maxZ, List<Peptide3Dv2.Peptide> peptides)
        {
            var fStrings = new List<Peptide3Dv2.IsotopeString>();
            var peptideIsoStrings = new List<Peptide3Dv2.IsotopeString>();

            // With no fiducial string given, the ion's own counts are passed as the maximum
            // intensity for the string search.
            foreach (var isotopeString in CreateIsotopeString(null, fiducialIon, fiducialIon.Counts, zNum))
            {
                // A candidate needs at least two isotopes. If its lowest isotope is not index 0,
                // it is kept only when ConsistentMissingIso finds a lower isotope ion that fits
                // the modelled ratio.
                if (isotopeString.NumIsotopes >= 2 && (isotopeString.FirstIsotope.IsotopeIndex == 0 || ConsistentMissingIso(null, isotopeString)))
                    fStrings.Add(isotopeString);
            }

            // Duplicates are removed according to IsotopeString.Compare so that each distinct
            // fiducial string seeds only one set of chains.
            fStrings.InPlaceUnique(Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString.Compare);

            foreach (var fiducialIString in fStrings)
            {
                // unmerged holds one list of candidate strings per charge, and its first entry
                // contains only the fiducial string.
                var unmerged = new List<List<Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString>>();
                unmerged.Add(new List<Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString>() { fiducialIString });
                // Walks down one charge at a time and stops at the first charge with no
                // candidates, so every list in unmerged belongs to a run of adjacent charges.
                for (int z = zNum - 1; z > 0; z--)
                {
                    List<Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString> strs = null;
                    foreach (var iString in CreateOtherCharge(fiducialIString, fiducialIon.Counts, z))
                    {
                        // strs is created only when a candidate arrives, so a null strs means this
                        // charge yielded nothing.
                        if (strs == null)
                            strs = new List<Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString>();
                        strs.Add(iString);
                    }
                    if (strs == null)
                        break;
                    strs.InPlaceUnique(Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString.Compare);
                    unmerged.Add(strs);
                }
                // After the downward walk the lists run from zNum to the lowest charge. Reversing
                // puts them in ascending charge order before higher charges are appended. For zNum
                // 3 with matches at 2 and 1, the order [3,2,1] becomes [1,2,3], and charges 4 and
                // 5 then follow.
                unmerged.Reverse();
                // Same stopping rule going upward. When zNum is already at or above maxZ, this
                // loop does not run.
                for (int z = zNum + 1; z <= maxZ; z++)
                {
                    List<Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString> strs = null;
                    foreach (var iString in CreateOtherCharge(fiducialIString, fiducialIon.Counts, z))
                    {
                        if (strs == null)
                            strs = new List<Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString>();
                        strs.Add(iString);
                    }
                    if (strs == null)
                        break;
                    strs.InPlaceUnique(Talrelor.Processing.Math.Isotope3D.Peptide3Dv2.IsotopeString.Compare);
                    unmerged.Add(strs);
                }

                // Each combination from ListHelper.GenerateCombinations is treated as an ordered
                // chain of strings, from low charge to high.
                foreach (var strCluster in ListHelper.GenerateCombinations(unmerged))
                {
                    Peptide3Dv2.IsotopeString first = null;
                    Peptide3Dv2.IsotopeString prev = null;

                    foreach (var t in strCluster)
                    {
                        // Each element is wrapped in a new IsotopeString before linking. The
                        // PrevCharge and NextCharge links are therefore set on these wrappers, not
                        // on the candidate t, which can appear in several combinations.
                        Peptide3Dv2.IsotopeString curIso = new Peptide3Dv2.IsotopeString(t, false);
                        // The fiducial string is found by reference, so its wrapper becomes the
                        // element that represents the whole chain.
                        if (object.ReferenceEquals(t, fiducialIString))
                            first = curIso;
                        if (prev != null)
                            prev.NextCharge = curIso;
                        curIso.PrevCharge = prev;
                        prev = curIso;
                    }

                    // Chains that lack the fiducial string's wrapper are not collected.
                    if (first != null)
                        peptideIsoStrings.Add(first);
                }
            }

            // Orders chains for duplicate removal. Nulls sort last, and other chains sort by
            // ascending MHPlus. For equal MHPlus, the chain with more lower-charge links comes
            // first, then the strings are compared pairwise along NextCharge, and finally the
            // longer chain comes first.
            Comparison<Peptide3Dv2.IsotopeString> ptSortComparisonIS = delegate(Peptide3Dv2.IsotopeString left, Peptide3Dv2.IsotopeString right)
            {
                if (left == null)
                {
                    if (right == null)
                    {
                        return 0;
                    }

                    return 1;
                }

                if (right == null)
                    return -1;

                // Only an exactly equal MHPlus falls through to the chain comparison. Any nonzero
                // difference returns its sign, for example -0.002 gives -1.
                var meanDiff = left.MHPlus - right.MHPlus;

                if (meanDiff == 0)
                {
                    var leftIso = left;
                    var rightIso = right;

                    // Steps both chains back in lockstep. If one still has a PrevCharge when the
                    // other does not, its chain reaches lower charges.
                    while (leftIso.PrevCharge != null && rightIso.PrevCharge != null)
                    {
                        leftIso = leftIso.PrevCharge;
                        rightIso = rightIso.PrevCharge;
                    }

                    if (leftIso.PrevCharge != null)
                        return -1;
                    if (rightIso.PrevCharge != null)
                        return 1;

                    // Both cursors now sit on chain heads, and strings are compared charge by
                    // charge until one differs or a chain ends.
                    while (leftIso != null && rightIso != null)
                    {
                        int isoComp = Peptide3Dv2.IsotopeString.Compare(leftIso, rightIso);
                        if (isoComp != 0)
                        {
                            return isoComp;
                        }
                        leftIso = leftIso.NextCharge;
                        rightIso = rightIso.NextCharge;
                    }

                    if (leftIso != null)
                        return -1;
                    if (rightIso != null)
                        return 1;
                    return 0;
                }

                return System.Math.Sign(meanDiff);
            };

            // The counts before and after duplicate removal are kept only to trace how many
            // duplicate chains were dropped.
            int unpacked = peptideIsoStrings.Count;
            peptideIsoStrings.InPlaceUnique(ptSortComparisonIS);
            int unpackedAfterDupCull = peptideIsoStrings.Count;
            if (unpacked != unpackedAfterDupCull)
                Trace.WriteLine(string.Format("Found {0} dups out of {1} matches", unpacked - unpackedAfterDupCull, unpacked));
            // Each surviving chain is handed over through its fiducial-charge element, from which
            // the other charges are reachable.
            foreach (var cur in peptideIsoStrings)
            {
                AddRawPeptide(cur, peptides);
            }
        }


        //C13-C12 Diff = 1.0033548378 Daltons

        private IEnumerable<Peptide3Dv2.IsotopeString> InitialIsotopeStringMatch(Peptide3Dv2.IsotopeString fiducialIsoString, Peptide3Dv2.IonData fiducialIon, float maxIntensity, int zNum)
        {
            // maxIntensity does not enter this call. Only the fiducial string, the ion and the
            // charge are forwarded.
            return MatchNeighborIsotopeStrings(fiducialIsoString, fiducialIon, zNum);
        }

        private IEnumerable<Peptide3Dv2.IsotopeString> CreateIsotopeString(Peptide3Dv2.IsotopeString fiducialIsoString, Peptide3Dv2.IonData fiducialIon, float maxIntensity, int zNum)
        {
            return MatchIsotopeStrings(fiducialIsoString, fiducialIon, maxIntensity, zNum);
        }

        /// <summary>
        /// Creates a string at zNum around fiducialIon, which sits at isotope index
        /// fiducialIonIsotope, and links an optional ion one index above and one below. It returns
        /// null when neither neighbour is given, so a single-ion string is never produced. Summary
        /// values are filled by CalculateIsotopeStringValues.
        /// </summary>
        private Peptide3Dv2.IsotopeString CreateIsotopeStringAverage(int zNum, Peptide3Dv2.IonData fiducialIon, int fiducialIonIsotope, Peptide3Dv2.IonData matchedIonAbove, Peptide3Dv2.IonData matchedIonBelow, Peptide3Dv2.IsotopeString fiducialIsoString)
        {
            Peptide3Dv2.IsotopeString isotopeString = new Peptide3Dv2.IsotopeString(zNum);
            Peptide3Dv2.Isotope fiducialIsotope = new Peptide3Dv2.Isotope(isotopeString, fiducialIon, fiducialIonIsotope);
            isotopeString.FiducialIsotope = fiducialIsotope;

            if (matchedIonAbove != null)
            {
                Peptide3Dv2.Isotope nextIso = new Peptide3Dv2.Isotope(isotopeString, matchedIonAbove, fiducialIonIsotope + 1);
                fiducialIsotope.NextIsotope = nextIso;
                nextIso.PrevIsotope = fiducialIsotope;
            }

            if (matchedIonBelow != null)
            {
                Peptide3Dv2.Isotope prevIso = new Peptide3Dv2.Isotope(isotopeString, matchedIonBelow, fiducialIonIsotope - 1);
                fiducialIsotope.PrevIsotope = prevIso;
                prevIso.NextIsotope = fiducialIsotope;
            }

            if (matchedIonAbove != null || matchedIonBelow != null)
            {
                CalculateIsotopeStringValues(fiducialIsoString, isotopeString);
                return isotopeString;
            }

            return null;
        }

        private IEnumerable<Peptide3Dv2.IsotopeString> FindIsotopeString(bool bA0Established, Peptide3Dv2.IsotopeString isotopeString, float maxIntensity, int zNum)
        {
            return ExtendAndValidateIsotopeStrings(bA0Established, isotopeString, maxIntensity, zNum);
        }

        /// <summary>
        /// Sets MHPlus from up to two isotopes, skipping saturated peaks. firstIso becomes the
        /// first unsaturated isotope, or the last isotope if all are saturated. lastIso is the next
        /// unsaturated isotope after it, or the final isotope if none is unsaturated.
        /// </summary>
        private void CalcUnsaturatedMWHPlus(Peptide3Dv2.IsotopeString isoString)
        {
            var firstIso = isoString.FirstIsotope;
            // The loop stops at the last isotope even if that peak is saturated, so firstIso is
            // never null when FirstIsotope is not null.
            while (firstIso.Ion.Peak.IsSaturated && firstIso.NextIsotope != null)
                firstIso = firstIso.NextIsotope;

            var lastIso = firstIso.NextIsotope;
            if (lastIso != null)
            {
                while (lastIso.Ion.Peak.IsSaturated && lastIso.NextIsotope != null)
                    lastIso = lastIso.NextIsotope;
            }

            // Each isotope's m/z is converted to MH+ using its own isotope index, so both
            // estimates refer to the same monoisotopic mass before they are averaged.
            var mwFirst = MzToMHPlus(firstIso.lmCorrectedM_Z, isoString.ZNum, firstIso.IsotopeIndex);

            double topTwoIntensity;
            if (lastIso != null)
            {
                var mwLast = MzToMHPlus(lastIso.lmCorrectedM_Z, isoString.ZNum, lastIso.IsotopeIndex);

                double firstCounts = firstIso.Ion.Counts;
                double lastCounts = lastIso.Ion.Counts;

                topTwoIntensity = firstCounts + lastCounts;

                // Counts-weighted mean. For example, 300 counts at 1000.0 and 100 counts at 1000.4
                // give (300000 + 100040) / 400 = 1000.1.
                var averageMw = ((firstCounts * mwFirst + lastCounts * mwLast) / topTwoIntensity);
                isoString.MHPlus = averageMw;

                // MSPeakWidth is taken per ion and multiplied by the charge, matching the scale of
                // the MH+ value.
                isoString.MassSigmaWidth = System.Math.Max(firstIso.Ion.MSPeakWidth, lastIso.Ion.MSPeakWidth) * isoString.ZNum;

                // Error Propagation for weighted average.
                // http://www.purplemath.com/modules/errpropog.htm
                double errFirst2Odds = 1 / (firstIso.Ion.ErrMz * firstIso.Ion.ErrMz);
                double errLast2Odds = 1 / (lastIso.Ion.ErrMz * lastIso.Ion.ErrMz);
                // Inverse-variance combination gives sqrt(1 / (1/e1² + 1/e2²)). Two errors of
                // 0.002 combine to about 0.00141.
                isoString.ErrMHPlus = System.Math.Sqrt(1 / (errFirst2Odds + errLast2Odds));
            }
            else
            {
                // With only one usable isotope, its mass, width and m/z error are used directly.
                isoString.MHPlus = mwFirst;
                isoString.MassSigmaWidth = firstIso.Ion.MSPeakWidth * isoString.ZNum;
                isoString.ErrMHPlus = firstIso.Ion.ErrMz;

                topTwoIntensity = firstIso.Ion.Counts;
            }

            // Because CalcAverageValues calls this method last, the intensity written here
            // replaces the one set there.
            isoString.TopTwoIntensity = (float)topTwoIntensity;
        }

        /// <summary>
        /// Returns the counts-weighted MH+ of two isotopes, each converted with the index the
        /// caller supplies. With iso2 null it returns iso1's MH+ alone.
        /// </summary>
        private double CalcMWHPlusAvg(Peptide3Dv2.Isotope iso1, int isoIndex1, Peptide3Dv2.Isotope iso2, int isoIndex2, int Znum)
        {
            var mw = MzToMHPlus(iso1.lmCorrectedM_Z, Znum, isoIndex1);

            if (iso2 != null)
            {
                var mw2 = MzToMHPlus(iso2.lmCorrectedM_Z, Znum, isoIndex2);
                var totalIntensities = iso1.Ion.Counts + iso2.Ion.Counts;
                var weightedAvg = ((iso1.Ion.Counts * mw + iso2.Ion.Counts * mw2) / totalIntensities);
                return weightedAvg;
            }
            return mw;
        }

        private double CalcMWHPlusAvg(Peptide3Dv2.Isotope iso1, Peptide3Dv2.Isotope iso2, int Znum)
        {
            // When iso2 is null its index is never used, so 1 is only a filler argument.
            return CalcMWHPlusAvg(iso1, iso1.IsotopeIndex, iso2, iso2 != null ? iso2.IsotopeIndex : 1, Znum);
        }

        /// <summary>
        /// Fills a string's chromatographic and mobility summary from C12 and an optional C13
        /// isotope, then calls CalcUnsaturatedMWHPlus. That final call rewrites MHPlus,
        /// MassSigmaWidth, ErrMHPlus and TopTwoIntensity from the unsaturated pair, so the values
        /// set here for those fields are replaced.
        /// </summary>
        private void CalcAverageValues(Peptide3Dv2.IsotopeString isoString, Peptide3Dv2.Isotope C12, Peptide3Dv2.Isotope C13)
        {
            if (C13 != null)
            {
                var A0 = C12.Ion.Counts;
                var C13Inten = C13.Ion.Counts;
                var C13AndA0 = A0 + C13Inten;
                isoString.MobilityFWHM = System.Math.Max(C12.Ion.MobilityFWHM, C13.Ion.MobilityFWHM);
                isoString.Fwhm = System.Math.Max(C12.Ion.Fwhm, C13.Ion.Fwhm);
                isoString.TopTwoIntensity = C13AndA0;
                // Counts-weighted retention time. For example, A0 of 300 at 10.0 and C13 of 100 at
                // 10.4 give (3000 + 1040) / 400 = 10.1.
                isoString.RetTime = (A0 * C12.Ion.RetTime + C13Inten * C13.Ion.RetTime) / C13AndA0;
                double errFirst2Odds = 1 / (C12.Ion.ErrRetTime * C12.Ion.ErrRetTime);
                double errLast2Odds = 1 / (C13.Ion.ErrRetTime * C13.Ion.ErrRetTime);
                isoString.ErrRetTime = (float)System.Math.Sqrt(1 / (errFirst2Odds + errLast2Odds));
                isoString.Mobility = (A0 * C12.Ion.Mobility + C13Inten * C13.Ion.Mobility) / C13AndA0;
                double E_Mb_First = 1 / (C12.Ion.ErrMobility * C12.Ion.ErrMobility);
                double E_Mb_Last = 1 / (C13.Ion.ErrMobility * C13.Ion.ErrMobility); // error propagation for weighted average
                isoString.ErrMobility = (float)System.Math.Sqrt(1 / (E_Mb_First + E_Mb_Last));

                isoString.MassSigmaWidth = System.Math.Max(C12.Ion.MSPeakWidth, C13.Ion.MSPeakWidth) * isoString.ZNum;

                // Error propagation for weighted average.
                // http://www.purplemath.com/modules/errpropog.htm


                double errMz1Odds = 1 / (C12.Ion.ErrMz * C12.Ion.ErrMz);
                double errMz2Odds = 1 / (C13.Ion.ErrMz * C13.Ion.ErrMz);
                isoString.ErrMHPlus = System.Math.Sqrt(1 / (errMz1Odds + errMz2Odds));

                // Intensity errors are added directly, whereas retention time, mobility and m/z
                // errors are combined by inverse variance.
                isoString.ErrInten = C12.Ion.ErrIntensity + C13.Ion.ErrIntensity;
            }
            else
            {
                var A0 = C12.Ion.Counts;
                isoString.MobilityFWHM = C12.Ion.MobilityFWHM;
                isoString.Fwhm = C12.Ion.Fwhm;
                isoString.RetTime = C12.Ion.RetTime;
                isoString.Mobility = C12.Ion.Mobility;
                isoString.MassSigmaWidth = C12.Ion.MSPeakWidth * isoString.ZNum;
                isoString.TopTwoIntensity = A0;
                isoString.ErrMHPlus = C12.Ion.ErrMz;
                isoString.ErrInten = C12.Ion.ErrIntensity;
                isoString.ErrRetTime = C12.Ion.ErrRetTime;
                isoString.ErrMobility = C12.Ion.ErrMobility;
            }

            CalcUnsaturatedMWHPlus(isoString);
        }
        
        /// <summary>
        /// Summarises a string of up to three ions: the fiducial one and its direct neighbours
        /// below and above. Retention time, mobility, mobility FWHM and m/z are averaged with each
        /// ion weighted by its counts, and FwhmMax takes the widest peak.
        /// </summary>
        private void CalculateIsotopeStringValues(Peptide3Dv2.IsotopeString fiducialIsoString, Peptide3Dv2.IsotopeString isotopeString)
        {
            var fiducialIsotope = isotopeString.FiducialIsotope;
            Peptide3Dv2.Isotope firstIsotope = null;
            if (isotopeString.FiducialIsotope.PrevIsotope != null)
                firstIsotope = isotopeString.FiducialIsotope.PrevIsotope;

            Peptide3Dv2.Isotope lastIsotope = null;
            if (isotopeString.FiducialIsotope.NextIsotope != null)
                lastIsotope = isotopeString.FiducialIsotope.NextIsotope;

            isotopeString.RetTime = fiducialIsotope.Ion.RetTime;
            isotopeString.m_zFid = fiducialIsotope.Ion.M_z;
            isotopeString.FwhmMax = fiducialIsotope.Ion.Fwhm;
            double totalIntensity = fiducialIsotope.Ion.Counts;
            double rt = fiducialIsotope.Ion.RetTime * fiducialIsotope.Ion.Counts;
            double m_z = fiducialIsotope.Ion.M_z * fiducialIsotope.Ion.Counts;
            double mobility = fiducialIsotope.Ion.Mobility * fiducialIsotope.Ion.Counts;
            double mobilityFWHM = fiducialIsotope.Ion.MobilityFWHM * fiducialIsotope.Ion.Counts;

            if (lastIsotope != null)
            {
                totalIntensity += lastIsotope.Ion.Counts;
                rt += lastIsotope.Ion.RetTime * lastIsotope.Ion.Counts;
                mobility += lastIsotope.Ion.Mobility * lastIsotope.Ion.Counts;
                mobilityFWHM += lastIsotope.Ion.MobilityFWHM * lastIsotope.Ion.Counts;
                // Shifts the upper ion's m/z down by one C13–C12 spacing divided by the charge, so
                // it estimates the fiducial position. At z 2, 500.80 becomes about 500.80 -
                // 0.50168 = 500.298.
                var correctedMzAbove = lastIsotope.Ion.M_z - Constants.C13_MINUS_C12_MASS_AMU / isotopeString.ZNum;
                m_z += correctedMzAbove * lastIsotope.Ion.Counts;
                isotopeString.RetTime = System.Math.Min(isotopeString.RetTime, lastIsotope.Ion.RetTime);
                isotopeString.FwhmMax = System.Math.Max(isotopeString.FwhmMax, lastIsotope.Ion.Fwhm);
            }

            if (firstIsotope != null)
            {
                totalIntensity += firstIsotope.Ion.Counts;
                rt += firstIsotope.Ion.RetTime * firstIsotope.Ion.Counts;
                mobility += firstIsotope.Ion.Mobility * firstIsotope.Ion.Counts;
                mobilityFWHM += firstIsotope.Ion.MobilityFWHM * firstIsotope.Ion.Counts;
                // Shifts the lower ion's m/z up by the same spacing so that it too lands on the
                // fiducial position.
                var correctedMzBelow = firstIsotope.Ion.M_z + Constants.C13_MINUS_C12_MASS_AMU / isotopeString.ZNum;
                m_z += correctedMzBelow * firstIsotope.Ion.Counts;
                isotopeString.FwhmMax = System.Math.Max(isotopeString.FwhmMax, firstIsotope.Ion.Fwhm);
            }

            // The retention time set before averaging, including the minimum taken above, is
            // replaced here by the weighted mean.
            isotopeString.RetTime = (float)(rt / totalIntensity);
            isotopeString.m_zFid = (float)(m_z / totalIntensity);
            isotopeString.Mobility = (float)(mobility / totalIntensity);
            isotopeString.MobilityFWHM = (float)(mobilityFWHM / totalIntensity);

            // When the string belongs to another charge of an existing fiducial string, it takes
            // over that string's retention time and peak width so every charge in the chain shares
            // them.
            if (fiducialIsoString != null)
            {
                isotopeString.RetTime = fiducialIsoString.RetTime;
                isotopeString.FwhmMax = fiducialIsoString.FwhmMax;
            }
        }

        /// <summary>
        /// Predicts the intensity of isotope curIsoIndex for curIsotopeString, scaled from the
        /// counts of that string's first isotope. A ratio measured in fidIsoString is preferred; if
        /// none is found, the model ratio from isoPattern is used. -1 marks that no measured ratio
        /// was found.
        /// </summary>
        private float ModelIsotopeIntensity(IIsotopePattern isoPattern, Peptide3Dv2.IsotopeString fidIsoString, int curIsoIndex, Peptide3Dv2.IsotopeString curIsotopeString)
        {
            var curIntensity = -1f;
            var fidIsoIndex = curIsotopeString.FirstIsotope.IsotopeIndex;
            if (fidIsoString != null)
            {
                var fidIso = fidIsoString.FirstIsotope;
                // Advances to the isotope of fidIsoString whose index equals curIsotopeString's
                // first index. If that index is missing, the measured path is abandoned.
                for (; fidIso != null && fidIso.IsotopeIndex < fidIsoIndex; fidIso = fidIso.NextIsotope)
                    ;
                if (fidIso != null && fidIso.IsotopeIndex == fidIsoIndex)
                {
                    // The backward search starts below fidIso, so the measured ratio applies only
                    // when curIsoIndex is lower than the first index.
                    var curIso = fidIso.PrevIsotope;
                    for (; curIso != null && curIso.IsotopeIndex > curIsoIndex; curIso = curIso.PrevIsotope)
                        ;
                    if (curIso != null && curIso.IsotopeIndex == curIsoIndex)
                    {
                        var fidCounts = fidIso.Ion.Counts;
                        var curIsoCounts = curIso.Ion.Counts;
                        // For example, 400 counts at curIsoIndex over 800 at the first index gives
                        // 0.5, and a first isotope of 600 counts then predicts 300.
                        var countRatio = curIsoCounts / fidCounts;
                        curIntensity = countRatio * curIsotopeString.FirstIsotope.Ion.Counts;
                    }
                }
            }

            if (curIntensity < 0f)
            {
                var fractionRatio = (float)isoPattern.ModelIsotopeRatio(fidIsoIndex, curIsoIndex);
                // The model ratio is inverted to scale from the first isotope's index down to
                // curIsoIndex.
                curIntensity = (float)(1 / fractionRatio) * curIsotopeString.FirstIsotope.Ion.Counts;
            }

            return curIntensity;
        }

        private IEnumerable<Peptide3Dv2.IsotopeString> CreateOtherCharge(Peptide3Dv2.IsotopeString fidIsoString, float maxIntensity, int zNum)
        {
            return DeIsotope(fidIsoString, maxIntensity, zNum);
        }


        private IEnumerable<Peptide3Dv2.IonData> IntersectingIons(List<Peptide3Dv2.IonData>[] mzSortedIons, int zNum, double mzTarget, float retTime, float fwhm, double curMobility, double curDriftFWHM)
        {
            // zNum is not forwarded. The search uses only m/z, retention time, chromatographic
            // width and mobility window.
            return SearchIons(mzSortedIons, mzTarget, retTime, fwhm, curMobility, curDriftFWHM);
        }

        /// <summary>
        /// Walks isotope indices below the candidate's first isotope toward 0. It returns true at
        /// the first ion found whose intensity at the reference retention time fits the modelled
        /// ratio to the fiducial isotope. The walk stops once the predicted intensity, less 10%,
        /// falls below the cutoff.
        /// </summary>
        private bool ConsistentMissingIso(Peptide3Dv2.IsotopeString fidIsoString, Peptide3Dv2.IsotopeString candidate)
        {
            // The reference retention time, mobility and drift width come from fidIsoString when
            // one is given, otherwise from the candidate.
            float retTime = (float)(fidIsoString == null ? candidate.RetTime : fidIsoString.RetTime);
            var lowestFidIsoIndex = candidate.FirstIsotope.IsotopeIndex;
            var candidateFidIsoIndex = candidate.FiducialIsotope.IsotopeIndex;
            float ionFWHM = FwhmBounded(candidate.FiducialIsotope.Ion.Fwhm);
            double curMobility = fidIsoString != null ? fidIsoString.Mobility : candidate.Mobility;
            double curDriftFWHM = fidIsoString != null ? fidIsoString.MobilityFWHM : candidate.MobilityFWHM;
            double mhPlus = candidate.MHPlus;
            var isoPattern = _isoPattern.Value;
            // pC12 relates the fiducial isotope to index 0 so that each lower isotope's expected
            // share can be expressed against the fiducial isotope.
            var pC12 = (float)isoPattern.ModelIsotopeRatio(candidateFidIsoIndex, 0);
            var minIten = _params.cutoffInten;
            bool allAreAbove = true;
            for (int isoIndex = lowestFidIsoIndex - 1; allAreAbove && isoIndex >= 0; isoIndex--)
            {
                var fracInten = ModelIsotopeIntensity(isoPattern, fidIsoString, isoIndex, candidate);
                if (fracInten * 0.9f < minIten)
                    break;

                // Target m/z of the possibly missing isotope, taken from the candidate's MH+ at
                // that index and charge.
                var mzTarget = MHPlusToMz(mhPlus, candidate.ZNum, isoIndex);
                foreach (var ionValue in IntersectingIons(_mzSortedIons, candidate.ZNum, mzTarget, retTime, ionFWHM, curMobility, curDriftFWHM))
                {
                    var curFWHM = FwhmBounded(ionValue.Fwhm);
                    // Models each ion's elution as straight-line pieces. Half the counts times
                    // fractionOccupied gives the full counts at the apex, half the counts one
                    // half-FWHM away, and zero at the outer limit.
                    var height = ionValue.Counts / 2f;
                    float fractionOccupied;
                    if (ionValue.RetTime < retTime)
                    {
                        float RetTimeL = ionValue.RetTime + curFWHM / 2f;
                        // Past the half-height point the profile falls linearly to zero, either at
                        // apex + FWHM or at TouchDownRT, depending on the branch.
                        if (RetTimeL < retTime)
                        {
                            if (retTime > ionValue.TouchDownRT)
                                fractionOccupied = (ionValue.RetTime + curFWHM - retTime) / (ionValue.RetTime + curFWHM - RetTimeL);
                            else
                                fractionOccupied = (ionValue.TouchDownRT - retTime) / (ionValue.TouchDownRT - RetTimeL);
                        }
                        else
                        {
                            // Between apex and half-height the fraction runs from 2 down to 1. For
                            // counts 1000, apex 10.0, FWHM 0.2 and retTime 10.05, it is 1 +
                            // 0.05/0.1 = 1.5, giving 750.
                            fractionOccupied = 1f + (RetTimeL - retTime) / (RetTimeL - ionValue.RetTime);
                        }
                    }
                    else
                    {
                        // Mirror image of the left side for ions eluting after retTime, using
                        // LiftOffRT in place of TouchDownRT.
                        float RetTimeR = ionValue.RetTime - curFWHM / 2f;
                        if (RetTimeR > retTime)
                        {
                            if (retTime < ionValue.LiftOffRT)
                                fractionOccupied = (retTime - (ionValue.RetTime - curFWHM)) / ((RetTimeR - (ionValue.RetTime - curFWHM)));
                            else
                                fractionOccupied = (retTime - ionValue.LiftOffRT) / (RetTimeR - ionValue.LiftOffRT);
                        }
                        else
                        {
                            fractionOccupied = 1f + (retTime - RetTimeR) / (ionValue.RetTime - RetTimeR);
                        }
                    }

                    var checkInten = fractionOccupied * height;
                    var pCj = (float)isoPattern.ModelIsotopeRatio(isoIndex, 0);
                    // Expected intensity of this isotope relative to the fiducial isotope, derived
                    // from the two model ratios to index 0.
                    var checkRatio = pCj / pC12;
                    var checkNormInten = (float)checkInten / candidate.FiducialIsotope.Ion.Counts;
                    // Accepts the observed ratio when it lies between the expected ratio divided
                    // by the lower factor and the expected ratio multiplied by the upper factor.
                    // With both factors at 2 and an expected 0.5, anything from 0.25 to 1.0
                    // passes.
                    if (checkNormInten >= checkRatio / _params.lowerC13_C12RatioFactor && checkNormInten <= _params.upperC13_C12RatioFactor * checkRatio)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the model ratio of isotope isoNumber to index 0. mhPlus does not enter the
        /// result.
        /// </summary>
        float IsotopeRatioTo12C(IIsotopePattern isoPattern, double mhPlus, int isoNumber)
        {
            return (float)isoPattern.ModelIsotopeRatio(isoNumber, 0);
        }

        /// <summary>
        /// Clamps a chromatographic FWHM to the range from chroFWHMInMin to five times that value.
        /// With a minimum of 0.1, 0.05 becomes 0.1 and 0.7 becomes 0.5.
        /// </summary>
        private float FwhmBounded(float ionChromFWHM)
        {
            float minFwhm = _params.chroFWHMInMin;
            float fwhm = ionChromFWHM;
            if (fwhm < minFwhm)
            {
                fwhm = minFwhm;
            }
            else if (fwhm > 5.0f * minFwhm)
            {
                fwhm = 5.0f * minFwhm;
            }
            return fwhm;
        }

        private float DeltaRetTimeMin(float ionChromFWHM)
        {
            var curFWHM = FwhmBounded(ionChromFWHM);
            // The retention time tolerance is a fraction of the clamped width, so very narrow or
            // very wide peaks cannot shrink or widen it without limit.
            return curFWHM * _params.amrtChFWHMFraction;
        }

        /// <summary>
        /// With a mobility width mapper present, the tolerance is a fraction of the bounded drift
        /// FWHM, raised to minDeltaMobility when that setting is positive. Without a mapper, the
        /// fixed mobilityChannels setting is returned.
        /// </summary>
        private double DeltaMobility(double mobility, double fwhmIon)
        {
            if (_mobPWMapper != null)
            {
                var curFWHM = DriftFwhmBounded(mobility, fwhmIon);
                var deltaMobility = curFWHM * _params.clusDrFwhmFraction;
                if (_params.minDeltaMobility > 0 && deltaMobility < _params.minDeltaMobility)
                    deltaMobility = _params.minDeltaMobility;
                return deltaMobility;
            }
            return _params.mobilityChannels;
        }

        // PPM thresholds based on lock mass reference = ion peak widths
        public float PpmThreshold()
        {
            // The FWHM at m/z 1.0 times 1e6 is the relative peak width in ppm, scaled by
            // clusMzFwhmFraction. A width of 1e-5 with a fraction of 0.5 gives 5 ppm.
            return 1.0e6f * (float)_peakWidthMapper.GetFWHM(1.0) * _params.clusMzFwhmFraction;
        }

        public float PpmThresholdCrossCharge()
        {
            // Same ppm width, scaled by the cross-charge fraction used for matching across charge
            // states.
            return 1.0e6f * (float)_peakWidthMapper.GetFWHM(1.0) * _params.amrtMzFwhmFraction;
        }

        /// <summary>
        /// Binary search over data sorted by ascending M_z, covering indices start through length -
        /// 1. On an exact hit it steps back to the first equal entry; otherwise it returns the
        /// insertion point. For M_z [100,200,200,300], a search for 200 returns 1 and a search for
        /// 250 returns 3.
        /// </summary>
        public static int BinarySearchIonDataMz(IList<Peptide3Dv2.IonData> data, int start, int length, double searchMass)
        {
            int lowerBoundIndex = start;
            int upperBoundIndex = length - 1;
            while (lowerBoundIndex <= upperBoundIndex)
            {
                // The midpoint is taken as lower plus half the span, which cannot overflow int the
                // way (lower + upper) / 2 can.
                int testIndex = lowerBoundIndex + ((upperBoundIndex - lowerBoundIndex) >> 1);
                var testValue = data[testIndex].M_z;
                if (testValue < searchMass)
                {
                    lowerBoundIndex = testIndex + 1;
                }
                else if (testValue > searchMass)
                {
                    upperBoundIndex = testIndex - 1;
                }
                else
                {
                    while (testIndex > 0 && data[testIndex - 1].M_z == searchMass)
                    {
                        testIndex--;
                    }
                    return testIndex;
                }
            }
            return lowerBoundIndex;
        }

        private IEnumerable<Peptide3Dv2.IonData> FindMatch(double m_z, float retTime, float curFWHM, double curMobility, double curDriftFWHM, bool bCrossCharge, int zNum, int isotope)
        {
            return SearchIonsByIsotope(m_z, retTime, curFWHM, curMobility, curDriftFWHM, bCrossCharge, zNum, isotope);
        }

        /// <summary>
        /// Visits peptides in PeptideSortTree order and depletes each one still marked raw.
        /// Peptides created by depletion are appended to rawPeptides and merged into the tree so
        /// that the same cursor walk can reach them.
        /// </summary>
        private void Deplete(List<Peptide3Dv2.Peptide> rawPeptides)
        {
            var stopwatch = new Stopwatch();
            var sortedPeptides = new List<Peptide3Dv2.Peptide>();
            var newPeptides = new List<Peptide3Dv2.Peptide>();

            // The progress total is fixed at the starting count, although merged peptides add
            // further iterations.
            _reporter.SetupProgressIteration(1f, rawPeptides.Count);
            _reporter.ReportDescription(_processString + "Depletion");

            stopwatch.Reset();
            stopwatch.Start();

            sortedPeptides.Clear();
            sortedPeptides.Capacity = rawPeptides.Count;
            sortedPeptides.AddRange(rawPeptides);
            // The copy is sorted with PeptideSortTree.Compare before the tree is built, and
            // rawPeptides keeps its own order.
            sortedPeptides.Sort(PeptideSortTree.Compare);

            var sortTree = new PeptideSortTree(sortedPeptides);
            var cursor = sortTree.GetCursor();
            int depletedCount = 0;
            while (cursor.MoveNext())
            {
                var peptide = cursor.Current;
                _reporter.IncrementProgress();
                if (peptide.IsRaw)
                {
                    depletedCount++;
                    // newPeptides is passed by reference, so it may come back replaced or null.
                    // Hence the null check that follows.
                    DepleteTopPeptide(peptide, ref newPeptides);
                    if (newPeptides != null && newPeptides.Count > 0)
                    {
                        rawPeptides.AddRange(newPeptides);
                        sortTree.Merge(newPeptides);
                    }
                }
            }

            _reporter.ReportProgress(100f);
            _reporter.LogOutputMessage(string.Format("Time to deplete {0:N0} peptides {1} \r\n", depletedCount, stopwatch.Elapsed));
        }
    }
}
