/*
 * Turns each ion, in retention-time order, into scored peptide candidates. RawMatch runs
 * TryHypotheses for every ion in parallel; TryHypotheses picks a charge range, drops charges that
 * fail the mass-defect filter, and builds the isotope pattern before each CreateCluster call,
 * which reads it through _isoPattern. AddRawPeptide joins linked charge strings into a Peptide,
 * moves the fiducial to the strongest isotope and marks its ions used. Scoring goes through
 * CalculateErrors and CalculateIsoScore, which divide by the _xxxErrNormalization fields once
 * CalculateNormalization has set them and fall back to fixed thresholds before that.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using Talrelor.Processing.Math.Models;
using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;
using Talrelor.Utilities;
using System.Text;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Find matched isotopes for each fiducial ion
    /// Create a list of peptides
    /// Resolve isotope conflicts
    /// 
    /// This is the core function that matches all the isotopes per charge.  
    /// 
    /// High Energy - One RawMatch by charge is performed
    /// Low Energy - Single RawMatch is performed for all charge
    /// 
    /// Assumptions:
    /// For high energy 
    /// Peptides correspond to a single charge range - Max charge of MS, MSe is different)
    /// Assume all the fragments from the same peptide have the same charge
    /// Evaluate each charge range independently
    /// 
    /// For low energy
    /// Peptides from MS, MSe can have varying charoges - Adist vs Terpsichore)
    /// Two peptides can have different charges, and the same m/z
    /// Evaluate all the charges at once.
    /// </summary>
    internal partial class Deisotope3D
    {
        #region RawMatching methods

        /// <summary>
        /// Upper charge limit from m/z alone, taking the smaller of two bounds. For example, at m/z
        /// 500 with a PpmThreshold() of 10, the isotope bound is floor(1/0.005) = 200 and the range
        /// bound is floor(500/133 + 3) = 6, so the result is 6.
        /// </summary>
        private int MaxZNumMz(double m_z)
        {
            // Absolute m/z tolerance in Da. The isotope bound keeps the spacing 1/z at or above
            // this tolerance.
            double mzDelta = m_z * PpmThreshold() / 1e6;
            int maxIso = (int)System.Math.Floor(1d / mzDelta);
            // The range bound grows by one charge for every 133 m/z and starts at 3.
            int maxZRangeMz = (int)System.Math.Floor(m_z / 133 + 3);
            return System.Math.Min(maxIso, maxZRangeMz);
        }

        /// <summary>
        /// Generates the isotope pattern
        /// </summary>
        /// <param name="mhPlus"></param>
        void CreateIsoPattern(double mhPlus)
        {
            // Find isotope pattern
            _isoPattern.Value = _isotopeModel.GetIsotopePatternByMass(mhPlus);
        }

        /// <summary>
        /// Runs cluster creation again at one fixed charge for the given fiducial ions. It does not
        /// apply the mass-defect test or the charge-range search that TryHypotheses uses.
        /// </summary>
        void ReRawMatch(int zNum, List<IonData> fiducialIons, List<Peptide> peptides)
        {
            foreach (IonData fidIon in fiducialIons)
            {
                // The pattern has to be set before CreateCluster, because that call runs against
                // the current _isoPattern value.
                CreateIsoPattern(zNum * fidIon.M_z);
                int maxZNumRT = GetMaxZnumRT(fidIon);
                CreateCluster(fidIon, zNum, maxZNumRT, peptides);
            }
        }
        #endregion

        /// <summary>
        /// Pure match from m/z
        /// 
        /// Creates Peptide's by charge
        /// Terminates when an ion has been used
        /// No related ions are linked together yet (across charges)
        /// The fiducial charge is the same for every ion in a clsuter
        /// 
        /// 
        /// </summary>
        /// <returns></returns>
        public List<Peptide> RawMatch()
        {
            // Times the whole match; the elapsed time is logged at the end.
            var timer = new Stopwatch();
            timer.Start();

            var rawPeptides = new List<Peptide>();
            _reporter.SetupProgressIteration(1.0f, _rtSortedIons.Count);
            _reporter.ReportDescription(_processString + "Raw Match");

            // Each worker fills its own local list through the body, so no lock is needed per ion.
            // The lists are merged once per task under the lock, which leaves the order of
            // rawPeptides up to task completion.
            Parallel.For(0, _rtSortedIons.Count, _parallelOptions,
                () => new List<Peptide>(), //Task init, create list
                    (index, loopState, taskPeptides) => //body
                    {
                        IonData ion = _rtSortedIons[index];
                        _reporter.IncrementProgress();
                        TryHypotheses(ion, taskPeptides);
                        return taskPeptides;
                    }, //body
                (taskPeptides) => //Task completed, combine lists
                {
                    // rawPeptides is also the lock object, so each task's AddRange runs on its own
                    // and the list stays whole.
                    lock (rawPeptides)
                        rawPeptides.AddRange(taskPeptides);
                } //Task completed
            );  //Parallel

            // Scoring comes after every task has merged. The first call may derive the
            // normalization from this same list, so it needs all of it.
            CalculateRawScore(rawPeptides);
            _reporter.ReportProgress(100);

            _reporter.LogOutputMessage(string.Format("Time for raw match {0}\r\n", timer.Elapsed));

            return rawPeptides;
        }

        #region Debug Functions

        /// <summary>
        /// Dump the full list of peptides (possibly before FDR) in a form suitable for R code to process
        /// </summary>

        void DumpPeptides(List<Peptide> peptides, string file, bool bRaw)
        {
            // A single builder is cleared and reused for each output row.
            StringBuilder strBuilder = new StringBuilder();

            using (TextWriter writer = new StreamWriter(file))
            {
                // The header has to keep the same column order as the AppendFormat calls below.
                // Each isotope of each charge string writes one row.
                writer.Write("cc.Mhplus,pep.retTime,cc.numIso,cc.Z,cc.Mobility,fid.counts,mhplusWindow,deltaRtWindow,deltaDrWindow,isoGain");
                writer.Write(",isoIndex,isSaturated,iso.counts,iso.mz,iso.rt,iso.Dr,iso.mzSd,iso.rtFWHM,iso.drFWHM");
                writer.Write(",ppmErr,rtErr,drErr,isoErr");
                writer.Write(",ppmErrNormal,rtErrNormal,drErrNormal,isoErrNormal,score");
                writer.WriteLine();

                foreach (Peptide pep in peptides)
                {
                    // bRaw includes all peptides. Otherwise only peptides with IsMatched set are
                    // written.
                    if (bRaw || pep.IsMatched)
                    {
                        var mcIsoPattern = _isotopeModel.GetIsotopePatternByMass(pep.MHPlus);
                        IsotopeString isoString = pep.LowestCharge;
                        IsotopeString fidIsoString = pep.FiducialCharge;
                        for (; isoString != null; isoString = isoString.NextCharge)
                        {
                            double mobility = isoString.Mobility;
                            double fidCounts = isoString.FiducialIsotope.Ion.Counts;
                            double isoGain = CalculateIsotopeRatioGain(mcIsoPattern, isoString);

                            for (Isotope iso = isoString.FirstIsotope; iso != null; iso = iso.NextIsotope)
                            {
                                strBuilder.Clear();

                                // The drift and retention-time windows come from the fiducial
                                // string and the fiducial ion's FWHM, not from the row's own
                                // isotope.
                                var deltaDr = DeltaMobility(fidIsoString.Mobility, fidIsoString.MobilityFWHM);
                                float deltaRtMin = DeltaRetTimeMin(iso.ParentString.FiducialIsotope.Ion.Fwhm);
                                double mhplusDelta = isoString.MHPlus * PpmThreshold() / 1e6;

                                strBuilder.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", isoString.MHPlus.ToString("F4"), pep.FiducialCharge.RetTime.ToString("F4"), isoString.NumIsotopes, isoString.ZNum, mobility.ToString("F4"), fidCounts.ToString("F0"),
                                    mhplusDelta.ToString("F4"), deltaRtMin, deltaDr, isoGain);

                                double mhplusPPMErr, rtErr, driftErr, isoErr;
                                CalculateErrors(mcIsoPattern, iso, isoString.MHPlus, pep.FiducialCharge.RetTime, mobility, isoGain, fidCounts, out mhplusPPMErr, out rtErr, out driftErr, out isoErr);

                                strBuilder.AppendFormat(",{0},{1},{2},{3},{4},{5},{6},{7},{8}", iso.IsotopeIndex, iso.Ion.Peak.IsSaturated,
                                    iso.Ion.Counts, iso.Ion.M_z, iso.Ion.RetTime, iso.Ion.Mobility, iso.Ion.Peak.MassSD, iso.Ion.Peak.RetentionTimeFWHM, iso.Ion.Peak.DriftFWHM);
                                strBuilder.AppendFormat(",{0},{1},{2},{3}", mhplusPPMErr.ToString("G4"), rtErr.ToString("G4"), driftErr.ToString("G4"), isoErr.ToString("G4"));

                                // The "Normal" columns hold the raw errors divided by the 5-sigma
                                // normalization, and only once it exists. Otherwise they repeat
                                // the raw values.
                                if (_mhplusPPMErrNormalization != null)
                                {
                                    mhplusPPMErr /= _mhplusPPMErrNormalization.Value;
                                    rtErr /= _rtErrNormalization.Value;
                                    driftErr /= _drErrNormalization.Value;
                                    isoErr /= _isoErrNormalization.Value;
                                }

                                // This score clamps each error and falls back to fixed thresholds,
                                // so it can differ from what the plain normalized columns suggest.
                                double score = this.CalculateIsoScore(mcIsoPattern, iso, isoString.MHPlus, pep.FiducialCharge.RetTime, mobility, isoGain, fidCounts);
                                strBuilder.AppendFormat(",{0},{1},{2},{3},{4}", mhplusPPMErr.ToString("G4"), rtErr.ToString("G4"), driftErr.ToString("G4"), isoErr.ToString("G4"), score.ToString("F4"));

                                writer.WriteLine(strBuilder.ToString());
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Rescores every isotope and peptide with each peptide's own MH+ pattern and the fiducial
        /// charge's retention time. Each peptide's score is the sum of its isotope scores.
        /// </summary>
        void CalculateRawScore(List<Peptide> peptides)
        {
            // The normalization is computed only the first time. Later calls reuse it, and the
            // computation also sorts the caller's list in place.
            if (_mhplusPPMErrNormalization == null)
                CalculateNormalization(peptides, true);

            foreach (Peptide pep in peptides)
            {
                double pepScore = 0;
                var fidRt = pep.FiducialCharge.RetTime;
                // Unlike AddRawPeptide, this pattern comes from the peptide's final MH+, not from
                // the z·m/z hypothesis used while clustering.
                var mcIsoPattern = _isotopeModel.GetIsotopePatternByMass(pep.MHPlus);
                for (IsotopeString isoString = pep.LowestCharge; isoString != null; isoString = isoString.NextCharge)
                {
                    var fidCounts = isoString.FiducialIsotope.Ion.Counts;
                    var mobility = isoString.Mobility;
                    var isoGain = CalculateIsotopeRatioGain(mcIsoPattern, isoString);
                    for (Isotope iso = isoString.FirstIsotope; iso != null; iso = iso.NextIsotope)
                    {
                        iso.Score = this.CalculateIsoScore(mcIsoPattern, iso, isoString.MHPlus, fidRt, mobility, isoGain, fidCounts);
                        pepScore += iso.Score;
                    }
                }

                // The mass-defect weight only scales the summed score down, to at most 0.25 of it.
                if (_params.useMassDefectFilter)
                    pepScore = this.WeightScoreByMassDefect(pep.MHPlus, pepScore);

                pep.Score = pepScore;
            }
        }

        /// <summary>
        /// Given the peptide list generate metrics of the ppm error, rt erro,  and drift erro
        /// </summary>
        void CalculateNormalization(List<Peptide> peptides, bool bRaw)
        {
            // One accumulator per error kind. Their standard deviations become the normalization
            // divisors at the end.
            RunningStats mhplusErrStats = new RunningStats();
            RunningStats rtErrStats = new RunningStats();
            RunningStats driftErrStats = new RunningStats();
            RunningStats isoErrStats = new RunningStats();

            // The sort reorders the caller's list in place before the errors are gathered.
            peptides.Sort(PeptideSortTree.Compare);

            foreach (Peptide pep in peptides)
            {
                if (bRaw || pep.IsMatched)
                {
                    double fidRt = pep.FiducialCharge.RetTime;
                    IsotopeString isoString = pep.LowestCharge;
                    var mcIsoPattern = _isotopeModel.GetIsotopePatternByMass(pep.MHPlus);
                    for (; isoString != null; isoString = isoString.NextCharge)
                    {
                        //////////////////////////////////////////////////////////////////
                        //use 2+ isoString for error esitmation - it's a good balance b/t
                        // basic peptides and rejecting 2+ ions w/ no iso structure
                        if (isoString.NumIsotopes <= 2)
                            continue;
                        /////////////////////////////////////////////////////////////////
                        double driftTime = isoString.Mobility;
                        double fidCounts = isoString.FiducialIsotope.Ion.Counts;
                        double isoGain = CalculateIsotopeRatioGain(mcIsoPattern, isoString);

                        // Only strings with three or more isotopes get this far, because the check
                        // above skips those with two or fewer. Each of their isotopes adds one
                        // sample to every accumulator.
                        for (Isotope iso = isoString.FirstIsotope; iso != null; iso = iso.NextIsotope)
                        {
                            double mhplusPPMErr;
                            double rtErr;
                            double driftErr;
                            double isoErr;
                            this.CalculateErrors(mcIsoPattern, iso, isoString.MHPlus, fidRt, driftTime, isoGain, fidCounts, out mhplusPPMErr, out rtErr, out driftErr, out isoErr);

                            mhplusErrStats.Push(mhplusPPMErr);
                            rtErrStats.Push(rtErr);
                            driftErrStats.Push(driftErr);
                            isoErrStats.Push(isoErr);
                        }
                    }
                }
            }

            _reporter.LogOutputMessage("Ion Match Stats");
            // The "ions" count is the number of samples taken, which includes only isotopes from
            // strings that passed the isotope-count check.
            _reporter.LogOutputMessage(string.Format("Raw Matched {0} ions to {1} peptides", mhplusErrStats.Count, peptides.Count));
            _reporter.LogOutputMessage(string.Format("ppm Err mean: {0} stdDev: {1} min: {2} max: {3} skewness: {4} kurtosis: {5}",
                    mhplusErrStats.Mean.ToString("G4"), mhplusErrStats.StandardDeviation.ToString("G4"), mhplusErrStats.Min.ToString("G4"), mhplusErrStats.Max.ToString("G4"), mhplusErrStats.Skewness.ToString("G4"), mhplusErrStats.Kurtosis.ToString("G4")));

            _reporter.LogOutputMessage(string.Format("rt Err mean: {0} stdDev: {1} min: {2} max: {3} skewness: {4} kurtosis: {5}",
                    rtErrStats.Mean.ToString("G4"), rtErrStats.StandardDeviation.ToString("G4"), rtErrStats.Min.ToString("G4"), rtErrStats.Max.ToString("G4"), rtErrStats.Skewness.ToString("G4"), rtErrStats.Kurtosis.ToString("G4")));

            if (_params.hasMobility)
                _reporter.LogOutputMessage(string.Format("drift Err mean: {0} stdDev: {1} min: {2} max: {3} skewness: {4} kurtosis: {5}",
                    driftErrStats.Mean.ToString("G4"), driftErrStats.StandardDeviation.ToString("G4"), driftErrStats.Min.ToString("G4"), driftErrStats.Max.ToString("G4"), driftErrStats.Skewness.ToString("G4"), driftErrStats.Kurtosis.ToString("G4")));

            _reporter.LogOutputMessage(string.Format("isotope Err mean: {0} stdDev: {1} min: {2} max: {3} skewness: {4} kurtosis: {5}",
                isoErrStats.Mean.ToString("G4"), isoErrStats.StandardDeviation.ToString("G4"), isoErrStats.Min.ToString("G4"), isoErrStats.Max.ToString("G4"), isoErrStats.Skewness.ToString("G4"), isoErrStats.Kurtosis.ToString("G4")));

            //threhsold by 5 sigma out
            _mhplusPPMErrNormalization = mhplusErrStats.StandardDeviation * 5d;
            // Every error kind is scaled so that one normalization unit covers five standard
            // deviations. A value of zero makes CalculateIsoScore use its fallback threshold
            // instead.
            _rtErrNormalization = rtErrStats.StandardDeviation * 5d;
            _drErrNormalization = driftErrStats.StandardDeviation * 5d;
            _isoErrNormalization = isoErrStats.StandardDeviation * 5d;
        }

        /// <summary>
        /// Fits a single scale between model frequencies m and observed ratios r = counts /
        /// fiducial counts, returning Σm² / Σm·r. For example, with m = [1, 0.5] and r = [1, 0.6],
        /// the result is 1.25 / 1.3 ≈ 0.962. The isotope error then compares m against gain·r.
        /// </summary>
        double CalculateIsotopeRatioGain(IIsotopePattern isoPattern, IsotopeString curString)
        {
            Isotope iso = curString.FirstIsotope;
            double fidCounts = curString.FiducialIsotope.Ion.Counts;

            double numerator = 0;
            double denominator = 0;
            for (; iso != null; iso = iso.NextIsotope)
            {
                double modelCounts = isoPattern.GetIsotopeFrequency(iso.IsotopeIndex);
                double ratio = iso.Ion.Counts / fidCounts;

                numerator += modelCounts * modelCounts;
                denominator += modelCounts * ratio;
            }

            // A string whose model-weighted ratios add up to zero makes the denominator zero.
            double isoGain = numerator / denominator;
            return isoGain;
        }

        /// <summary>
        /// All four errors are signed as expected minus observed.
        /// </summary>
        void CalculateErrors(IIsotopePattern isoPattern, Isotope curIso, double pepMHPlus, double pepRt, double ccMobility, double isoGain, double fidCounts,
            out double ppmErr, out double rtErr, out double driftErr, out double isoErr)
        {
            // Each isotope is turned back into an MH+ using its own charge and isotope index, so
            // every isotope of a string can be compared against one mass.
            double mhplus = MzToMHPlus(curIso.Ion.M_z, curIso.ParentString.ZNum, curIso.IsotopeIndex);
            // For example, with a peptide MH+ of 1000 and an isotope-derived MH+ of 1000.005, the
            // error is 1e6·(−0.005)/1000 = −5 ppm.
            ppmErr = (1e6 * (pepMHPlus - mhplus)) / pepMHPlus;
            rtErr = pepRt - curIso.Ion.RetTime;
            driftErr = ccMobility - curIso.Ion.Mobility;
            double modelCounts = isoPattern.GetIsotopeFrequency(curIso.IsotopeIndex);
            // The observed intensity ratio is scaled by the fitted gain before it is compared with
            // the model frequency.
            isoErr = modelCounts - isoGain * curIso.Ion.Counts / fidCounts;
        }

        /// <summary>
        /// From the errors calculate the score of this isotope's position
        /// </summary>

        double CalculateIsoScore(IIsotopePattern isoPattern, Isotope curIso, double pepMHPlus, double pepRt, double ccMobility, double isoGain, double fidCounts)
        {
            double ppmErr;
            double rtErr;
            double driftErr;
            double isoErr;
            this.CalculateErrors(isoPattern, curIso, pepMHPlus, pepRt, ccMobility, isoGain, fidCounts, out ppmErr, out rtErr, out driftErr, out isoErr);

            // A null or zero normalization uses the ppm threshold instead. This is the case during
            // clustering, before CalculateNormalization has run.
            if (_mhplusPPMErrNormalization != null && _mhplusPPMErrNormalization.Value != 0)
                ppmErr /= _mhplusPPMErrNormalization.Value;
            else
            {
                double mhplusErrThreshold = this.PpmThreshold();
                ppmErr /= mhplusErrThreshold;
            }
            // Clamping keeps each term at zero or above, so a single large error cannot push the
            // score below 0.
            if (ppmErr > 1.0)
                ppmErr = 1.0;
            else if (ppmErr < -1.0)
                ppmErr = -1.0;

            if (_rtErrNormalization != null && _rtErrNormalization.Value != 0)
                rtErr /= _rtErrNormalization.Value;
            else
            {
                // The fallback retention-time window comes from the string's fiducial ion FWHM.
                var rtErrThreshold = DeltaRetTimeMin(curIso.ParentString.FiducialIsotope.Ion.Fwhm);
                rtErr /= rtErrThreshold;
            }
            if (rtErr > 1.0)
                rtErr = 1.0;
            else if (rtErr < -1.0)
                rtErr = -1.0;

            if (_drErrNormalization != null && _drErrNormalization.Value != 0)
                driftErr /= _drErrNormalization.Value;
            else
            {
                var driftErrThreshold = DeltaMobility(curIso.ParentString.Mobility, curIso.ParentString.MobilityFWHM);
                // A zero drift window leaves the drift term at the full value of 1, rather than
                // dividing by zero.
                if (driftErrThreshold != 0)
                    driftErr /= driftErrThreshold;
                else
                    driftErr = 0;
            }
            if (driftErr > 1.0)
                driftErr = 1.0;
            else if (driftErr < -1.0)
                driftErr = -1.0;

            // With no isotope normalization, the isotope term counts as a perfect match.
            if (_isoErrNormalization != null && _isoErrNormalization.Value != 0)
                isoErr /= _isoErrNormalization.Value;
            else
                isoErr = 0;

            if (isoErr > 1.0)
                isoErr = 1.0;
            else if (isoErr < -1.0)
                isoErr = -1.0;

            // The weights 1, 1, 0.5 and 0.25 add up to 2.75, so a perfect isotope scores 1. For
            // example, normalized errors of 0.5, 0, 1 and 0 give (0.75 + 1 + 0 + 0.25) / 2.75 ≈
            // 0.727.
            double score = ((1.0 * (1.0 - ppmErr * ppmErr))
                          + (1.0 * (1.0 - rtErr * rtErr))
                          + 0.5 * (1.0 - driftErr * driftErr)
                          + 0.25 * (1.0 - isoErr * isoErr)) / 2.75;

            return score;
        }

        #region Static and Global functions, most of these should be a function of the curIon argument.  

        /// <summary>
        /// In high-energy mode with charge ranges set, the limit is the charge of the range whose
        /// start retention time covers the ion. Otherwise it falls back to the m/z bound.
        /// </summary>
        int GetMaxZnumRT(IonData ion)
        {
            int maxZnumRT = MaxZNumMz(ion.M_z);

            if (!_isLowEnergy)
            {
                if (_chargeRanges != null)
                {
                    // The index from LowerBound is stepped back by one unless it is already zero,
                    // so the result is never below the first range.
                    int rangeid = ListHelper.LowerBound<ChargeRange, float>(_chargeRanges, ion.RetTime, range => range.StartRT);
                    if (rangeid > 0)
                        rangeid--;
                    maxZnumRT = _chargeRanges[rangeid].Charge;
                }
            }

            return maxZnumRT;
        }

        /// <summary>
        /// Sets the charges to try for a fiducial ion. It starts from 1 and the m/z bound, then
        /// narrows by drift slopes in low energy, or by retention-time and drift ranges in high
        /// energy when useLeMaxCharge is set.
        /// </summary>
        void GetZNumRange(IonData ion, out int minZNum, out int maxZNum, out int maxZNumRT)
        {
            minZNum = 1;
            maxZNum = MaxZNumMz(ion.M_z);
            maxZNumRT = maxZNum;

            if (_isLowEnergy)
            {
                if (_params.hasMobility)
                {
                    // assume z=3 for driftslope but if 200 mz is added to the parent-ion to account for hetero-atoms then 
                    // take the minimum of the two for driftSlopes.
                    double driftSlope = ion.Mobility / ion.M_z;
                    // A second slope moves the mobility by 200. The ion is dropped from a charge
                    // only if both slopes fall outside that charge's window.
                    double driftSlopeDr200 = (ion.Mobility + 200) / ion.M_z;

                    float intercept = 0.0f;
                    // Index i stands for charge i and starts at 1. MinSlopesZ and MaxSlopesZ are
                    // both read up to numSlopes − 1, so each list must hold that many entries.
                    int numSlopes = System.Math.Max(_params.MinSlopesZ.Count, _params.MaxSlopesZ.Count);
                    for (int i = 1; i < numSlopes; ++i)
                    {
                        float oldIntercept = intercept;

                        // The intercept carries over to later charges when InterceptZ is shorter.
                        // The slopes are recomputed only when it changes.
                        if (i < _params.InterceptZ.Count)
                            intercept = _params.InterceptZ[i];

                        if (oldIntercept != intercept)
                        {
                            driftSlope = (ion.Mobility - intercept) / ion.M_z;
                            driftSlopeDr200 = ((ion.Mobility + 200.0) - intercept) / ion.M_z;
                        }

                        // For example, at m/z 500 and mobility 100, the slope is 0.2. If
                        // MinSlopesZ[1] is 0.25 and MaxSlopesZ[1] is 0.5, the shifted slope 0.6
                        // lies outside that window, so minZNum becomes 2.
                        if (driftSlope < _params.MinSlopesZ[i])
                        {
                            if (driftSlopeDr200 < _params.MinSlopesZ[i] || driftSlopeDr200 > _params.MaxSlopesZ[i])
                            {
                                minZNum = i + 1;
                                continue; //test the next Min/Max Slope pair
                            }
                        }

                        // A slope at or above this charge's maximum ends the search, and the top
                        // charge is set to the one below i.
                        if (driftSlope >= _params.MaxSlopesZ[i])
                        {
                            maxZNum = i - 1;
                            return;
                        }
                    }
                }
            }
            else if (_params.useLeMaxCharge && _chargeRanges != null)
            {
                int rangeid = ListHelper.LowerBound<ChargeRange, float>(_chargeRanges, ion.RetTime, range => range.StartRT);
                if (rangeid > 0)
                    rangeid--;

                // The retention-time range sets the top charge for both outputs. The drift range
                // below can only lower maxZNum, never maxZNumRT.
                maxZNumRT = maxZNum = _chargeRanges[rangeid].Charge;

                if (_params.hasMobility)
                {
                    if (maxZNum > 1)
                    {
                        var driftRanges = _chargeRanges[rangeid].DriftRanges;
                        if (driftRanges != null)
                        {
                            // Drift ranges are searched within the chosen retention-time range
                            // with the same step-back rule. They are only checked when more than
                            // one charge is possible.
                            rangeid = ListHelper.LowerBound<ChargeRange, double>(driftRanges, ion.Mobility, range => range.StartDr);
                            if (rangeid > 0)
                                rangeid--;

                            if (driftRanges[rangeid].Charge < maxZNum)
                                maxZNum = driftRanges[rangeid].Charge;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether the fiducial, read as isotope iso at charge zNum, has an allowed mass
        /// defect. The defect is the fractional part of mhplus·factor + offset, which lies in
        /// [−0.5, 0.5].
        /// </summary>
        bool ValidMassDefect(int zNum, int iso, IonData fiducialIon)
        {
            if (_params.useMassDefectFilter)
            {
                //check for the mass defect on the fiducial
                double mhplus = MzToMHPlus(fiducialIon.M_z, zNum, iso);
                double massDefect = mhplus * _params.massDefectFactor + _params.massDefectOffset;
                // Subtracting the rounded value leaves only the signed fractional part.
                massDefect -= System.Math.Round(massDefect);

               if (_isLowEnergy)
                {
                    // The per-charge limit list is indexed directly by charge. Charges past its
                    // end skip the limit and go straight to the angle test.
                    if (zNum < _params.maxMassDefectPerZ.Count)
                    {
                        if (System.Math.Abs(massDefect) > _params.maxMassDefectPerZ[zNum])
                            return false;
                    }
                }
                else
                {
                    // shortMassDefectOffset equals massDefect minus the offset, so negative
                    // defects are tested without the offset.
                    var shortMassDefect = mhplus * _params.massDefectFactor;
                    var shortMassDefectOffset = shortMassDefect - System.Math.Round(mhplus * _params.massDefectFactor + _params.massDefectOffset);

                    if (zNum < _params.maxMassDefectPerZ.Count)
                    {
                        // Positive defects are capped by the per-charge limit. Otherwise the
                        // negative side is tested against minus that same limit.
                        if (massDefect >= 0 && shortMassDefectOffset >= 0)
                        {
                            if (massDefect > _params.maxMassDefectPerZ[zNum]) //high energy chops off after 0.44-ish at mq = 600
                                return false;
                        }
                        else if (shortMassDefectOffset < -_params.maxMassDefectPerZ[zNum])
                            return false;
                    }
                }

                //check for mass defect angle
                double massDefectAngle = System.Math.Atan((mhplus + _params.massDefectOffset) / (1000 * massDefect));
                // An angle is accepted if it is at or above the positive hard limit, or at or
                // below the negative hard limit. Anything between the two is rejected.
                return (massDefectAngle >= _params.hardMinPosDefectAngle) || (massDefectAngle <= _params.hardMaxNegDefectAngle);
            }

            return true;
        }

        /// <summary>
        /// Accepts the charge if any isotope index from 0 up to zNum passes. For z = 2, that means
        /// indices 0, 1 and 2 are tried.
        /// </summary>
        bool ValidMassDefect(int zNum, IonData fiducialIon)
        {
            if (_params.useMassDefectFilter)
            {
                for (int iso = 0; iso <= zNum; ++iso)
                {
                    if (ValidMassDefect(zNum, iso, fiducialIon) == true)
                        return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Create a peptide considering fiducial ion and set of fidIsNullReference ions in a given instance.
        /// Where, rtErrMax is a root mean squared error of peptide_retention_time - ordinate_retention_time
        /// for all ordinate in the set of all isotopes.
        /// It depends on current neighborhood and temporal variations, initially,
        /// it is safe to calculate it as total_run_time/return_time precision
        /// 
        /// Where, drErrMax is a root mean squared error of peptide_drift - ordinate_drift
        /// for all ordinate in the set of all isotopes.
        /// It depends on current drift temporal variations, initially,
        /// it is safe to calculate it as total_run_time/drift_precision
        /// </summary>
        void TryHypotheses(IonData fiducialIon, List<Peptide3Dv2.Peptide> taskPeptides)
        {
            int minZNum;
            int maxZNum;
            int maxZNumRT;
            // All three limits are set together. maxZNumRT goes to CreateCluster while the loop
            // runs from minZNum to maxZNum.
            GetZNumRange(fiducialIon, out minZNum, out maxZNum, out maxZNumRT);

            for (int zNum = minZNum; zNum <= maxZNum; ++zNum)
            {
                // Charges whose mass defect fails for every isotope index are never clustered.
                if (ValidMassDefect(zNum, fiducialIon) == false)
                    continue;

                // The pattern is rebuilt for each charge, because z·m/z changes the mass the
                // pattern is based on.
                CreateIsoPattern(zNum * fiducialIon.M_z);
                CreateCluster(fiducialIon, zNum, maxZNumRT, taskPeptides);
            }
        }

        void MarkUsedIons(IsotopeString curIsotopeString)
        {
            // Each isotope in the string registers through AddToUseList.
            for (Isotope iso = curIsotopeString.FirstIsotope; iso != null; iso = iso.NextIsotope)
                iso.AddToUseList();
        }

        /// <summary>
        /// If mass defect filter is iso on, adjusting the pep.Score based on how far out of range the mass defect angle is.
        /// </summary>
        double WeightScoreByMassDefect(double mhPlus, double pepScore)
        {
            double massDefect = mhPlus * _params.massDefectFactor + _params.massDefectOffset;
            massDefect -= System.Math.Round(massDefect);

            double angle = System.Math.Atan((mhPlus + _params.massDefectOffset) / (1000 * massDefect));
            bool outOfRange = false;
            double weight = 1.0;
           double excursion = 0.0;
            double angleRange = 1.0;

            // A negative angle is penalized only while it is above maxNeg, and a positive one only
            // while it is below minPos. Angles beyond those soft limits keep the full weight.
            if (angle < 0)
            {
                if (angle > _params.maxNegMassDefectAngle)
                {
                    outOfRange = true;
                    excursion = angle - _params.maxNegMassDefectAngle;
                    angleRange = _params.hardMaxNegDefectAngle - _params.maxNegMassDefectAngle;
                }
            }
            else if (angle < _params.minPosMassDefectAngle)
            {
                outOfRange = true;
                excursion = angle - _params.minPosMassDefectAngle;
                angleRange = _params.minPosMassDefectAngle - _params.hardMinPosDefectAngle;
            }

            if (outOfRange)
            {
                // For example, an excursion equal to the whole band gives 0.75, so the weight is 1
                // − 0.5625 = 0.4375. At about 1.155 bands the weight reaches the 0.25 floor.
                double fractionOutOfRange = 0.75 * (excursion / angleRange);
                weight = 1.0 - (fractionOutOfRange * fractionOutOfRange);
                if (weight < 0.25)
                    weight = 0.25;
                else if (weight > 1.0)
                    weight = 1.0;

                pepScore *= weight;
            }
            return pepScore;
        }


        /// <summary>
        /// Builds one Peptide from a chain of charge strings. It walks back to the lowest charge,
        /// chooses the mass and the fiducial from the strongest signals, marks every ion as used,
        /// then scores the isotopes and adds the peptide to the caller's list.
        /// </summary>
        void AddRawPeptide(IsotopeString fidIsoString, List<Peptide> rawPeptides)
        {
            var lowestCharge = fidIsoString;
            // The pattern is the one set for the current hypothesis before clustering. It is used
            // for every charge string below.
            var isoPattern = _isoPattern.Value;

            // PrevCharge is followed to the start, so the peptide always begins at its lowest
            // charge whatever string was passed in.
            while (lowestCharge.PrevCharge != null)
                lowestCharge = lowestCharge.PrevCharge;

            //track the counts up
            int numIons = 0;
            double counts = 0;
            double responseSum = 0;
            double responseCounts = 0;

            //track the FWHMs for peptide mass calculation using Adist style protonMass
            float maxIonCounts = float.MinValue;
            float maxFwhm = float.MinValue;

            //Values for Peptide
            double mhplus = lowestCharge.MHPlus;
            // The MH+ comes from the string with the highest TopTwoIntensity. Because the test is
            // strictly greater, a tie keeps the lower charge.
            float topIntensity = lowestCharge.TopTwoIntensity;

            var fidIsoStringNew = fidIsoString;
            var fidIso = fidIsoString.FiducialIsotope;

            //maximize the score based on top ion - int counts, DeltaMass doesn't matter now, Dr is normalized
            for (var curIsoString = lowestCharge; curIsoString != null; curIsoString = curIsoString.NextCharge)
            {
                if (curIsoString.TopTwoIntensity > topIntensity)
                {
                    topIntensity = curIsoString.TopTwoIntensity;
                    mhplus = curIsoString.MHPlus;
                }

                var stringCounts = 0d;
                var stringResponseSum = 0d;

                for (var iso = curIsoString.FirstIsotope; iso != null; iso = iso.NextIsotope)
                {
                    ++numIons;
                    // Response is converted to counts per isotope using its charge. These counts
                    // choose the new fiducial and add up to the peptide total.
                    var ionCounts = ResponseToCounts(iso.Ion.Response, iso.Ion.M_z, curIsoString.ZNum);
                    stringCounts += ionCounts;
                    stringResponseSum += iso.Ion.Response;

                    // The strongest isotope across all charges becomes the fiducial, and its
                    // string becomes the fiducial charge.
                    if (ionCounts > maxIonCounts)
                    {
                        maxIonCounts = ionCounts;
                        fidIsoStringNew = curIsoString;
                        fidIso = iso;
                    }

                    if (iso.Ion.Fwhm > maxFwhm)
                        maxFwhm = iso.Ion.Fwhm;
                }

                counts += stringCounts;
                responseSum += stringResponseSum;
                responseCounts += stringCounts * curIsoString.ZNum;
            }

            // The fiducial is moved before scoring, so the retention time and that string's
            // fiducial counts below come from the strongest isotope.
            fidIsoString = fidIsoStringNew;
            fidIsoString.FiducialIsotope = fidIso;

            //mark used ions
            for (var curIsoString = lowestCharge; curIsoString != null; curIsoString = curIsoString.NextCharge)
                MarkUsedIons(curIsoString);

            var peptide = new Peptide3Dv2.Peptide();
            peptide.LowestCharge = lowestCharge;
            peptide.NumIons = numIons;
            peptide.MHPlus = mhplus;
            peptide.FiducialCharge = fidIsoString;
            peptide.Counts = (float)counts;

            //Calculate new Scores... for each ion use the instance's RT and F1, and use the Peptide.Mass as the Projected Mass
            var pepRt = fidIsoString.RetTime;
            // Scores are computed here with the normalization that exists at this point.
            // CalculateRawScore computes them again after the normalization is set.
            double pepScore = 0;
            for (var curIsoString = lowestCharge; curIsoString != null; curIsoString = curIsoString.NextCharge)
            {
                var mobility = curIsoString.Mobility;
                // Each string is linked back to the new peptide before it is scored.
                curIsoString.ParentPeptide = peptide;
                var isoGain = CalculateIsotopeRatioGain(isoPattern, curIsoString);
                var fidCounts = curIsoString.FiducialIsotope.Ion.Counts;

                for (var iso = curIsoString.FirstIsotope; iso != null; iso = iso.NextIsotope)
                {
                    iso.Score = this.CalculateIsoScore(isoPattern, iso, curIsoString.MHPlus, pepRt, mobility, isoGain, fidCounts);
                    pepScore += iso.Score;
                }
            }

            // The mass-defect weight uses the chosen MH+, which is the same one stored in
            // peptide.MHPlus.
            if (_params.useMassDefectFilter)
                pepScore = this.WeightScoreByMassDefect(mhplus, pepScore);

            peptide.Score = pepScore;
            rawPeptides.Add(peptide);
        }
        #endregion
    }
}
