using System;

#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion

namespace Talrelor.Processing.Math.Isotope3D
{

    internal partial class Deisotope3D
    {
        #region Private Methods

        /// <summary>
        /// This (non-recursive) function depletes the Raw Parent "child" peptides in the peptide tree and returns a list of the new child "raw" peptides
        /// </summary>
        /// <param name="peptide">The top peptide</param>
        /// <param name="newRawPeptides">The new list of raw Top peptides to replace the "parent" list with</param>
        private void DepleteTopPeptide(Peptide3Dv2.Peptide peptide, ref List<Peptide3Dv2.Peptide> newRawPeptides)
        {
            peptide.State = Peptide3Dv2.Peptide.MatchState.Matched;

            foreach (var isotope in peptide.Isotopes())
            {
                isotope.Ion.IsMatched = true;
            }

            // The result stays null when no unmatched isotopes are found, so callers must test for
            // null rather than for an empty list.
            newRawPeptides = null;

            int totalIsotopes = 0;
            var depIsotopes = new Dictionary<int, List<Peptide3Dv2.IonData>>();

            // This second pass relies on every isotope of the top peptide already being marked
            // matched by the loop above, so none of its own ions are collected as depleted.
            foreach (var isotope in peptide.Isotopes())
            {
                isotope.Ion.IsMatched = true;

                foreach (var usedIsotope in isotope.Used())
                {
                    // Make sure it is not the same isotope we are looking at
                    if ((object)usedIsotope == (object)isotope) continue;

                    Peptide3Dv2.Peptide targetPeptide = usedIsotope.ParentString.ParentPeptide;

                    // Make sure the target peptide is raw
                    if (!targetPeptide.IsRaw) continue;

                    // Mark the peptide as Depleted...
                    targetPeptide.State = Peptide3Dv2.Peptide.MatchState.Depleted;

                    // Scan for unmatched isotopes, adding them to the depletion isotope set
                    foreach (var usedDepIsotope in targetPeptide.Isotopes())
                    {
                        // Ions already claimed by a match are skipped, so only unmatched peaks of
                        // the depleted peptide are offered for re-matching.
                        if (usedDepIsotope.Ion.IsMatched) continue;

                        totalIsotopes++;

                        // Unmatched ions are grouped by the charge of the isotope string they came
                        // from, so each group is re-matched under a single charge.
                        var zKey = usedDepIsotope.ParentString.ZNum;
                        if (!depIsotopes.ContainsKey(zKey))
                        {
                            depIsotopes[zKey] = new List<Peptide3Dv2.IonData>();
                        }
                        depIsotopes[zKey].Add(usedDepIsotope.Ion);
                    }
                }
            }

            // A depleted peptide whose isotopes are all already matched adds nothing, so the list
            // is created and sorted only when at least one ion was collected.
            if (totalIsotopes > 0)
            {
                newRawPeptides = new List<Peptide3Dv2.Peptide>();

                foreach (var kv in depIsotopes)
                {
                    var isotopes = kv.Value;

                    if (isotopes.Count <= 0) continue;

                    // Sort and remove duplicates
                    isotopes.Sort((x, y) => (x.Counts < y.Counts) ? 1 : ((y.Counts < x.Counts) ? -1 : 0));
                    // Distinct runs after the sort and keeps the first occurrence of each ion, so
                    // the list stays in descending Counts order when it is handed to ReRawMatch.
                    isotopes = isotopes.Distinct().ToList();

                    ReRawMatch(kv.Key, isotopes, newRawPeptides);
                }

                newRawPeptides.Sort(PeptideSortTree.Compare);
            }
        }

        #region Isotope String Enumeration

