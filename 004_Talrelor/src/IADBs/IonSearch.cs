/*
 * Searches the ion list LeIons for the isotope cluster of a peptide at each charge the peptide
 * could plausibly carry. For each charge it converts the peptide's MH+ to the m/z of a
 * model-chosen reference isotope. It then finds candidate ions in a ppm window, narrowed by
 * predicted retention and drift ranges when the calibration models supply them. Around each
 * candidate it picks the best-scoring ion at every other isotope position inside retention and
 * mobility windows centred on that candidate. Clusters with at least two matched peaks are grouped
 * by charge. All mass lookups assume LeIons is sorted ascending by MassCal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talrelor.Processing.Math.Isotope3D;
using Talrelor.Processing.Math.Models;

using static Talrelor.IADBs.InputParams;

namespace Talrelor.IADBs
{
    class IonSearch
    {
        /// <summary>
        /// Predicts relative isotope intensities from the amino acid sequence; FindIonParentChild
        /// reads the reference isotope and the expected ratios between isotopes from it.
        /// </summary>
        ChemIsotopeModel _isotopeModel = new ChemIsotopeModel();

        ProcessingParameters _processingParameters;
        MobilityPeakWidthMapper _mobPWMapper;
        double _mobilityLowHighOffset;
        Calibration _calibration;

        public IonSearch(List<IonData> leIons, List<AmrtData> heAmrts,
            double mobilityHighLowOffset, ProcessingParameters processingParameters,
            Calibration calibration)
        {
            LeIons = leIons;
            HeAmrts = heAmrts;
            _processingParameters = processingParameters;
            // Converts a mobility position into an expected drift peak width, interpolated between
            // DriftFWHMStart and DriftFWHMEnd across MobilityChannels; DeltaMobility uses it.
            _mobPWMapper = new MobilityPeakWidthMapper(
                (float)processingParameters.DriftFWHMStart, (float)processingParameters.DriftFWHMEnd,
                processingParameters.MobilityChannels);
            _mobilityLowHighOffset = mobilityHighLowOffset;
            _calibration = calibration;
        }

        public List<IonData> LeIons { get; set; }

        public List<AmrtData> HeAmrts { get; set; }


        private AmrtData[] GetIonBin(AmrtData ionSearched)
        {
            return null;
        }

        /// <summary>
        /// Removes the 1.007276466 offset, adds 1.0033548378 per isotope step, divides by charge
        /// and restores the offset. Example: MH+ 1001.007276466 at charge 2 gives 1000 / 2 +
        /// 1.007276466 = 501.007276466 for isotope 0, and about 0.50168 more for isotope 1.
        /// </summary>
        private double MHPlusToMz(double mhPlus, int charge, int isotope)
        {
            return (mhPlus - 1.007276466 + 1.0033548378 * isotope) / charge
                + 1.007276466;
        }

        /// <summary>
        /// Exact inverse of MHPlusToMz: 501.007276466 at charge 2, isotope 0 maps back to
        /// 1001.007276466.
        /// </summary>
        private double MzToMHPlus(double m_z, int charge, int isotope)
        {
            return (m_z - 1.007276466) * charge
                - 1.0033548378 * isotope
                + 1.007276466;
        }

        /// <summary>
        /// Lower-bound binary search: returns the index of the first ion whose MassCal is at least
        /// m_z, or LeIons.Count when every ion is lighter. Example: masses [100, 200, 200, 300]
        /// give 1 for 200, 3 for 250 and 4 for 400. LeIons must be sorted ascending by MassCal.
        /// </summary>
        private int BinarySearchIonMass(double m_z)
        {
            int l = 0;
            int h = LeIons.Count;
            int hMinusOne = h - 1;
            while (l <= hMinusOne)
            {
                int mid = l + ((hMinusOne - l) >> 1);
                double valMid = LeIons[mid].MassCal;
                if (valMid < m_z)
                    l = mid + 1;
                else
                    hMinusOne = mid - 1;
            }
            // Walks left over any run of equal masses, so the returned index is the first of the
            // duplicates.
            if (l > 0 && l < h && LeIons[l].MassCal == m_z)
                for (; l > 0 && LeIons[l - 1].MassCal == m_z; l--) ;
            return l;
        }

        private static double GetMuWindowFromPPM(double mu, double muWindowPPM)
        {
            // The window is proportional to mass, with a fixed floor for small values: mass 1000
            // at 10 ppm gives 0.01, while any mass below 50 gets 0.04.
            return (mu >= 50.0) ? (mu * muWindowPPM / 1e6) : 0.04;
        }

        public float BinWindow(float ionChromFWHM)
        {
            // Clamps the chromatographic FWHM into [ChromFWHMMin, 5 × ChromFWHMMin] and then
            // scales it by BinFractionFWHM. Example: minimum 0.1 and FWHM 0.8 clamp to 0.5; with a
            // fraction of 0.5 the half-window becomes 0.25.
            if (ionChromFWHM < _processingParameters.ChromFWHMMin)
                ionChromFWHM = _processingParameters.ChromFWHMMin;
            else if (ionChromFWHM > 5.0f * _processingParameters.ChromFWHMMin)
                ionChromFWHM = 5.0f * _processingParameters.ChromFWHMMin;
            float binWindow = ionChromFWHM * _processingParameters.BinFractionFWHM;
            return binWindow;
        }


        /// <summary>
        /// Half of the expected drift peak width at this mobility, widened to the ion's own
        /// measured mobility FWHM when that is larger. Example: mapper width 4 and ion FWHM 6 give
        /// 3.
        /// </summary>
        private float DeltaMobility(float mobility, double amrtMobilityFWHM)
        {
            if (_mobPWMapper != null)
            {
                float bandWidth = _mobPWMapper.GetFWHMIndices(mobility);
                if (amrtMobilityFWHM > bandWidth)
                    bandWidth = (float)amrtMobilityFWHM;
                return bandWidth * 0.5f;
            }
            return _processingParameters.MobilityChannels;
        }

        #region Fitness

        /// <summary>
        /// Scores how well an ion fits an expected isotope peak; lower is better. The score sums
        /// squared normalised errors in mass (in units of muWindowPPM), retention time (in units of
        /// rtBinWidth) and mobility (in units of driftBinWidth), plus half the squared
        /// intensity-ratio error. Example: target 1000, ion 1000.005 and a 10 ppm window give a 5
        /// ppm error, 0.5 normalised, which adds 0.25.
        /// </summary>
        private double FitDistance(IonData ion, IonData fidIon,
            double targetIonMz, double muWindowPPM, float rtBinWidth,
            float driftBinWidth, double targetRatio)
        {
            double massError = (ion.MassCal - targetIonMz);
            double ppmMassError = 1.0e6 * massError / targetIonMz; //PPM error
            double muMassError = ppmMassError / muWindowPPM;
            // A mass error beyond one window counts as 1, so the mass term never adds more than 1;
            // the sign is lost on squaring.
            if (muMassError >= 1.0 || muMassError <= -1.0)
                muMassError = 1.0;

            double fitness = muMassError * muMassError;
            double timeError = ion.RetT - fidIon.RetT;
            double muTimeError = timeError / rtBinWidth;
            double sqrMuTimeError = muTimeError * muTimeError;
            fitness += sqrMuTimeError;

            double mobilityError = (ion.Mobility - fidIon.Mobility);
            double muMobilityError = mobilityError / driftBinWidth;
            double sqrMuMobilityError = muMobilityError * muMobilityError;
            fitness += sqrMuMobilityError;
            // Compares the candidate's response relative to the reference ion with the model
            // ratio, in thirds. A ratio equal to targetRatio adds 0; four times the target gives
            // (4 − 1) / 3 = 1, which adds 0.5, and the error is capped there.
            double ratio = ion.Response / fidIon.Response;
            double ratioSgnl = 3.0;
            double ratioError = (ratio / targetRatio - 1) / ratioSgnl;
            if (ratioError >= 1.0 || ratioError <= -1.0)
            {
                ratioError = 1.0;
            }
            fitness += 0.5 * ratioError * ratioError;
            return fitness;
        }
        #endregion

        #region Enumerate all matched ions in a range.
        /// <summary>
        /// Lazily yields the ions within ±GetMuWindowFromPPM of mz that satisfy predicate. It
        /// starts at the binary-search lower bound and stops at the first mass beyond the window,
        /// which relies on the mass ordering. Each enumeration repeats the search, so callers that
        /// need the results more than once materialise them with ToList.
        /// </summary>
        IEnumerable<IonData> GetMatchedIons(double mz,
            double muWindowPPM, Func<IonData, bool> predicate)
        {
            var muWindow = GetMuWindowFromPPM(mz, muWindowPPM);
            var mzStart = mz - muWindow;
            var mzEnd = mz + muWindow;

            int i = BinarySearchIonMass(mzStart);

            for (; i < LeIons.Count; i++)
            {
                IonData ionData = LeIons[i];
                if (ionData.MassCal > mzEnd)
                    break;
                if (predicate(ionData))
                    yield return LeIons[i];
            }
        }
        #endregion

        /// <summary>
        /// Try use the technique to find the ion charge pair from the binned ion.
        /// </summary>
        public ParentChild FindIonParentChild(double MHPlus, ProteinData.SubSequence sequence,
            IEnumerable<Modification> modifications, double muWindowPPM)
        {
            var isotopePattern = _isotopeModel.GetIsotopePatternByAminoAcidSequence(sequence);
            bool isRetentionModelReady = false;
            // Half-width of the retention window, measured in model medians on each side of the
            // predicted time.
            const float rtWindowMedians = 5f;
            var response = _processingParameters.LeIonThreshold;

            var isotopeCount = isotopePattern.Count;
            float lowRT = 0;
            float highRT = float.MaxValue;
            // With a usable retention model, candidates are limited to the predicted time ± 5
            // medians. Example: predicted 30 with a median of 0.2 gives [29, 31]. Without one the
            // bounds stay at 0 and float.MaxValue.
            if (_calibration.RtModel.IsOK)
            {
                float? predictedRT = _calibration.RtModel.CalcRTFromModel(sequence, modifications, MHPlus);
                if (predictedRT != null)
                {
                    float median = _calibration.RtModel.MedianDetaT((float)predictedRT);
                    isRetentionModelReady = true;
                    lowRT = (predictedRT.Value - rtWindowMedians * median);
                    highRT = (predictedRT.Value + rtWindowMedians * median);
                }
            }

            bool isDriftModelReady = false;
            double lowDrift = 0.0;
            double highDrift = float.MaxValue;
            // The model picks which isotope serves as the reference peak for locating candidates;
            // fiducialIsotopeRatio is the model intensity of isotope 0 relative to that peak.
            var fiducialIonIsotope = isotopePattern.ModelFiducialIonIsotope();
            var fiducialIsotopeRatio = isotopePattern.ModelIsotopeRatio(0, fiducialIonIsotope);
            var numberOfBasicAminoAcid = DBConstants.basicAminoAcidsSearcher.IndexesOf(sequence).Count();
            // Highest charge tried: one per basic residue, plus one, plus one per 12 residues.
            // Example: 25 residues with 2 basic residues give 2 + 1 + 2 = 5.
            var maxCharge = numberOfBasicAminoAcid + 1 + sequence.Length / 12;
            // Indexed by charge. Each entry holds the cluster lists found for that charge, and
            // each cluster is indexed by isotope number.
            var chargedScans = new AutoGrowList<List<List<AutoGrowList<IonData>>>>();

            for (var charge = 1; charge <= maxCharge; charge++)
            {
                // Drift bounds are predicted separately for each charge, because the drift model
                // takes the charge as input.
                if (_calibration.DriftModel.IsModelOK())
                {
                    double? predictedDrift = _calibration.DriftModel.CalcDriftFromModel(sequence, modifications, charge, MHPlus);
                    if (predictedDrift != null)
                    {
                        isDriftModelReady = true;
                        _calibration.DriftModel.MinMax(predictedDrift.Value, charge, out lowDrift, out highDrift);
                    }
                }
                // Candidate filter: retention range, drift range, both, or no restriction at all,
                // depending on which models produced a prediction.
                Func<IonData, bool> ionSelectionForFidus = x => true;
                if (isRetentionModelReady)
                {
                    if (isDriftModelReady)
                    {
                        ionSelectionForFidus = x => x.RetT >= lowRT && x.RetT <= highRT && x.Mobility >= lowDrift && x.Mobility <= highDrift;
                    }
                    else
                        ionSelectionForFidus = x => x.RetT >= lowRT && x.RetT <= highRT;
                }
                else if (isDriftModelReady)
                    ionSelectionForFidus = x => x.Mobility >= lowDrift && x.Mobility <= highDrift;

                var fiduIonMz = MHPlusToMz(MHPlus, charge, fiducialIonIsotope);
                List<AutoGrowList<IonData>> ionChromPeaksPerCharge = new List<AutoGrowList<IonData>>();

                var fiduIons = GetMatchedIons(fiduIonMz, muWindowPPM, ionSelectionForFidus);

                foreach (var fiduIon in fiduIons)
                {
                    AutoGrowList<IonData> ionChromPeaksOfDifferentIsotope = new AutoGrowList<IonData>();
                    //collect peaks
                    var rtWindow = BinWindow(fiduIon.Fwhm);
                    var rtLow = fiduIon.RetT - rtWindow;
                    var rtHigh = fiduIon.RetT + rtWindow;
                    var driftWindow = DeltaMobility(fiduIon.Mobility, fiduIon.MobilityFWHM) * _processingParameters.DriftBinFractionFWHM;
                    var driftLow = fiduIon.Mobility - driftWindow;
                    var driftHigh = fiduIon.Mobility + driftWindow;
                    Func<IonData, bool> ionSelection = x => x.RetT >= rtLow && x.RetT <= rtHigh && x.Mobility >= driftLow && x.Mobility <= driftHigh;

                    // The candidate occupies its own isotope slot; the other slots are filled
                    // relative to it.
                    ionChromPeaksOfDifferentIsotope[fiducialIonIsotope] = fiduIon;

                    IonData fidusIon = null;
                    // When the reference isotope is isotope 0, the candidate is its own first
                    // peak. Otherwise the isotope-0 peak is searched separately, and the lowest
                    // FitDistance wins, scored against the model ratio of isotope 0 to the
                    // reference.
                    if (fiducialIonIsotope == 0)
                    {
                        fidusIon = fiduIon;
                    }
                    else
                    {
                        var fidusIonMz = MHPlusToMz(MHPlus, charge, 0);
                        var extendedIons = GetMatchedIons(fidusIonMz, muWindowPPM, ionSelection).ToList();
                        var targetRatio = isotopePattern.ModelIsotopeRatio(0, fiducialIonIsotope);
                        IonData closestFidusIon = null;
                        double costOfClosestFidusIon = double.MaxValue;
                        foreach (var extendIon in extendedIons)
                        {
                            double cost = FitDistance(extendIon, fiduIon, fidusIonMz, muWindowPPM, rtWindow, driftWindow, targetRatio);
                            if (closestFidusIon == null || cost < costOfClosestFidusIon)
                            {
                                closestFidusIon = extendIon;
                                costOfClosestFidusIon = cost;
                            }
                        }
                        fidusIon = closestFidusIon;
                    }

                    // With no isotope-0 ion found, the expected intensity is the candidate's
                    // response times the model ratio. If that exceeds twice LeIonThreshold, break
                    // ends the loop over the remaining candidates for this charge. Example:
                    // response 1000, ratio 0.6 and threshold 200 give 600 > 400. Otherwise slot 0
                    // stays null and this candidate goes on.
                    if (fidusIon == null)
                    {
                        var refIntensity = (float)(fiduIon.Response * fiducialIsotopeRatio);
                        if (refIntensity > 2 * response)
                            break;
                    }
                    ionChromPeaksOfDifferentIsotope[0] = fidusIon;

                    // Fills the isotopes between 0 and the reference peak. The first position with
                    // no matching ion stops the loop, so later slots in that range stay empty.
                    for (int isotopeIndex = 1; isotopeIndex < fiducialIonIsotope; isotopeIndex++)
                    {
                        var targetIonMz = MHPlusToMz(MHPlus, charge, isotopeIndex);
                        var extendedIons = GetMatchedIons(targetIonMz, muWindowPPM, ionSelection).ToList();
                        var targetRatio = isotopePattern.ModelIsotopeRatio(isotopeIndex, fiducialIonIsotope);

                        IonData closestIonChromPeaks = null;
                        double costOfClosestIonChromPeaks = double.MaxValue;

                        foreach (var extendIon in extendedIons)
                        {
                            var cost = FitDistance(extendIon, fiduIon, targetIonMz, muWindowPPM, rtWindow, driftWindow, targetRatio);
                            if (closestIonChromPeaks == null || cost < costOfClosestIonChromPeaks)
                            {
                                closestIonChromPeaks = extendIon;
                                costOfClosestIonChromPeaks = cost;
                            }
                        }
                        if (closestIonChromPeaks == null)
                            break;
                        ionChromPeaksOfDifferentIsotope[isotopeIndex] = closestIonChromPeaks;
                    }
                    // Fills the isotopes above the reference peak, up to and including
                    // isotopeCount, and stops at the first position with no match.
                    for (int isotopeIndex = fiducialIonIsotope + 1; isotopeIndex <= isotopeCount; isotopeIndex++)
                    {
                        var targetIonMz = MHPlusToMz(MHPlus, charge, isotopeIndex);
                        var extendedIons = GetMatchedIons(targetIonMz, muWindowPPM, ionSelection).ToList();
                        var targetRatio = isotopePattern.ModelIsotopeRatio(isotopeIndex, fiducialIonIsotope);

                        IonData closestIonChromPeaks = null;
                        double costOfClosestIonChromPeaks = double.MaxValue;

                        foreach (var extendIon in extendedIons)
                        {
                            var cost = FitDistance(extendIon, fiduIon, targetIonMz, muWindowPPM, rtWindow, driftWindow, targetRatio);
                            if (closestIonChromPeaks == null || cost < costOfClosestIonChromPeaks)
                            {
                                closestIonChromPeaks = extendIon;
                                costOfClosestIonChromPeaks = cost;
                            }
                        }
                        if (closestIonChromPeaks == null)
                            break;
                        ionChromPeaksOfDifferentIsotope[isotopeIndex] = closestIonChromPeaks;
                    }
                    // A cluster is kept only when at least two isotope slots are filled, for
                    // example the reference peak plus one neighbour.
                    int peakCount = ionChromPeaksOfDifferentIsotope.Where(x => x != null).Count();
                    if (peakCount >= 2)
                        ionChromPeaksPerCharge.Add(ionChromPeaksOfDifferentIsotope);
                }
                // Charges with no qualifying cluster leave their chargedScans slot unset.
                if (ionChromPeaksPerCharge.Count > 0)
                {
                    if (chargedScans[charge] == null)
                        chargedScans[charge] = new List<List<AutoGrowList<IonData>>>();
                    chargedScans[charge].Add(ionChromPeaksPerCharge);
                }
            }
            return null;
        }
    }
}
