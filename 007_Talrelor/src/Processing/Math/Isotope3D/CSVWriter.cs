/*
 * Writes two CSV reports from assembled AMRT results. SaveAmrts writes one row per isotope ion of
 * every AMRT across two acquisition functions, and SaveBinningFile writes one row per pairing of a
 * precursor charge cluster with a product. Each method first builds a header whose optional
 * columns depend on _params.HasMobility or _params.IsADC, then reuses one StringBuilder per row,
 * so every row must append the same columns in the same order as its header. Peak m/z values are
 * converted to singly protonated MH+ through MzToMHPlus. Progress goes to the shared reporter as
 * one increment per AMRT or precursor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Talrelor.Schema;
using AMRT = Talrelor.Processing.Math.Models.AMRT;
using ChargeCluster = Talrelor.Processing.Math.Models.ChargeCluster;
using Talrelor.Utilities;
using Talrelor.Processing.Math.Models;

namespace Talrelor.Processing.Math.Isotope3D
{
    internal class CSVWriter
    {
        /// <summary>
        /// Mass step between neighbouring isotope peaks, removed once per isotope number so that
        /// isotope N is shifted back onto the monoisotopic mass.
        /// </summary>
        private const double C13_MINUS_C12_MASS_AMU = 1.0033548378;
        /// <summary>
        /// Proton mass, removed to get the neutral mass per charge and added back once to express
        /// the result as MH+.
        /// </summary>
        private const double PROTON_MASS_AMU = 1.007276467;

        /// <summary>
        /// These collaborators are set only in the constructor. _reader supplies PeakEx detail by
        /// mass peak ID and _isotopeModel supplies the expected isotope ratios.
        /// </summary>
        private StatusReporterAdapter _reporter;
        private InputParams _params;
        private ApexBinaryReader _reader;
        private IIsotopeModel _isotopeModel;

        public CSVWriter(StatusReporterAdapter reporter, InputParams inparams, ApexBinaryReader reader, IIsotopeModel isotopeModel)
        {
             _reporter = reporter;
            _params = inparams;
            _reader = reader;
            _isotopeModel = isotopeModel;
        }

        /// <summary>
        /// Combines the MH+ of the first two isotopes of a charge cluster, weighted by
        /// intenCorrected. For example, intensities 300 and 100 with MH+ values 1000.000 and
        /// 1000.004 give (300000 + 100000.4) / 400 = 1000.001. With no second isotope it returns
        /// the first isotope's MH+ unchanged.
        /// </summary>
        private double CalcMWHPlusAvg(IsotopeWrapper iso1, int isoIndex1, IsotopeWrapper iso2, int isoIndex2, int Znum)
        {
            double mh1 = MzToMHPlus(iso1.peakProperties.Mass, Znum, isoIndex1);
            if (iso2 != null)
            {
                double mh2 = MzToMHPlus(iso2.peakProperties.Mass, Znum, isoIndex2);
                // If the two corrected intensities sum to zero, this division has no finite
                // result.
                double inten_sum = iso1.intenCorrected + iso2.intenCorrected;
                double mh_avg = (((iso1.intenCorrected * mh1) + (iso2.intenCorrected * mh2)) / inten_sum);
                return mh_avg;
            }
            return mh1;
        }

        private double CalcMWHPlusAvg(IsotopeWrapper iso1, IsotopeWrapper iso2, int Znum)
        {
            // When iso2 is null the index 1 is passed only to fill the argument, because the
            // callee reads isoIndex2 only when iso2 is present.
            return CalcMWHPlusAvg(iso1, iso1.isotopeNumber, iso2, iso2 != null ? iso2.isotopeNumber : 1, Znum);
        }

        /// <summary>
        /// Converts an m/z to MH+ by removing one proton, multiplying by charge, removing the
        /// isotope offset and adding one proton. For example, m/z 500.5 at charge 2, isotope 1
        /// gives (500.5 - 1.007276467) * 2 = 998.985447066, minus 1.0033548378 = 997.982092228,
        /// plus 1.007276467 = 998.989368695.
        /// </summary>
        private double MzToMHPlus(double m_z, int charge, int isotope)
        {
            return (m_z - PROTON_MASS_AMU) * charge - C13_MINUS_C12_MASS_AMU * isotope + PROTON_MASS_AMU;
        }

        /// <summary>
        /// amrts is indexed by function, so it must hold at least two lists, one at index 0 and one
        /// at index 1. Each AMRT contributes one row per ion across all of its charge clusters.
        /// When writeAllIonsToCSV is false, AMRTs with a negative ID are left out.
        /// </summary>
        public void SaveAmrts(List<AMRT>[] amrts, string file, bool writeAllIonsToCSV)
        {
            _reporter.ReportDescription("Write CSV File");
            // The total is one step per AMRT in both lists plus one. Skipped AMRTs still advance
            // the progress, and the final ReportProgress(100) closes it.
            _reporter.SetupProgressIteration(1, amrts[0].Count + amrts[1].Count + 1);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            StringBuilder sb = new StringBuilder(2048);
            using (StreamWriter writer = new StreamWriter(file))
            {
                // Automatic flushing is off, so rows build up in the writer's buffer. The header
                // is flushed right away, and the rest is flushed when the using block disposes the
                // writer.
                writer.AutoFlush = false;
                sb.Length = 0;
                // Thirteen fixed AMRT-level columns. They must match the first AppendFormat of
                // each row below.
                sb.Append("Function,spectrumID,isBinned,rt_min,rtErr,mwHPlus,errPPM,charge,Intensity,Counts,errCounts,pep_numIons,clusterID");
                // Every conditional header column here is paired with a conditional append in the
                // row code that tests the same flag. Changing one side without the other shifts
                // every later column.
                if (_params.HasMobility)
                {
                    sb.Append(",clust_drift,clust_driftErr");
                }
                    sb.Append(",charge_numIons");
                sb.Append(",isFid,ion_ID,ion_z,ion_iso,charge_mwHPlus,ion_rt,ion_rtSd,ion_chFWHM");  
                sb.Append(",ion_area");
                if (_params.IsADC)
                {
                    sb.Append(",ion_counts");
                }
                sb.Append(",ion_intenSD");
                sb.Append(",ion_m_z,ion_m_zUncal,ion_m_zSD,ion_msFWHM,ion_satFlag");
                if (_params.HasMobility)
                {
                    sb.Append(",ion_drift,ion_driftFWHM,ion_driftSD,ion_deltaDrift,ion_drSNR");
                }
                sb.Append(",ion_deltaPPM,ion_deltaT,ion_msSNR,ion_chSNR,ion_clusterDeltaPPM");
                sb.Append(",ion_iso_ID,ion_iso_deltaPPM,ion_iso_deltaT");
                if (_params.HasMobility)
                {
                    sb.Append(",ion_iso_deltaDrift");
                }
                sb.Append(",ion_nonZeroElementCount,ion_centerSumResponse,ion_innerElementCount");
                sb.Append(",ion_ratio12C,Model,ratioToModel");
                sb.Append(Environment.NewLine);
                writer.Write(sb.ToString());
                writer.Flush();

                var empty = new IsotopeWrapper[0];
                for (int function = 0; function < 2; function++)
                {
                    List<AMRT> amrtList = amrts[function];
                    // Function is an enum whose value is the loop index plus one. The returned
                    // array is indexed directly by MassPeakID, so every ion's peak ID must fall
                    // inside it.
                    PeakEx[] idPeaks = _reader.GetPeakEx((Function)(function+1));
                    foreach (AMRT amrt in amrtList)
                    {
                        _reporter.IncrementProgress();
                        if (amrt.amrtID < 0 && writeAllIonsToCSV == false)
                        {
                            continue;
                        }
                        // The expected isotope pattern is chosen by the AMRT's MH+ and later gives
                        // the model ratio for each ion's isotope number.
                        IIsotopePattern pattern = _isotopeModel.GetIsotopePatternByMass(amrt.MHPlus);

                        // Finds the mass peak ID of the most intense ion, by intenCorrected, over
                        // all charge clusters of the AMRT. That peak is the only row flagged isFid
                        // for a binned AMRT. First() throws if the AMRT has no ions at all.
                        UInt32 AMRT_Base_MassPeakID = amrt.chargeClusters.SelectMany(c => c.isotopes, (c, ion) => new { c, ion })
                            .OrderByDescending(a => a.ion.intenCorrected).Select(a => a.ion.peakProperties.MassPeakID).First();

                        ChargeCluster baseKnownMassChargeCluster = null;
                        IsotopeWrapper[] baseCharge2Cluster = empty;
                        foreach (var cc in amrt.chargeClusters)
                        {
                            if (cc.charge == 2)
                            {
                                baseKnownMassChargeCluster = cc;
                            }
                        }
                        if (baseKnownMassChargeCluster != null)
                        {
                            var count = baseKnownMassChargeCluster.isotopes.Count;
                            var max = baseKnownMassChargeCluster.isotopes[0].isotopeNumber + count - 1;
                            var c2Isotopes = new IsotopeWrapper[max + 1];
                            foreach (IsotopeWrapper curIso in baseKnownMassChargeCluster.isotopes)
                            {
                                c2Isotopes[curIso.isotopeNumber] = curIso;
                            }
                            baseCharge2Cluster = c2Isotopes;
                        }

                        // Total ion count over all charge clusters. It is written as pep_numIons
                        // on every row of a binned AMRT.
                        int num_ions = amrt.chargeClusters.SelectMany(c => c.isotopes, (c, i) => i).Count();
                        // This variable is reset for each AMRT, so the first charge cluster of an
                        // AMRT never has a matching isotope from a previous cluster.
                        ChargeCluster prevChargeCluster = null;
                        foreach (ChargeCluster cc in amrt.chargeClusters)
                        {
                            // Computed once per cluster from its first two isotopes and reused by
                            // every ion row of that cluster, both as charge_mwHPlus and as the
                            // reference for ion_clusterDeltaPPM.
                            double mh_plus_avg = CalcMWHPlusAvg(cc.isotopes[0], cc.isotopes.Count > 1 ? cc.isotopes[1] : null, cc.charge);
                            // The intensity of the cluster's first isotope is the denominator of
                            // each ion's area ratio, so that first ion itself always gets a ratio
                            // of 1.
                            float cc_base_intensity = cc.isotopes[0].intenCorrected;
                            foreach (IsotopeWrapper ion in cc.isotopes)
                            {
                                IsotopeWrapper curSubIso = null;
                                if (prevChargeCluster != null)
                                {
                                    // Looks up the ion with the same isotope number in the
                                    // previous charge cluster. That cluster's isotopes are taken
                                    // as consecutive from isotopes[0].isotopeNumber. For example,
                                    // if the previous cluster starts at isotope 1 and holds 3
                                    // entries, isotope 2 maps to index 1, while isotope 0 gives -1
                                    // and finds no match.
                                    int cur_iso_num = ion.isotopeNumber - prevChargeCluster.isotopes[0].isotopeNumber;
                                    if (cur_iso_num >= 0 && cur_iso_num < prevChargeCluster.isotopes.Count)
                                    {
                                        curSubIso = prevChargeCluster.isotopes[cur_iso_num];
                                    }
                                }

                                sb.Length = 0;

                                PeakEx idPeak = idPeaks[ion.peakProperties.MassPeakID];

                                MassPeak massPeak = ion.peakProperties;

                                // Only an ID of exactly -1 takes the per-peak fallback values in
                                // the columns below. Any other ID takes the AMRT-level values.
                                bool isBinnedAmrt = (amrt.amrtID != -1);
                                // Rows of an AMRT with ID -1 are always flagged as isFid. Binned
                                // AMRTs flag only the row for their most intense peak.
                                bool isFidRow = (isBinnedAmrt ? massPeak.MassPeakID == AMRT_Base_MassPeakID : true);

                                double deltaPPM = 0;
                                if (isBinnedAmrt)
                                {
                                    // Relative AMRT mass error in ppm. For example, errorMHPlus
                                    // 0.002 at MHPlus 1000 gives 2 ppm. Rows of an AMRT with ID -1
                                    // use the peak's MassSD relative to its Mass instead.
                                    deltaPPM = 1E6 * (amrt.errorMHPlus / amrt.MHPlus);
                                }
                                else
                                {
                                    deltaPPM = 1E6 * massPeak.MassSD / massPeak.Mass;
                                }

                                // For an AMRT with ID -1 the row carries spectrumID -1, isBinned
                                // 0, charge 1, pep_numIons 1 and clusterID -1, and it takes time,
                                // mass and intensity from the single mass peak.
                                sb.AppendFormat(
                                    "{0},{1},{2},{3:F4},{4:F4},{5:F4},{6:F4},{7:F2},{8:F0},{9:F0},{10:F1},{11},{12}",
                                    function + 1,
                                    isBinnedAmrt ? amrt.amrtID : -1,
                                    isBinnedAmrt ? (amrt.isBinned ? 1 : 0) : 0,
                                    isBinnedAmrt ? amrt.retTime : massPeak.RetentionTime,
                                    isBinnedAmrt ? amrt.errorRetTime : massPeak.RetentionTimeSD,
                                    isBinnedAmrt ? amrt.MHPlus : massPeak.Mass,
                                    deltaPPM,
                                    isBinnedAmrt ? amrt.averageCharge : 1,
                                    isBinnedAmrt ? System.Math.Round((double)amrt.intensity) : System.Math.Round((double) massPeak.Intensity),
                                    isBinnedAmrt ? System.Math.Round((double)amrt.counts) : System.Math.Round((double)massPeak.Counts),
                                    isBinnedAmrt ? System.Math.Round((double)amrt.errorCounts) : System.Math.Round((double)massPeak.IntensitySD),
                                    isBinnedAmrt ? num_ions : 1,
                                    isBinnedAmrt ? (int)cc.chargeClusterID : -1);
                                if (_params.HasMobility)
                                {
                                    sb.AppendFormat(",{0},{1}",
                                        (isBinnedAmrt ? cc.Mobility : massPeak.DriftTime).ToString("F3"),
                                        (isBinnedAmrt ? cc.errorMobility : massPeak.DriftTimeSD).ToString("F3"));
                                }
                                // charge_numIons is the number of isotopes in this charge cluster,
                                // or 1 for an AMRT with ID -1.
                                sb.AppendFormat(",{0}",
                                    (isBinnedAmrt ? cc.isotopes.Count : 1));
                                // Covers the eight columns isFid through ion_chFWHM. For binned
                                // rows, charge_mwHPlus carries the intensity-weighted cluster MH+.
                                sb.AppendFormat(@",{0},{1},{2},{3},{4:F4},{5:F4},{6:F4},{7:F4}",
                                    isFidRow ? 1 : 0,
                                    massPeak.MassPeakID,
                                    (isBinnedAmrt ? cc.charge : 1),
                                    isBinnedAmrt ? ion.isotopeNumber : 0, // Ion_Iso_number
                                    isBinnedAmrt ? mh_plus_avg : massPeak.Mass, // Ion_charge_mwHPlusAvgPPM
                                    massPeak.RetentionTime,
                                    massPeak.RetentionTimeSD,
                                    massPeak.RetentionTimeFWHM);
                                // Matches the header block ion_area, optional ion_counts and
                                // ion_intenSD. The Counts value is written only when _params.IsADC
                                // is set.
                                if (_params.IsADC)
                                {
                                    sb.AppendFormat(",{0},{1},{2}",
                                        massPeak.Intensity.ToString("F0"),
                                        massPeak.Counts.ToString("F0"),
                                        massPeak.IntensitySD.ToString("F1"));
                                }
                                else
                                {
                                    sb.AppendFormat(",{0},{1}",
                                        massPeak.Intensity.ToString("F0"),
                                        massPeak.IntensitySD.ToString("F1"));
                                }
                                // Scales the peak's MSPeakWidth by Constants.FWHMPerSigma to get
                                // the ion_msFWHM column.
                                double full_width_half_maximum_mz = Constants.FWHMPerSigma * massPeak.MSPeakWidth;
                                sb.AppendFormat(",{0},{1},{2},{3},{4}",
                                    massPeak.Mass.ToString("F4"),
                                    massPeak.uncalibratedM_z.ToString("F4"),
                                    massPeak.MassSD.ToString("F4"),
                                    full_width_half_maximum_mz.ToString("F4"),
                                    massPeak.IsSaturated ? 1 : 0);
                                if (_params.HasMobility)
                                {
                                    // ion_deltaDrift is measured against the charge cluster's
                                    // Mobility on every row, including rows of an AMRT with ID -1.
                                    var deltaDt = cc.Mobility - massPeak.DriftTime;
                                    sb.AppendFormat(",{0},{1},{2},{3},{4}",
                                        massPeak.DriftTime.ToString("F3"),
                                        massPeak.DriftFWHM.ToString("F3"),
                                        massPeak.DriftTimeSD.ToString("F3"),
                                        deltaDt.ToString("F4"),
                                        idPeak == null ? "0" : massPeak.DrSNR.ToString("F2"));
                                }

                                // Uses the ion's own charge and isotope number, so every ion maps
                                // to a monoisotopic MH+ that can be compared across clusters.
                                double ion_MH_plus = MzToMHPlus(massPeak.Mass, ion.charge, ion.isotopeNumber);
                                // This value is positive when the ion's MH+ is lighter than the
                                // AMRT's MH+, and it is scaled by the AMRT's MH+.
                                double ion_deltaPPM = (1E6 * (amrt.MHPlus - ion_MH_plus)) / amrt.MHPlus;

                                double ion_clusterDeltaPPM = 1E6 * (mh_plus_avg - ion_MH_plus) / mh_plus_avg;

                                float ion_deltaT_min = amrt.retTime - (float)massPeak.RetentionTime;
                                // Ion intensity relative to the cluster's first isotope. The model
                                // ratio is then taken from the AMRT's pattern at this isotope
                                // number against isotope 0.
                                var ion_monoRatioArea = ion.intenCorrected / cc_base_intensity;
                                var ion_monoModelRatio =
                                    pattern.ModelIsotopeRatio(ion.isotopeNumber, 0);

                                sb.AppendFormat(",{0},{1},{2},{3},{4}",
                                    ion_deltaPPM.ToString("F4"),
                                    ion_deltaT_min.ToString("F4"),
                                    idPeak == null ? "0" : massPeak.MsSNR.ToString("F2"),
                                    idPeak == null ? "0" : massPeak.ChrSNR.ToString("F2"),
                                    ion_clusterDeltaPPM.ToString("F4"));

                                // When a same-numbered isotope exists in the previous cluster, the
                                // ion_iso columns give its isotopeID and the mass, time and drift
                                // differences to it. Otherwise the placeholders -1,0,0 and, with
                                // mobility, 0 keep the column count equal to the header.
                                if (curSubIso != null)
                                {
                                    double cur_ion_MH_plus = MzToMHPlus(
                                        curSubIso.peakProperties.Mass,
                                        curSubIso.charge,
                                        curSubIso.isotopeNumber);

                                    // The ppm difference is scaled by the previous cluster ion's
                                    // MH+, not by the AMRT's MH+.
                                    double ion_iso_deltaPPM = 1E6*(cur_ion_MH_plus - ion_MH_plus)/cur_ion_MH_plus;

                                    float ion_iso_deltaT_min =
                                        (float) (curSubIso.peakProperties.RetentionTime - massPeak.RetentionTime);

                                    sb.AppendFormat(",{0},{1},{2}",
                                        curSubIso.isotopeID,
                                        ion_iso_deltaPPM.ToString("F4"),
                                        ion_iso_deltaT_min.ToString("F4"));
                                    if (_params.HasMobility)
                                    {
                                        var deltaDrift = curSubIso.peakProperties.DriftTime - massPeak.DriftTime;
                                        sb.AppendFormat(",{0}",
                                            deltaDrift.ToString("F4"));
                                    }
                                }
                                else
                                {
                                    sb.Append(",-1,0,0");
                                    if (_params.HasMobility)
                                    {
                                        sb.Append(",0");
                                    }
                                }
                                // Shape statistics of the PeakEx detail, written as zeros when no
                                // PeakEx exists for this peak.
                                sb.AppendFormat(",{0},{1},{2}",
                                    idPeak != null ? idPeak.nonZeroElementCount : 0,
                                    idPeak != null ? idPeak.centerSumResponse : 0,
                                    idPeak != null ? idPeak.innerElementCount : 0);

                                // The last three columns are the observed ratio, the model ratio,
                                // and observed divided by model. A value of 1.0 in the last column
                                // means the ion matches the isotope model exactly.
                                sb.AppendFormat(",{0},{1},{2}",
                                    ion_monoRatioArea.ToString("F4"),
                                    ion_monoModelRatio.ToString("F4"),
                                    (ion_monoRatioArea / ion_monoModelRatio).ToString("F4"));

                                sb.Append(Environment.NewLine);
                                writer.Write(sb.ToString());
                            }
                            // Set only after all ions of this cluster are written, so the next
                            // cluster compares each of its ions against this one.
                            prevChargeCluster = cc;
                        }
                    }
                }
            }
            _reporter.ReportProgress(100F);
            sw.Stop();
            _reporter.OutputMessage(String.Format("Time to write CSV = {0} seconds", sw.ElapsedMilliseconds / 1000));
            _reporter.ReportDescription("Write CSV");
        }

        private float DeltaMobility(MobilityPeakWidthMapper mapper, double mobility, double amrtMobilityFWHM)
        {
            if (mapper != null)
            {
                float mobilityFWHM = mapper.GetFWHMIndices((float) mobility);
                if (amrtMobilityFWHM > mobilityFWHM)
                {
                    mobilityFWHM = (float) amrtMobilityFWHM;
                }
                var deltaMobility = mobilityFWHM*_params.BinFractionDrFWHM;
                return deltaMobility;
            }
            return _params.MobilityChannels;
        }

        /// <summary>
        /// Returns the mobility peak width from the mapper at the given mobility, raised to
        /// amrtMobilityFWHM when that is wider. For example, a mapper width of 4.0 with a precursor
        /// width of 5.5 returns 5.5. With no mapper it returns _params.MobilityChannels.
        /// </summary>
        private double MobilityFWHM(MobilityPeakWidthMapper mapper, double mobility, double amrtMobilityFWHM)
        {
            if (mapper != null)
            {
                float mobilityFWHM = mapper.GetFWHMIndices((float) mobility);
                if (amrtMobilityFWHM > mobilityFWHM)
                {
                    mobilityFWHM = (float) amrtMobilityFWHM;
                }
                return mobilityFWHM;
            }
            return _params.MobilityChannels;
        }

        private double MobilityFraction(MobilityPeakWidthMapper mapper, double mobilityLE, double mobilityEE,
            double driftOffset, double amrtMobilityFWHM)
        {
            if (mapper != null)
            {
                float mobilityFWHM = mapper.GetFWHMIndices((float) mobilityLE);
                if (amrtMobilityFWHM > mobilityFWHM)
                {
                    mobilityFWHM = (float) amrtMobilityFWHM;
                }
                var mobilityLEWithOffset = mobilityLE + driftOffset;
                var mobilityDiff = mobilityEE - mobilityLEWithOffset;
                var deltaMobilityCC = mobilityDiff/mobilityFWHM;
                return deltaMobilityCC;
            }
            return _params.MobilityChannels;
        }

        /// <summary>
        /// Writes precursor-to-product pairings to _params.BinningFile. Only precursors with amrtID
        /// &gt;= 0 and isGood set are written, and products with excludeProduct set are skipped.
        /// </summary>
        public void SaveBinningFile(List<AmrtChargeClusterProducts> ppTable)
        {
            _reporter.OutputMessage("Write Binning File");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string binningFile = _params.BinningFile;
            _reporter.SetupProgressIteration(1, ppTable.Count + 1);
            _reporter.ReportDescription("Write Binning File");
            // Maps each product AMRT ID to the number of precursor charge clusters that list it,
            // counted over the whole table before any filter. For example, a product listed under
            // two precursor clusters maps to 2. Excluded products and rejected precursors are
            // still counted, which is why every written product is sure to have a key.
            var numHEsByAMRTId = ppTable
                .SelectMany(precprod => precprod.CCProducts,
                    (precprod, cc) => new { precprod, cc })
                .SelectMany(a => a.cc.Products, (a, prod) => new { a, prod })
                .GroupBy(a => a.prod.Product.amrtID, a => a.a.precprod.Precursor.amrtID)
                .ToDictionary(g => g.Key, g => g.Count());

            StringBuilder sb = new StringBuilder(2048);
            using (StreamWriter writer = new StreamWriter(binningFile))
            {
                writer.AutoFlush = false;
                sb.Length = 0;
                // The header without mobility has four columns, while all row output below sits
                // inside the mobility branch. Without mobility the file therefore holds only this
                // header line.
                if (_params.HasMobility)
                {
                    sb.Append("LESpectrumID,LEChargeClusterID,LECharge");
                    sb.Append(",prec.NumCC,prec.isInSource,prec.NumChildren");
                    sb.Append(
                        ",precCC.RetTime,precCC.FWHM,precCC.MHPlus,precCC.msFWHM,precCC.Mobility,precCC.drFWHM,precCC.counts");
                    sb.Append(",HESpectrumID, HEMinCharge, HEMaxCharge");
                    sb.Append(
                        ",prod.NumCC,prod.isResidual,prod.isBMax,prod.heComplementID,prod.AnchorUpID,prod.UpDelta,prod.AnchorDownID,prod.DownDelta,prod.NumParents");
                    sb.Append(",prod.RetTime,prod.FWHM,prod.MHPlus,prod.msFWHM,prod.Mobility,prod.counts");
                    sb.Append(",deltaRt,deltaDr,fracDeltaDr,intensityRatio");
                }
                else
                {
                    sb.Append("LESpectrumID,HESpectrumID,deltaRt,intensityRatio");
                }
                sb.Append(Environment.NewLine);
                writer.Write(sb.ToString());
                writer.Flush();

                if (_params.HasMobility)
                {
                    double driftOffset = _params.DriftLowHighOffset;
                    // The width mapper is built once from the parameter range and channel count
                    // and is shared by every precursor cluster.
                    MobilityPeakWidthMapper mobilityFWHMMapper = new MobilityPeakWidthMapper(_params.MobilityFWHMStart,
                        _params.MobilityFWHMEnd, _params.MobilityChannels);

                    foreach (AmrtChargeClusterProducts amrtccprods in ppTable)
                    {
                        // Don't save out the unbinned stuff

                        var precursor = amrtccprods.Precursor;
                        if (precursor.amrtID < 0 || !precursor.isGood)
                        {
                            // Each precursor, skipped or written, advances the progress by exactly
                            // one step.
                            _reporter.IncrementProgress();
                            continue;
                        }
                        foreach (ChargeClusterProducts ccprod in amrtccprods.CCProducts)
                        {
                            var mobilityLE = ccprod.PrecursorCC.Mobility;
                            // The precursor cluster width, widened by the mapper as needed,
                            // normalises each product's drift difference.
                            double mobilityFwhm = MobilityFWHM(mobilityFWHMMapper, ccprod.PrecursorCC.Mobility , ccprod.PrecursorCC.MobilityFWHM);

                            // This holds the precursor mobility shifted by DriftLowHighOffset,
                            // which is the reference point that product drift differences are
                            // measured from.
                            var mobilityFwhmDSICorrected = mobilityLE + driftOffset;

                            foreach (var eeamrt in ccprod.Products)
                            {
                                if (eeamrt.excludeProduct) continue;

                                var product = eeamrt.Product;

                                sb.Length = 0;

                                double mobilityDiff = product.mobilityMostIntenseIon - mobilityFwhmDSICorrected;
                                // Drift difference expressed in precursor peak widths. For
                                // example, a product at 52.0, a precursor at 50.0 and an offset of
                                // 1.0 give a difference of 1.0, which is 0.25 at a width of 4.
                                double deltaMobilityCC = mobilityDiff / mobilityFwhm;

                                // first thing is LE info
                                sb.AppendFormat("{0},{1},{2}", precursor.amrtID, ccprod.PrecursorCC.chargeClusterID,
                                    ccprod.PrecursorCC.charge);
                                // prec.NumChildren counts every product of this charge cluster,
                                // including those skipped for excludeProduct.
                                sb.AppendFormat(",{0},{1},{2}", precursor.chargeClusters.Count,
                                    amrtccprods.IsInSource ? 1 : 0, ccprod.Products.Length);
                                sb.AppendFormat(",{0},{1},{2},{3},{4},{5},{6}",
                                    ccprod.PrecursorCC.retTime.ToString("F4"),
                                    ccprod.PrecursorCC.fwhm.ToString("F2"),
                                    ccprod.PrecursorCC.MHPlus.ToString("F4"),
                                    (Constants.FWHMPerSigma * ccprod.PrecursorCC.sigmaAMU).ToString("F4"),
                                    ccprod.PrecursorCC.Mobility.ToString("F2"),
                                    ccprod.PrecursorCC.MobilityFWHM.ToString("F1"),
                                    ccprod.PrecursorCC.counts);

                                // Finds the lowest and highest charge across the product's charge
                                // clusters. For example, charges 3, 1 and 2 give (1, 3). Indexing
                                // [0] requires the product to have at least one cluster.
                                var chargeSpan = new Tuple<int, int>(product.chargeClusters[0].charge,
                                    product.chargeClusters[0].charge);
                                if (product.chargeClusters.Count > 1)
                                {
                                    chargeSpan = product.chargeClusters.Skip(1).Aggregate(chargeSpan,
                                        (mm, curCC) =>
                                            new Tuple<int, int>(System.Math.Min(mm.Item1, curCC.charge),
                                                System.Math.Max(mm.Item2, curCC.charge)));
                                }

                                sb.AppendFormat(",{0},{1},{2}", product.amrtID, chargeSpan.Item1, chargeSpan.Item2);
                                // Missing anchor links are written as ID -1 with an empty delta
                                // name, so these columns exist on every row.
                                int Anchor_Comp_ID = -1;
                                int Anchor_Up_ID = -1;
                                int Anchor_Down_ID = -1;
                                string Anchor_Up_Delta = string.Empty;
                                string Anchor_Down_Delta = string.Empty;

                                if (eeamrt.anchor != null)
                                {
                                    if (eeamrt.anchor.Complement != null && eeamrt.anchor.Complement.product != null)
                                    {
                                        Anchor_Comp_ID = eeamrt.anchor.Complement.product.Product.amrtID;
                                    }

                                    if (eeamrt.anchor.Up != null && eeamrt.anchor.Up.product != null)
                                    {
                                        Anchor_Up_ID = eeamrt.anchor.Up.product.Product.amrtID;
                                    }

                                    if (eeamrt.anchor.DeltaUp != null)
                                    {
                                        Anchor_Up_Delta = eeamrt.anchor.DeltaUp.name;
                                    }

                                    if (eeamrt.anchor.Down != null && eeamrt.anchor.Down.product != null)
                                    {
                                        Anchor_Down_ID = eeamrt.anchor.Down.product.Product.amrtID;
                                    }

                                    if (eeamrt.anchor.DeltaDown != null)
                                    {
                                        Anchor_Down_Delta = eeamrt.anchor.DeltaDown.name;
                                    }
                                }

                                // prod.isResidual and prod.isBMax are 1 only when YMax or BMax
                                // respectively equals BinMatch.ThisParent for this pairing.
                                sb.AppendFormat(",{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                    product.chargeClusters.Count,
                                    eeamrt.YMax == EEAMRT.BinMatch.ThisParent ? 1 : 0,
                                    eeamrt.BMax == EEAMRT.BinMatch.ThisParent ? 1 : 0,
                                    Anchor_Comp_ID, Anchor_Up_ID, Anchor_Up_Delta, Anchor_Down_ID, Anchor_Down_Delta,
                                    numHEsByAMRTId[product.amrtID]);
                                sb.AppendFormat(",{0},{1},{2},{3},{4},{5}",
                                    product.retTime.ToString("F4"),
                                    product.fwhm.ToString("F2"),
                                    product.MHPlus.ToString("F4"),
                                    (Constants.FWHMPerSigma * product.sigmaAMU).ToString("F4"),
                                    product.mobilityMostIntenseIon.ToString("F2"),
                                    product.counts);
                                // deltaRt is the precursor retention time minus the product
                                // retention time. intensityRatio is the precursor counts divided
                                // by the product counts.
                                sb.AppendFormat(",{0},{1},{2},{3}",
                                    (ccprod.PrecursorCC.retTime - product.retTime).ToString("F4"),
                                    mobilityDiff.ToString("F4"),
                                    deltaMobilityCC.ToString("F4"),
                                    (ccprod.PrecursorCC.counts / product.counts).ToString("F4"));
                                sb.Append(Environment.NewLine);
                                writer.Write(sb.ToString());
                            }
                        }
                        _reporter.IncrementProgress();
                    }
                }
            }
            sw.Stop();
        }
    }
}
