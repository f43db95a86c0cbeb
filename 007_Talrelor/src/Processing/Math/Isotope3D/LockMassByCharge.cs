/*
 * Applies a charge-dependent mass correction to the charge clusters of the precursor and product
 * AMRT entries, then reassigns each entry's MHPlus. ApplyAdditionalLockMass first uses the mapper
 * to build a flag table of the charges to correct. It then walks every cluster. In flagged
 * clusters, each isotope's accurate m/z is rewritten through the mapper, and the cluster's MHPlus
 * is recomputed from its first two isotopes by CalcMWHPlusAvg and MzToMHPlus. Across all clusters
 * of an entry, the entry takes the MHPlus of the cluster that holds its most intense isotope.
 */
using System;
using System.Collections.Generic;
using Talrelor.Processing.Math.Models;
using System.Linq;
using Talrelor.Processing.Math.PeakListGen.ME;
using Talrelor.IADBs;

namespace Talrelor.Processing.Math.Isotope3D
{
    internal class LockMassByCharge
    {
        private IChargeStateMassMapper _accurateChargeMassMapper=null;
        private const double C13_MINUS_C12_MASS_AMU = 1.0033548378;
        private const double PROTON_MASS_AMU = 1.007276467;

        public LockMassByCharge(IChargeStateMassMapper accurateChargeMassMapper)
        {
            _accurateChargeMassMapper = accurateChargeMassMapper;
            
        }

        public void ApplyAdditionalLockMass(List<AMRT> precursors, List<AMRT> products)
        {
            List<int> chargeList = _accurateChargeMassMapper.AvailableLockMassCharges();
            // Flags are indexed directly by charge number, and the delegate supplies false for
            // charges never set.
            AutoGrowList<Boolean> chargeFlags = new AutoGrowList<Boolean>(2, delegate { return false; });
            int numDistinctCharges = 0;
            int defaultLM = _accurateChargeMassMapper.DefaultLMChargeState();
            if (defaultLM > 0)
            {
                chargeFlags[defaultLM] = true;
                numDistinctCharges++;
            }
            // Counts the default charge plus every other distinct positive charge the mapper
            // lists. The flag check skips duplicates and values that are zero or negative.
            foreach (int curCharge in chargeList)
            {
                if (curCharge > 0 && chargeFlags[curCharge] == false)
                {
                    chargeFlags[curCharge] = true;
                    numDistinctCharges++;
                }
            }
            // Clearing the default charge after counting leaves only the extra charges flagged, so
            // clusters at the default charge are not corrected here.
            if (defaultLM > 0)
            {
                chargeFlags[defaultLM] = false;
            }

            // With one distinct charge or none, nothing is corrected and no MHPlus is reassigned.
            if (numDistinctCharges > 1)
            {
                foreach (AMRT curAMRT in precursors.Concat(products))
                {
                    ChargeCluster bestCluster = null;
                    float curBestInten = float.MinValue;
                    foreach (ChargeCluster curCluster in curAMRT.chargeClusters)
                    {
                        int curZ = curCluster.charge;
                        if (chargeFlags[curZ])
                        {
                            foreach (IsotopeWrapper iso in curCluster.isotopes)
                            {
                                double mono_m_z = iso.peakProperties.accurateM_z;
                                // The corrected m/z overwrites the stored value before MHPlus is
                                // recomputed below, so CalcMWHPlusAvg sees the corrected values.
                                double new_m_z = _accurateChargeMassMapper.LMCorrectionCrossCharge(curZ, mono_m_z, (float)iso.peakProperties.RetentionTime);
                                iso.peakProperties.accurateM_z = new_m_z;
                                if (iso.intenCorrected > curBestInten)
                                {
                                    curBestInten = iso.intenCorrected;
                                    bestCluster = curCluster;
                                }
                            }
                            // A cluster with a single isotope falls back to that isotope's MHPlus
                            // alone.
                            curCluster.MHPlus = CalcMWHPlusAvg(curCluster.isotopes[0], curCluster.isotopes.Count > 1 ? curCluster.isotopes[1] : null, curZ);
                        }
                        else
                        {
                            // Unflagged clusters keep their existing MHPlus but still compete for
                            // the most intense isotope.
                            foreach (IsotopeWrapper iso in curCluster.isotopes)
                            {
                                if (iso.intenCorrected > curBestInten)
                                {
                                    curBestInten = iso.intenCorrected;
                                    bestCluster = curCluster;
                                }
                            }
                        }
                    }
                    curAMRT.MHPlus = bestCluster.MHPlus;
                }
            }
        }

        /// <summary>
        /// Converts m/z to singly protonated mass and removes one 13C spacing per isotope step. For
        /// example, m/z 500.0 at charge 2, isotope 1 gives 997.98937.
        /// </summary>
        double MzToMHPlus(double m_z, int charge, int isotope)
        {
            return (m_z - PROTON_MASS_AMU) * charge - C13_MINUS_C12_MASS_AMU * isotope + PROTON_MASS_AMU;
        }

        /// <summary>
        /// Returns the intensity-weighted mean of the two isotopes' MHPlus. For example, 1000.000
        /// at intensity 3 and 1000.004 at intensity 1 give 1000.001.
        /// </summary>
        private double CalcMWHPlusAvg(IsotopeWrapper iso1, int isoIndex1, IsotopeWrapper iso2, int isoIndex2, int Znum)
        {
            double MHPlus1 = MzToMHPlus(iso1.peakProperties.accurateM_z, Znum, isoIndex1);
            if (iso2 != null)
            {
                double MHPlus2 = MzToMHPlus(iso2.peakProperties.accurateM_z, Znum, isoIndex2);
                double totalInten = iso1.intenCorrected + iso2.intenCorrected;
                double MHPlusAvg = (iso1.intenCorrected * MHPlus1 + iso2.intenCorrected * MHPlus2) / totalInten;
                return MHPlusAvg;
            }
            else
            {
                return MHPlus1;
            }

        }
        private double CalcMWHPlusAvg(IsotopeWrapper iso1, IsotopeWrapper iso2, int Znum)
        {
            // When iso2 is null, its index is passed as 1 but never read.
            return CalcMWHPlusAvg(iso1, iso1.isotopeNumber, iso2, iso2 != null ? iso2.isotopeNumber : 1, Znum);
        }
    }
}