        /// <summary>
        /// Builds isotope strings from the ions found one isotope above and/or one isotope below the fiducial ion
        /// </summary>
        /// <param name="fiducialIsoString">The fiducial isotope string, or null</param>
        /// <param name="fiducialIon">The fiducial ion</param>
        /// <param name="zNum">The charge</param>
        /// <returns>The isotope strings built from the neighbouring ions</returns>
        private IEnumerable<Peptide3Dv2.IsotopeString> MatchNeighborIsotopeStrings(Peptide3Dv2.IsotopeString fiducialIsoString, Peptide3Dv2.IonData fiducialIon, int zNum)
        {
            float retTime = fiducialIon.RetTime;
            int fiducialIsotopeIndex = 0;

            if (fiducialIsoString != null)
            {
                fiducialIsotopeIndex = fiducialIsoString.FiducialIsotope.IsotopeIndex;
                // An existing string's retention time replaces the ion's own, so the neighbour
                // search is centred on the string rather than on this one peak.
                retTime = fiducialIsoString.RetTime;
            }

            // Look for the next isotope up...
            List<Peptide3Dv2.IonData> nextMatches = FindMatch(fiducialIon.M_z, retTime, fiducialIon.Fwhm, fiducialIon.Mobility, fiducialIon.MobilityFWHM, false, zNum, 1).ToList();

            // ...and, unless we are already at the first isotope, the next isotope down
            List<Peptide3Dv2.IonData> prevMatches = null;
            // A down search is skipped only when an existing string's fiducial is already at
            // isotope index 0. With no string, the fiducial index is unknown and both directions
            // are searched.
            if (fiducialIsoString == null || fiducialIsotopeIndex > 0)
            {
                prevMatches = FindMatch(fiducialIon.M_z, retTime, fiducialIon.Fwhm, fiducialIon.Mobility, fiducialIon.MobilityFWHM, false, zNum, -1).ToList();
            }

            bool hasNext = nextMatches.Count > 0;
            bool hasPrev = prevMatches != null && prevMatches.Count > 0;

            // Every pairing of an up neighbour with a down neighbour is yielded, so 2 up and 3
            // down matches give 6 strings. When one side is empty, each ion on the other side is
            // yielded alone, with null for the missing side.
            if (hasNext)
            {
                if (hasPrev)
                {
                    foreach (var nextIon in nextMatches)
                    {
                        foreach (var prevIon in prevMatches)
                        {
                            yield return CreateIsotopeStringAverage(zNum, fiducialIon, fiducialIsotopeIndex, nextIon, prevIon, fiducialIsoString);
                        }
                    }
                }
                else
                {
                    foreach (var nextIon in nextMatches)
                    {
                        yield return CreateIsotopeStringAverage(zNum, fiducialIon, fiducialIsotopeIndex, nextIon, null, fiducialIsoString);
                    }
                }
            }
            else if (hasPrev)
            {
                foreach (var prevIon in prevMatches)
                {
                    yield return CreateIsotopeStringAverage(zNum, fiducialIon, fiducialIsotopeIndex, null, prevIon, fiducialIsoString);
                }
            }
        }


        /// <summary>
        /// Extends each initially matched isotope string into the full isotope strings
        /// </summary>
        /// <param name="fiducialIsoString">The fiducial isotope string, or null</param>
        /// <param name="fiducialIon">The fiducial ion</param>
        /// <param name="maxIntensity">The maximum intensity</param>
        /// <param name="zNum">The charge</param>
        /// <returns>The isotope strings found</returns>
        private IEnumerable<Peptide3Dv2.IsotopeString> MatchIsotopeStrings(Peptide3Dv2.IsotopeString fiducialIsoString, Peptide3Dv2.IonData fiducialIon, float maxIntensity, int zNum)
        {
            foreach (var initialString in InitialIsotopeStringMatch(fiducialIsoString, fiducialIon, maxIntensity, zNum))
            {
                // Passing whether a fiducial string exists lets FindIsotopeString tell extending
                // an existing string apart from starting a new one.
                foreach (var isotopeString in FindIsotopeString(fiducialIsoString != null, initialString, maxIntensity, zNum))
                {
                    yield return isotopeString;
                }
            }
        }
        #endregion
        #endregion



        #region Static Methods

        #region Sorting Functions

        private static int CompareRange(ChargeRange range1, ChargeRange range2)
        {
            // The float difference is reduced to its sign, so the comparison returns -1, 0 or 1
            // and avoids the truncation a cast to int would cause.
            return System.Math.Sign(range1.StartRT - range2.StartRT);
        }


