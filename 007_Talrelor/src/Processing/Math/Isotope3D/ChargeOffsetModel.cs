/*
 * Estimates and removes systematic mass offsets between charge states of the same analyte.
 * CalculateChargeOffsets pairs isotopes of the same number between a reference charge cluster (2,
 * or 1 when charge 2 is not calibrated) and each other charge cluster of every precursor and
 * product. It turns each pair into a ppm difference of singly charged masses and stores a median
 * per charge in the _chargeOffset array. ApplyOffsets reads that array, rescales accurate m/z for
 * the chosen charges, and recomputes each rescaled cluster's MH+ from its lowest two isotopes. It
 * then copies to each AMRT the MH+ of the cluster holding its most intense isotope.
 * CalculateChargeOffsets must run first, or ApplyOffsets uses the initial two-entry zero array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using Talrelor.IADBs;
using Talrelor.Processing.Math.Models;
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Flags that decide whether ApplyOffsets runs and which charges it rescales; z2Calibrated also
    /// picks the reference charge.
    /// </summary>
    public class ChargeOffsetModelParameters
    {
        public bool z1Calibrated;
        public bool z2Calibrated;
        public bool disableZOffset;
        public bool IsADC;
        public ChargeOffsetModelParameters()
        {
        }

    }
    class ChargeOffsetModel
    {
        private const double ProtonMass = 1.007276467;
        private const double IsotopeSpacing = 1.0033548378;

        private StatusReporterAdapter _reporter;
        private ChargeOffsetModelParameters _params;
        /// <summary>
        /// ppm offset per charge index, written by CalculateChargeOffsets and read by ApplyOffsets.
        /// </summary>
        private double[] _chargeOffset = new double[2];

        public ChargeOffsetModel(IStatusReporter reporter, ChargeOffsetModelParameters parameters)
        {
            _reporter = new StatusReporterAdapter(reporter);
            _params = parameters;
        }

        /// <summary>
        /// Writes one CSV row per adjacent pair of charge clusters in each good precursor with at
        /// least two clusters, giving the first cluster's charge and its mobility divided by the
        /// next cluster's.
        /// </summary>
        private void DriftRatioDiagnostic(List<AMRT> precursors)
        {
            var goodPrecursors = from precursor in precursors where precursor.isGood && precursor.chargeClusters.Count > 1 select precursor;
            AutoGrowList<List<double>> ratios = new AutoGrowList<List<double>>();
            using (StreamWriter writer = File.CreateText("c:\\temp\\driftRatios.csv"))
            {
                StringBuilder line = new StringBuilder();
                line.AppendFormat("charge, driftRatio");
                writer.WriteLine(line.ToString());
                foreach (AMRT precursor in goodPrecursors)
                {
                    for (int i = 0; i < precursor.chargeClusters.Count - 1; i++)
                    {
                        double ratio = precursor.chargeClusters[i].Mobility / precursor.chargeClusters[i + 1].Mobility;
                        line.Length = 0;
                        line.AppendFormat("{0},{1}", precursor.chargeClusters[i].charge, ratio);
                        writer.WriteLine(line.ToString());
                    }
                }
                
            }

        }

        public double[] CalculateChargeOffsets( List<AMRT> precursors, List<AMRT> products )
        {
            AutoGrowList<List<Pair<float, double>>> offsetsByCharge = new AutoGrowList<List<Pair<float, double>>>(10, () => new List<Pair<float, double>>());

            int chargeToCalc = 2;

            if (_params.z2Calibrated == false)
            {
                chargeToCalc = 1;
            }

            // Progress counts one step per AMRT across both lists.
            _reporter.SetupProgressIteration(1, precursors.Count + products.Count);
            _reporter.ReportDescription("Calculate Charge Offset");

            foreach (AMRT amrt in precursors.Concat(products))
            {
                _reporter.IncrementProgress();
                ChargeCluster zCluster = null;

                // 2 ==> Zcluster
                foreach (ChargeCluster cluster in amrt.chargeClusters)
                {
                    if (cluster.charge == chargeToCalc)
                    {
                        zCluster = cluster; //Zcluster
                        break;
                    }
                }
                if (zCluster != null)
                {
                    // Reference isotopes are indexed by isotope number so that matching numbers in
                    // other clusters are found directly; gaps stay null.
                    int max = zCluster.isotopes.Select(iso => iso.isotopeNumber).Max();
                    IsotopeWrapper[] refIsotopesByNumber = new IsotopeWrapper[max + 1];
                    foreach (IsotopeWrapper isotope in zCluster.isotopes)
                    {
                        refIsotopesByNumber[isotope.isotopeNumber] = isotope;
                    }
                    foreach (ChargeCluster otherCluster in amrt.chargeClusters)
                    {
                        if (otherCluster.charge != chargeToCalc)
                        {
                            foreach (IsotopeWrapper iso in otherCluster.isotopes)
                            {
                                int isoNum = iso.isotopeNumber;
                                if (isoNum <= max && refIsotopesByNumber[isoNum] != null)
                                {
                                    IsotopeWrapper iso1 = refIsotopesByNumber[isoNum];
                                    // Both peaks become singly charged masses: m/z times z, minus
                                    // (z-1) protons. For example, a reference z=2 peak at 500.5
                                    // gives 999.99272 and a z=3 peak at 334.0 gives 999.98545, so
                                    // the offset is about -7.3 ppm, since 10e5 is one million.
                                    double m_1 = iso1.peakProperties.Mass * chargeToCalc - ((chargeToCalc - 1) * ProtonMass);
                                    double m_2 = iso.peakProperties.Mass * otherCluster.charge - ((otherCluster.charge - 1) * ProtonMass);
                                    double offset = 10e5 * (m_2 - m_1) / m_1;
                                    // Each offset is weighted by the smaller intensity of the pair
                                    // and filed under the other cluster's charge.
                                    offsetsByCharge[otherCluster.charge].Add(PairUtil.MakePair<float, double>(System.Math.Min(iso1.intenCorrected, iso.intenCorrected), offset));
                                }
                            }
                        }
                    }
                }
            }
            // One slot per charge index; charges without pairs, including the reference charge,
            // stay 0.
            _chargeOffset = new double[offsetsByCharge.Count];
            offsetsByCharge.ForEach((List<Pair<float, double>> list) =>
                {
                    // Sorts the most intense pairs first, so Take(100) below keeps the 100
                    // strongest.
                    list.Sort((x, y) => System.Math.Sign(y.First - x.First));
                });
            int charge = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0,7} {1,7} {2,7}", "Charge", "Count", "Offset(ppm)\n");
            _reporter.LogOutputMessage(sb.ToString());
            foreach (List<Pair<float, double>> list in offsetsByCharge)
            {
                if( list.Count > 0 )
                {
                    sb.Length = 0;
                    List<Pair<float, double>> tmplist = list.Take(100).ToList();
                    // Offsets are sorted descending for the median; the direction does not change
                    // the middle value.
                    tmplist.Sort((x, y) => System.Math.Sign(y.Second - x.Second));
                    // Median of up to 100 offsets. E.g. offsets 1, 2, 3, 4 give medianIndex = 1 and (2 + 3)
                    // / 2 = 2.5; with an odd count the middle one is taken.
                    int medianIndex = (tmplist.Count - 1) / 2;
                    double chargeoffset = 0;
                    if (tmplist.Count % 2 == 1)
                    {
                        chargeoffset = tmplist[medianIndex].Second;
                    }
                    else
                    {
                        chargeoffset = (tmplist[medianIndex].Second + tmplist[medianIndex + 1].Second) / 2;
                    }
                    _chargeOffset[charge] = chargeoffset;
                    sb.AppendFormat("{0,7} {1,7} {2,7}\n", charge, list.Count, chargeoffset.ToString("F1"));
                    _reporter.LogOutputMessage(sb.ToString());
                }
                // Advances for empty lists too, so charge stays equal to the list's index.
                ++charge;
            }

            _reporter.ReportProgress(100);

            return _chargeOffset;
        }

        /// <summary>
        /// Takes the neutral mass as m/z minus a proton times charge, shifts it back by the isotope
        /// number in isotope spacings, then adds one proton. For example, m/z 500.5 at charge 2 and
        /// isotope 1 gives about 998.9894.
        /// </summary>
        private double MzToMHPlus(double m_z, int charge, int isotope)
        {
            double MH = (m_z - ProtonMass) * charge - (IsotopeSpacing * isotope) + ProtonMass;
            return MH;
        }
        private double CalcMWHPlusAvg(IsotopeWrapper iso1, int isoIndex1, IsotopeWrapper iso2, int isoIndex2, int Znum)
        {
            double MHPlus1 = MzToMHPlus(iso1.peakProperties.Mass, Znum, isoIndex1);
            if (iso2 != null)
            {
                double MHPlus2 = MzToMHPlus(iso2.peakProperties.Mass, Znum, isoIndex2);
                double totalIntensity = iso1.intenCorrected + iso2.intenCorrected;
                // Intensity-weighted mean of the two estimates, so the stronger isotope counts
                // more.
                double pkZAvgMHPlus = ((iso1.intenCorrected * MHPlus1) + (iso2.intenCorrected * MHPlus2)) / totalIntensity;
                return pkZAvgMHPlus;
            }
            return MHPlus1;
        }
        private double CalcMWHPlusAvg(IsotopeWrapper iso1, IsotopeWrapper iso2, int Znum)
        {
            // With no second isotope, index 1 is passed but only MHPlus1 is returned.
            return CalcMWHPlusAvg(iso1, iso1.isotopeNumber, iso2, iso2 != null ? iso2.isotopeNumber : 1, Znum);
        }

        public void ApplyOffsets( List<AMRT> precursors, List<AMRT> products )
        {

            // ADC data and the disable flag both return before any m/z is changed.
            if( _params.IsADC )
            {
                _reporter.LogOutputMessage("*******Charge Offset application disabled for adc data******\n");
                return;
            }
            if (_params.disableZOffset)
            {
                _reporter.LogOutputMessage("*******Charge Offset application disabled******\n");
                return;
            }
            double[] chargeOffsets = new double[_chargeOffset.Length];
            // ppm offsets become multipliers that remove them; for example, 5 ppm gives 0.999995.
            // Index 0 stays 0 because the loop starts at 1.
            for (int i = 1; i < _chargeOffset.Length; i++)
            {
                chargeOffsets[i] = 1 - _chargeOffset[i] / 10e5;
            }

            // Charge 1 is rescaled only when it is not calibrated, and charge 2 only when charge 1
            // is calibrated and charge 2 is not. Higher charges are rescaled whenever an offset
            // exists for them.
            bool applyZ1 = !_params.z1Calibrated;
            bool applyZ2 = _params.z1Calibrated && !_params.z2Calibrated;

            _reporter.SetupProgressIteration(1, precursors.Count + products.Count);
            _reporter.ReportDescription("Apply Charge Offset");

            foreach (AMRT amrt in precursors.Concat(products))
            {
                _reporter.IncrementProgress();
                ChargeCluster MHPlusChargeCluster = null;
                // Reset per AMRT but shared across its clusters, so the chosen cluster holds the
                // single most intense isotope found in any branch.
                float maxPkZ = float.MinValue;
                foreach (ChargeCluster cluster in amrt.chargeClusters)
                {
                    int charge_val = cluster.charge;
                    // Charges beyond the offset array are not rescaled but still compete for the
                    // most intense isotope.
                    if (charge_val < chargeOffsets.Length)
                    {
                        double chargeOffset = chargeOffsets[charge_val];
                        if ((charge_val > 2) || (charge_val == 1 && applyZ1 == true) || (charge_val == 2 && applyZ2 == true))
                        {
                            //compute MHPlus using only the 1st 2 isotopes, if they exist
                            IsotopeWrapper minIsoFromCharge = null;
                            IsotopeWrapper next_iso = null;
                            int minIsotopeNum = int.MaxValue;
                            int minIsotopeNum2 = int.MaxValue;

                            foreach (IsotopeWrapper isotope in cluster.isotopes)
                            {
                                isotope.peakProperties.accurateM_z = isotope.peakProperties.accurateM_z * chargeOffset;
                                // Tracks the lowest isotope number and keeps a successor only if
                                // it is exactly one higher, whatever order the isotopes arrive in.
                                // Order 1, 0 ends with 0 as lowest and 1 as next; order 2, 0, 1
                                // drops 2 and picks up 1 later.
                                if (isotope.isotopeNumber < minIsotopeNum)
                                {
                                    if (minIsotopeNum == isotope.isotopeNumber + 1)
                                    {
                                        minIsotopeNum2 = minIsotopeNum;
                                        next_iso = minIsoFromCharge;
                                    }

                                    minIsotopeNum = isotope.isotopeNumber;
                                    minIsoFromCharge = isotope;
                                    if (minIsotopeNum2 != minIsotopeNum + 1)
                                    {
                                        minIsotopeNum2 = int.MaxValue;
                                        next_iso = null;
                                    }
                                }
                                if (isotope.isotopeNumber == minIsotopeNum + 1)
                                {
                                    next_iso = isotope;
                                    minIsotopeNum2 = isotope.isotopeNumber;
                                }
                                if (isotope.intenCorrected > maxPkZ)
                                {
                                    maxPkZ = isotope.intenCorrected;
                                    MHPlusChargeCluster = cluster;
                                }
                            }
                            // MH+ is recomputed from peakProperties.Mass of at most the lowest two
                            // consecutive isotopes.
                            cluster.MHPlus = CalcMWHPlusAvg(minIsoFromCharge, next_iso, charge_val);
                        }
                        else
                        {
                            foreach (IsotopeWrapper isotope in cluster.isotopes)
                            {
                                if (isotope.intenCorrected > maxPkZ)
                                {
                                    maxPkZ = isotope.intenCorrected;
                                    MHPlusChargeCluster = cluster;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (IsotopeWrapper isotope in cluster.isotopes)
                        {
                            if (isotope.intenCorrected > maxPkZ)
                            {
                                maxPkZ = isotope.intenCorrected;
                                MHPlusChargeCluster = cluster;
                            }
                        }
                    }
                }
                // A chosen cluster that was not rescaled supplies the MHPlus it already had, and
                // an AMRT with no isotopes keeps its own.
                if (MHPlusChargeCluster != null)
                {
                    amrt.MHPlus = MHPlusChargeCluster.MHPlus;
                }
            }
            _reporter.ReportProgress(100);
        }
    }
}
