/*
 * Builds candidate glycan masses from the per-sugar count ranges in a GlycosylationParameters
 * instance. DeltaMasses enumerates small sugar combinations of at most five units, including
 * optional dehydrated HexNAc and NeuAc variants, and returns them as a mass-sorted list of glyco
 * DeltaMass entries. CalcPolySaccharides either copies a custom polysaccharide list or enumerates
 * larger combinations on top of a base mass. That enumeration is bounded by MaxMHPlus and, for
 * N-linked, by composition rules, and the named results are stored for PolySaccharides. Both
 * methods index the shared static name and mass arrays in step, and PolySaccharides stays empty
 * until CalcPolySaccharides runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
    /// <summary>
    /// One composition with its total mass and a name built from sugar abbreviations and counts;
    /// FromXML builds these from a custom list, and CalcPolySaccharides builds them by enumeration.
    /// </summary>
    public class PolySaccharide
    {
        public double Mass;
        public string Name;
    }

    public class GlycoDB
    {
        /// <summary>
        /// Supplies the ranges, base mass, type and custom list that drive both enumerations; it is
        /// a reference to a class instance, so changes made to the parameters show up in later
        /// calls.
        /// </summary>
        GlycosylationParameters _gParams;
        /// <summary>
        /// Returns whichever list object is currently held; the enumeration path of
        /// CalcPolySaccharides assigns a new list, so a reference taken earlier keeps the old
        /// contents, while the custom path refills the existing object.
        /// </summary>
        public List<PolySaccharide> PolySaccharides
        {
            get
            {
                return _polySaccharides;
            }
        }
        public GlycosylationParameters GParams
        {
            get
            {
                return _gParams;
            }
        }
        List<PolySaccharide> _polySaccharides = new List<PolySaccharide>();

        /// <summary>
        /// Abbreviations indexed in step with _saccharideMasses and with sugar_counts_array in
        /// CalcPolySaccharides; the loops treat index 2 as Man, 4 as HexNAc and 5 as NeuAc.
        /// </summary>
        public static string[] _saccharideNames = new string[]
                   {"Pent", "DeoxyHex", "Man", "HexA", "HexNAc", "NeuAc", "NeuGc"};

        /// <summary>
        /// Per-unit masses in the same order as the names; the GlycosylationParameters constructor
        /// also builds its default tells from entries 2, 3, 4 and 5, so reordering this table
        /// changes those tells too.
        /// </summary>
        public static double[] _saccharideMasses = new double[]
            {132.0423, 146.0579, 162.0528, 176.0320, 203.0794, 291.0954, 307.0903};

        public enum GlycoType { N_LINKED, O_LINKED };

        public GlycoDB(GlycosylationParameters gParams)
        {
            _gParams = gParams;
        }

        /// <summary>
        /// Walks every count combination allowed by the parameter ranges, capped at five units in
        /// total with the dehydrated variants counted as units, and adds one glyco DeltaMass for
        /// each non-empty combination. MaxMHPlus, GType and BaseMass play no part here. A range
        /// whose Min is above its Max runs no iterations, so that loop and everything nested in it
        /// add nothing, and the result is empty.
        /// </summary>
        public List<DeltaMass> DeltaMasses()
        {
            List<DeltaMass> deltaMasses = new List<DeltaMass>();

            int totMonosacc;
            // Cap on the summed counts. Every loop counter only rises, so once a level's running
            // total passes 5 the rest of that level can only be larger, and each check breaks out
            // of its loop instead of continuing. Example: Man 3 plus HexNAc 2 reach 5, so the
            // NeuAc loop stops as soon as it reaches 1.
            int maxMonosacc = 5;
            for (int iPen = _gParams.MaxPentose.Min; iPen <= _gParams.MaxPentose.Max; ++iPen)
            {
                totMonosacc = iPen;
                if (totMonosacc > maxMonosacc)
                {
                    break;
                }

                for (int iDoHex = _gParams.MaxDeOxyHexose.Min; iDoHex <= _gParams.MaxDeOxyHexose.Max; ++iDoHex)
                {
                    totMonosacc = iPen + iDoHex;
                    if (totMonosacc > maxMonosacc)
                    {
                        break;
                    }

                    for (int iMan = _gParams.MaxManose.Min; iMan <= _gParams.MaxManose.Max; ++iMan)
                    {
                        totMonosacc = iPen + iDoHex + iMan;
                        if (totMonosacc > maxMonosacc)
                        {
                            break;
                        }

                        for (int iHexA = _gParams.MaxHexA.Min; iHexA <= _gParams.MaxHexA.Max; ++iHexA)
                        {
                            totMonosacc = iPen + iDoHex + iMan + iHexA;
                            if (totMonosacc > maxMonosacc)
                            {
                                break;
                            }

                            for (int iHexNac = _gParams.MaxHexNAc.Min; iHexNac <= _gParams.MaxHexNAc.Max; ++iHexNac)
                            {
                                totMonosacc = iPen + iDoHex + iMan + iHexA + iHexNac;
                                if (totMonosacc > maxMonosacc)
                                {
                                    break;
                                }

                                for (int iNeuAc = _gParams.MaxNeuAc.Min; iNeuAc <= _gParams.MaxNeuAc.Max; ++iNeuAc)
                                {
                                    totMonosacc = iPen + iDoHex + iMan + iHexA + iHexNac + iNeuAc;
                                    if (totMonosacc > maxMonosacc)
                                    {
                                        break;
                                    }

                                    for (int iNeuGc = _gParams.MaxNeuGc.Min; iNeuGc <= _gParams.MaxNeuGc.Max; ++iNeuGc)
                                    {
                                        totMonosacc = iPen + iDoHex + iMan + iHexA + iHexNac + iNeuAc + iNeuGc;
                                        if (totMonosacc > maxMonosacc)
                                        {
                                            break;
                                        }

                                        // The three dehydrated-variant loops each run from 0 to 1,
                                        // independent of the HexNAc or NeuAc range.
                                        for (int iHexNAcMinus18 = 0; iHexNAcMinus18 <= 1; ++iHexNAcMinus18)
                                        {
                                            totMonosacc = iPen + iDoHex + iMan + iHexA + iHexNac + iNeuAc + iNeuGc + iHexNAcMinus18;
                                            if (totMonosacc > maxMonosacc)
                                            {
                                                break;
                                            }

                                            for (int iHexNAcMinus36 = 0; iHexNAcMinus36 <= 1; ++iHexNAcMinus36)
                                            {
                                                totMonosacc = iPen + iDoHex + iMan + iHexA + iHexNac + iNeuAc + iNeuGc + iHexNAcMinus18 + iHexNAcMinus36;
                                                if (totMonosacc > maxMonosacc)
                                                {
                                                    break;
                                                }

                                                for (int iNeu5AcMinus18 = 0; iNeu5AcMinus18 <= 1; ++iNeu5AcMinus18)
                                                {
                                                    totMonosacc = iPen + iDoHex + iMan + iHexA + iHexNac + iNeuAc + iNeuGc +
                                                        iHexNAcMinus18 + iHexNAcMinus36 + iNeu5AcMinus18;
                                                    if (totMonosacc > maxMonosacc)
                                                    {
                                                        break;
                                                    }

                                                    // Skips combinations whose counts sum to zero, such
                                                    // as the all-zero start, which would otherwise add a
                                                    // zero-mass entry.
                                                    if (totMonosacc == 0)
                                                    {
                                                        continue;
                                                    }

                                                    // Each dehydrated variant subtracts one or two
                                                    // water molecules (18.0106 each). Example: one HexNAc-18
                                                    // gives 203.0794 - 18.0106 = 185.0688.
                                                    double dMass = iPen * _saccharideMasses[0] + iDoHex * _saccharideMasses[1] 
                                                        + iMan * _saccharideMasses[2] + iHexA * _saccharideMasses[3]
                                                        + iHexNac * _saccharideMasses[4] + iNeuAc * _saccharideMasses[5] + iNeuGc * _saccharideMasses[6]
                                                        + iHexNAcMinus18 * (_saccharideMasses[4] - 18.0105646863)
                                                        + iHexNAcMinus36 * (_saccharideMasses[4] - 36.0211293726)
                                                        + iNeu5AcMinus18 * (_saccharideMasses[5] - 18.0105646863);

                                                    // Only mass and isGlyco are set; rep stays null and
                                                    // the other DeltaMass fields keep their declared
                                                    // defaults.
                                                    deltaMasses.Add(new DeltaMass { mass = dMass, isGlyco = true });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Orders the entries by ascending mass, using the sign of the mass difference.
            // List.Sort is not stable, so entries of equal mass can end up in any order, and
            // duplicates are not removed here.
            deltaMasses.Sort(delegate(DeltaMass x, DeltaMass y) { return Math.Sign(x.mass - y.mass); });

            return deltaMasses;
        }

        /// <summary>
        /// Fills PolySaccharides. A non-empty custom list from the parameters wins and is copied in
        /// unchanged. Otherwise every in-range count combination is enumerated, with its mass taken
        /// as BaseMass plus the sugar units, and each one is kept if it stays within MaxMHPlus and
        /// passes the filters below. This method must run before PolySaccharides is read.
        /// </summary>
        public void CalcPolySaccharides()
        {
            int nSaccharideCount = _saccharideMasses.Length;

            StringBuilder sbName = new StringBuilder();

            // Holds the current count at each loop level; each slot is written as its level is
            // entered and read only when naming. Every slot on the current path is written before
            // the innermost loop reads it, so counts left over from earlier iterations never reach
            // a name.
            int[] sugar_counts_array = new int[nSaccharideCount];

            // Starting mass for every candidate, taken from BaseMass, which keeps the
            // constructor's per-type value (892.3172 for N-linked, 203.0794 for O-linked) unless
            // other code sets it.
            double base_mass = _gParams.BaseMass;

            if (_gParams.CustomPolySaccharideDB != null && _gParams.CustomPolySaccharideDB.Count > 0)
            {
                // Refills the existing list object in place, so references already taken from
                // PolySaccharides see the custom entries; the PolySaccharide objects are the same
                // references the parameters hold, not copies.
                _polySaccharides.Clear();
                _polySaccharides.AddRange(_gParams.CustomPolySaccharideDB);
                return;
            }

            List<PolySaccharide> subList = new List<PolySaccharide>();

            // Pentose
            for (int cmon_sugar_count_1 = _gParams.MaxPentose.Min; cmon_sugar_count_1 <= _gParams.MaxPentose.Max; ++cmon_sugar_count_1)
            {
                double mass_1 = 0;
                mass_1 = base_mass + cmon_sugar_count_1 * _saccharideMasses[0];
                // Mass only grows as a count rises, so exceeding MaxMHPlus ends this level; each
                // deeper level repeats the same test on its own running mass.
                if (mass_1 > _gParams.MaxMHPlus)
                    break;

                sugar_counts_array[0] = cmon_sugar_count_1;

                // DeOxyHexose
                for (int cmon_sugar_count_2 = _gParams.MaxDeOxyHexose.Min; cmon_sugar_count_2 <= _gParams.MaxDeOxyHexose.Max; ++cmon_sugar_count_2)
                {
                    double mass_2 = 0;
                    mass_2 = base_mass + cmon_sugar_count_1 * _saccharideMasses[0]
                        + cmon_sugar_count_2 * _saccharideMasses[1];
                    if (mass_2 > _gParams.MaxMHPlus)
                        break;

                    sugar_counts_array[1] = cmon_sugar_count_2;

                    // Manose
                    for (int cmon_sugar_count_3 = _gParams.MaxManose.Min; cmon_sugar_count_3 <= _gParams.MaxManose.Max; ++cmon_sugar_count_3)
                    {
                        double mass_3 = 0;
                        mass_3 = base_mass + cmon_sugar_count_1 * _saccharideMasses[0]
                            + cmon_sugar_count_2 * _saccharideMasses[1] + cmon_sugar_count_3 * _saccharideMasses[2];
                        if (mass_3 > _gParams.MaxMHPlus)
                            break;

                        sugar_counts_array[2] = cmon_sugar_count_3;

                        // HexA
                        for (int cmon_sugar_count_4 = _gParams.MaxHexA.Min; cmon_sugar_count_4 <= _gParams.MaxHexA.Max; ++cmon_sugar_count_4)
                        {
                            double mass_4 = 0;
                            mass_4 = base_mass + cmon_sugar_count_1 * _saccharideMasses[0]
                                            + cmon_sugar_count_2 * _saccharideMasses[1]
                                            + cmon_sugar_count_3 * _saccharideMasses[2]
                                            + cmon_sugar_count_4 * _saccharideMasses[3];
                            if (mass_4 > _gParams.MaxMHPlus)
                                break;

                            sugar_counts_array[3] = cmon_sugar_count_4;

                            // HexNAc
                            for (int cmon_sugar_count_5 = _gParams.MaxHexNAc.Min; cmon_sugar_count_5 <= _gParams.MaxHexNAc.Max; ++cmon_sugar_count_5)
                            {
                                double mass_5 = 0;
                                mass_5 = base_mass + cmon_sugar_count_1 * _saccharideMasses[0]
                                                + cmon_sugar_count_2 * _saccharideMasses[1]
                                                + cmon_sugar_count_3 * _saccharideMasses[2]
                                                + cmon_sugar_count_4 * _saccharideMasses[3]
                                                + cmon_sugar_count_5 * _saccharideMasses[4];
                                if (mass_5 > _gParams.MaxMHPlus)
                                    break;

                                // Composition filter for N-linked. Because && binds tighter than
                                // ||, O-linked always passes. N-linked needs Man plus HexNAc above
                                // zero and a deoxyhexose count below that sum. Example: DeoxyHex 2
                                // with Man 1 and HexNAc 0 fails (3 > 1), so the NeuAc and NeuGc
                                // loops never run for it.
                                if (_gParams.GType != GlycoType.N_LINKED || cmon_sugar_count_3 + cmon_sugar_count_5 != 0 && cmon_sugar_count_2 + 1 <= cmon_sugar_count_3 + cmon_sugar_count_5)
                                {
                                    sugar_counts_array[4] = cmon_sugar_count_5;
                                    for (int cmon_sugar_count_6 = _gParams.MaxNeuAc.Min; cmon_sugar_count_6 <= _gParams.MaxNeuAc.Max; ++cmon_sugar_count_6)
                                    {
                                        double mass_6 = 0;
                                        mass_6 = base_mass + cmon_sugar_count_1 * _saccharideMasses[0]
                                                        + cmon_sugar_count_2 * _saccharideMasses[1]
                                                        + cmon_sugar_count_3 * _saccharideMasses[2]
                                                        + cmon_sugar_count_4 * _saccharideMasses[3]
                                                        + cmon_sugar_count_5 * _saccharideMasses[4]
                                                        + cmon_sugar_count_6 * _saccharideMasses[5];
                                        if (mass_6 > _gParams.MaxMHPlus)
                                            break;

                                        sugar_counts_array[5] = cmon_sugar_count_6;
                                        for (int cmon_sugar_count_7 = _gParams.MaxNeuGc.Min; cmon_sugar_count_7 <= _gParams.MaxNeuGc.Max; ++cmon_sugar_count_7)
                                        {
                                            double mass_7 = 0;
                                            mass_7 = base_mass + cmon_sugar_count_1 * _saccharideMasses[0]
                                                            + cmon_sugar_count_2 * _saccharideMasses[1]
                                                            + cmon_sugar_count_3 * _saccharideMasses[2]
                                                            + cmon_sugar_count_4 * _saccharideMasses[3]
                                                            + cmon_sugar_count_5 * _saccharideMasses[4]
                                                            + cmon_sugar_count_6 * _saccharideMasses[5]
                                                            + cmon_sugar_count_7 * _saccharideMasses[6];
                                            if (mass_7 > _gParams.MaxMHPlus)
                                                break;

                                            sugar_counts_array[6] = cmon_sugar_count_7;

                                            // Leaves out combinations whose only units, if any,
                                            // are pentoses; the pentose count is not in this sum,
                                            // so Pent2 on its own is skipped just like the empty
                                            // combination.
                                            if (cmon_sugar_count_6 + cmon_sugar_count_5 + cmon_sugar_count_4
                                                + cmon_sugar_count_3 + cmon_sugar_count_2 + cmon_sugar_count_7 == 0)
                                                continue;

                                            // An N-linked pruning rule on the Man, HexNAc, NeuAc
                                            // and NeuGc counts. Example: Man 3, HexNAc 1, NeuAc 1
                                            // is skipped.
                                            if (_gParams.GType == GlycoType.N_LINKED &&
                                                cmon_sugar_count_5 <= 2 && cmon_sugar_count_3 > 2 &&
                                                (cmon_sugar_count_6 != 0 || cmon_sugar_count_7 != 0))
                                                continue;

                                            // Create new PolySaccharide
                                            sbName.Length = 0;
                                            // Appends each non-zero count in array order, then +
                                            // and SugarBaseName. Example: Man 1 and HexNAc 2 with
                                            // a SugarBaseName of Core give Man1HexNAc2+Core.
                                            for (int iSugarName = 0; iSugarName < nSaccharideCount; ++iSugarName)
                                            { 
                                                if (sugar_counts_array[iSugarName] != 0)
                                                    sbName.AppendFormat("{0}{1}", _saccharideNames[iSugarName], sugar_counts_array[iSugarName]);
                                            }
                                            sbName.Append("+" + _gParams.SugarBaseName);

                                            // The stored mass is mass_7, which already includes
                                            // the base mass. Example: the N-linked default base
                                            // 892.3172 plus one Man at 162.0528 gives 1054.3700.
                                            subList.Add(new PolySaccharide { Mass = mass_7, Name = sbName.ToString() });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Replaces _polySaccharides with a new list built by passing subList to the Unique
            // helper, together with a comparison that orders two entries by the sign of their mass
            // difference.
            _polySaccharides = subList.Unique(delegate(PolySaccharide x, PolySaccharide y) { return Math.Sign(x.Mass - y.Mass); }).ToList();
        }
    }
}