        private static int CompareDrift(ChargeRange range1, ChargeRange range2)
        {
            return System.Math.Sign(range1.StartDr - range2.StartDr);
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Calculate the measured m/z from a fiducial (M+H)+, isotope and charge
        /// </summary>
        /// <param name="mhPlus">(M+H)+, the fiducial M+H</param>
        /// <param name="charge">charge</param>
        /// <param name="isotope">the isotope being tagged</param>
        /// <returns>The m/z of the isotope</returns>
        private static double MzFromMHPlus(double mhPlus, int charge, int isotope)
        {
            // 1.007276466 is the proton mass and 1.0033548378 is the 13C-12C spacing. With mhPlus
            // 1001.0073, charge 2 and isotope 1: (1000 + 1.0034) / 2 + 1.0073 = 501.5090.
            return (mhPlus - 1.007276466 + isotope * Constants.C13_MINUS_C12_MASS_AMU) / (double)charge + 1.007276466;
        }


        /// <summary>
        /// Calculates Fiducial (M+H)+ from m/z, charge and isotope
        /// </summary>
        /// <param name="m_z">m/z of the fiducial</param>
        /// <param name="charge">the charge</param>
        /// <param name="isotope">The actual isotope number of a peptide</param>
        /// <returns>the fiducial (M+H)+</returns>
        private static double MHPlusFromMz(double m_z, int charge, int isotope)
        {
            // This reverses the charge division. m/z 501.0073 at charge 2 and isotope 0 gives 500
            // * 2 + 1.0073 = 1001.0073.
            return (m_z - 1.007276466) * (double)charge - Constants.C13_MINUS_C12_MASS_AMU * isotope + 1.007276466;
        }


        /// <summary>
        /// Calculate a fiducial M+H from a neutral mass and an isotope
        /// </summary>
        /// <param name="mhPlus">The mass</param>
        /// <param name="charge">The charge</param>
        /// <param name="isotope">The isotope number</param>
        /// <returns>The fiducial value</returns>
        private static double NeuMilliMass2Fiducial(double mhPlus, int charge, int isotope)
        {
            // The proton is subtracted after the charge division, unlike in MzFromMHPlus,
            // which adds it back. For the same inputs the two results differ by 2 * 1.007276466.
            double preliminaryResult = (mhPlus - 1.007276466 + (double)isotope * Constants.C13_MINUS_C12_MASS_AMU) / (double)charge;
            double result = preliminaryResult - 1.007276466;
            return result;
        }


        /// <summary>
        /// Calculate a neutral milli-mass from a fiducial m/z and an isotope
        /// </summary>
        /// <param name="m_z">The fiducial m/z</param>
        /// <param name="charge">The charge of the peptide</param>
        /// <param name="isotope">The isotope number of the fiducial isotope</param>
        /// <returns>The mass</returns>
        private static double Fiducial2NeuMilliMass(double m_z, int charge, int isotope)
        {
            // The proton mass is added before multiplying by the charge, where MHPlusFromMz
            // subtracts it, so for the same m/z the two results differ by 2 * charge *
            // 1.007276466.
            double massM = (m_z + 1.007276466) * charge;
            massM -= Constants.C13_MINUS_C12_MASS_AMU * isotope;
            massM += 1.007276466;
            return massM;
        }
        #endregion


        #region Class Types
        #region Range Class

        /// <summary>
        /// Range class
        /// </summary>
        private class ChargeRange
        {
            #region Constructors

            public ChargeRange()
            {
            }


            /// <summary>
            /// Copy Constructor
            /// </summary>
            /// <param name="src">Right-Hand-Source</param>
            public ChargeRange(ChargeRange src)
            {
                Copy(src);
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Copy Method
            /// </summary>
            /// <param name="rhs">Right-Hand-Side</param>
            public void Copy(ChargeRange rhs)
            {
                // Copy if not THIS
                if (this != rhs)
                {
                    Charge = rhs.Charge;
                    StartRT = rhs.StartRT;
                    EndRT = rhs.EndRT;
                    StartDr = rhs.StartDr;
                    EndDr = rhs.EndDr;

                    if (rhs.DriftRanges != null)
                    {
                        // The list is copied so that adding or removing ranges on the copy does
                        // not change the source. The ChargeRange items inside are still shared
                        // with the source.
                        DriftRanges = new List<ChargeRange>(rhs.DriftRanges);
                    }
                    else
                    {
                        DriftRanges = null;
                    }
                }
            }
            #endregion

            #region Public properties
            public int Charge { get; set; }

            public float StartRT { get; set; }

            public float EndRT { get; set; }

            public double StartDr { get; set; }

            public double EndDr { get; set; }

            public List<ChargeRange> DriftRanges { get; set; }
            #endregion Public properties
        }
        #endregion
        #endregion
        #endregion
    }
}
