/*
 * Groups 3D peaks (m/z, retention time, drift) into isotope clusters and attaches fragment
 * clusters to precursor clusters. DeisotopeIons splits the non-excluded peaks into LE and HE
 * lists. The LE step chains ions spaced 1/z apart in m/z, working from the highest allowed charge
 * down. It checks each chain against a model distribution from IsotopePatternCalc and wraps each
 * kept cluster in a PrecursorProduct. The HE step then runs in parallel over those precursors:
 * inside each precursor's retention-time and drift window it looks for a residual copy of the
 * precursor, then for product clusters at each lower charge through ValidateCluster. Peaks share
 * state through the PeakHolder fields Exclude, IsMassMatched and NumMatches; Exclude is set on
 * every input ion and cleared for ions taken into a validated cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talrelor.Schema;
using Talrelor.Processing.Math.Isotope3D;
using Talrelor.Utilities;
using System.Threading.Tasks;

namespace Talrelor.Select3D
{
    /// <summary>
    /// This implements algorithms to "deisotope" 3D peaks:
    ///  * Identify isotopically related peaks
    ///  * Bin product ions to their precursors
    /// </summary>
    public class Isotope3D
    {
        /// <summary>
        /// Ratio of a Gaussian's full width at half maximum to its standard deviation, 2·sqrt(2·ln
        /// 2) ≈ 2.3548. It turns the response-weighted m/z sigma of a cluster into MzFWHM.
        /// </summary>
        public static readonly double FwhmPerSigma = 2 * Math.Sqrt(2 * Math.Log(2, Math.E));
        /// <summary>
        /// Mass of a proton in daltons, used by the m/z and MH+ conversions below.
        /// </summary>
        public static readonly double ProtonMassAmu = 1.007276466812;
        public static readonly double ElectronMassAmu = 0.0;
        /// <summary>
        /// Floor on the expected drift FWHM. With the default DriftFwhmWindowFactor of 0.5, it
        /// keeps every drift window at least ±0.75 wide, even when the peak or the schedule reports
        /// a narrower width.
        /// </summary>
        private const double LowDriftFwhmLimit = 1.5;


        /// <summary>
        /// Receives progress and log messages from both deisotoping steps. In the HE step it is
        /// called from several threads.
        /// </summary>
        private readonly StatusReporterAdapter _reporter;
        /// <summary>
        /// Gives the expected drift FWHM at a drift position when ApplyApexDriftFwhmSchedule is on.
        /// A negative result is taken to mean no value is available.
        /// </summary>
        private readonly MobilityPeakWidthMapper _driftPeakWidthMapper;
        private readonly Params _params;
        /// <summary>
        /// Model isotope calculator. It is configured once in the constructor for fractional
        /// abundances, and MaxMHPlus caps the mass searched at each charge.
        /// </summary>
        private readonly IsotopePatternCalc _ipc;
        /// <summary>
        /// Limits the Parallel.ForEach over precursors in the HE step.
        /// </summary>
        private readonly ParallelOptions _parallelOptions;

        public class Params
        {
            public string IpcPath;
            public int MaxCPUs = -1; // This will be set to the number of cpus in the machine
            public int MaxPrecursorZ = 8;
            public int MinPrecursorZ = 1;
            public int MinLeIsotopes = 2;
            public int MinHeIsotopes = 1;
            /// <summary>
            /// Half-width of the retention-time window, as a fraction of the reference peak's
            /// retention FWHM. For example, an FWHM of 0.3 gives ±0.06.
            /// </summary>
            public float RetTimeFwhmWindowFactor = 0.2f;
            /// <summary>
            /// Half-width of the drift window, as a fraction of the expected drift FWHM after the
            /// LowDriftFwhmLimit floor is applied.
            /// </summary>
            public float DriftFwhmWindowFactor = 0.5f;
            /// <summary>
            /// The m/z tolerance is targetMz / MsResolution times this factor. At m/z 500 and
            /// resolution 20000 it gives 0.025 × 0.6667 ≈ ±0.0167.
            /// </summary>
            public float MassFwhmWindowFactor = 0.6667f;
            /// <summary>
            /// Divides m/z to give the mass bin width. It is also rounded to an int for the isotope
            /// calculator's Resolution.
            /// </summary>
            public double MsResolution = -1;
            public bool ApplyApexDriftFwhmSchedule = true;
            /// <summary>
            /// Added to the precursor drift to centre the product drift window, until a residual
            /// cluster is found and recentres it.
            /// </summary>
            public float ProductDriftOffset = -2.5f;
            public bool EmitProductDriftOffsetData = false;
            public bool ApplyIsotopeModel = true;
            /// <summary>
            /// Product counts above precursor counts times this value are rejected. Zero or less
            /// turns the check off.
            /// </summary>
            public float ProdPrecMaxIntensityRatio = 1;
            /// <summary>
            /// Product counts below precursor counts divided by this value are rejected. Zero or
            /// less turns the check off.
            /// </summary>
            public float PrecProdMinIntensityRatio = 250;
            /// <summary>
            /// Multiplied by AppliedLeThreshold or AppliedHeThreshold to give the minimum predicted
            /// isotope intensity that stays in a cluster.
            /// </summary>
            public float IsoIntensityThresholdFactor;
            public int AppliedLeThreshold = -1;
            public int AppliedHeThreshold = -1;
            /// <summary>
            /// An observed isotope must lie within ±this fraction of its predicted intensity. Below
            /// the range ends the cluster; above it is clamped and marked corrected.
            /// </summary>
            public float IsoIntensityRangeFactor = .5f;
            /// <summary>
            /// When positive, an LE cluster whose summed counts fall below this value is dropped.
            /// </summary>
            public int LeBinIntensityThreshold = -1;
            public bool ApplyPurityScores = false;
        }

        /// <summary>
        /// Converts an observed m/z at a given charge to singly protonated mass. Example: m/z 500.5
        /// at z = 2 gives 2 × (500.5 − 1.007276466812) + 1.007276466812 ≈ 999.99272. At z = 1 only
        /// ElectronMassAmu is added.
        /// </summary>
        public static double MzToMhplus(double mz, int charge)
        {
            if (charge == 1)
            {
                return mz + ElectronMassAmu;
            }
            else
            {
                return charge*(mz - ProtonMassAmu) + ProtonMassAmu + ElectronMassAmu;
            }
        }

        /// <summary>
        /// Inverse of MzToMhplus. Example: MH+ 999.992723533188 at z = 2 gives (999.992723533188 +
        /// 1.007276466812) / 2 = 500.5, which recovers the m/z above.
        /// </summary>
        public static double MhplusToMz(double mhplus, int charge)
        {
            if (charge == 1)
            {
                return mhplus - ElectronMassAmu;
            }
            else
            {
                return (mhplus + (charge - 1) * ProtonMassAmu - ElectronMassAmu) / charge;
            }
        }

        /// <summary>
        /// Both applied thresholds must be set whenever ApplyIsotopeModel is true, because they
        /// scale the intensity cutoffs used in cluster validation. MaxCPUs of zero or less falls
        /// back to Environment.ProcessorCount.
        /// </summary>
        public Isotope3D(StatusReporterAdapter reporter, MobilityPeakWidthMapper driftPeakWidthMapper, Params parameters)
        {
            _reporter = reporter;
            _driftPeakWidthMapper = driftPeakWidthMapper;
            if (parameters == null) throw new ArgumentException("parameters");

            if (parameters.ApplyIsotopeModel)
            {
                if (parameters.AppliedLeThreshold == -1)
                {
                    throw new ArgumentException("AppliedLeThreshold not set", "parameters");
                }
                if (parameters.AppliedHeThreshold == -1)
                {
                    throw new ArgumentException("AppliedHeThreshold not set", "parameters");
                }
            }

            _params = parameters;

            // Fractional abundance normalisation lets observed counts divided by a model abundance
            // estimate the monoisotope intensity directly.
            _ipc = new IsotopePatternCalc(_params.IpcPath)
            {
                Normalization =  IsotopePatternCalc.NormalizationMode.FractionalAbundance,
                Resolution = (int) Math.Round(_params.MsResolution)
            };

            _parallelOptions = new ParallelOptions() {MaxDegreeOfParallelism = _params.MaxCPUs > 0 ? _params.MaxCPUs : Environment.ProcessorCount};
        }

        /// <summary>
        /// LE ions must be processed first: the precursor clusters they yield are the targets that
        /// the HE ions are binned to. Each ToList builds a new list, so the sorting done inside
        /// both steps leaves the caller's peaks list in its original order.
        /// </summary>
        public List<PrecursorProduct<ChargeCluster>> DeisotopeIons(List<PeakHolder> peaks)
        {
            var leIons = peaks.Where(peak => peak.Peak.isLE && !peak.Exclude).ToList();

            string title = "Deisotoping and charge-state reducing LE ions...";
            var precursorProducts = DeisotopeAndBinPrecursorIons(leIons, _params.MinLeIsotopes, title);
            
            var heIons = peaks.Where(peak => !peak.Peak.isLE && !peak.Exclude).ToList();
            
            title = "Deisotoping and binning HE ions to their precursors...";
            DeisotopeAndBinProductIons(ref precursorProducts, heIons, title);

            return precursorProducts;
        }

        /// <summary>
        /// Sorts the given array in place and returns its middle value, or the mean of the two
        /// middle values for an even length. For example, {4, 1, 3, 2} becomes {1, 2, 3, 4}, and
        /// the result is (3 + 2) / 2 = 2.5. A null or empty array yields 0.
        /// </summary>
        private static double Median(double[] values)
        {
            if (values == null || values.Length == 0)
            {
                return 0;
            }

            Array.Sort(values);
            int length = values.Length;
            int halfIndex = length/2;
            double median = length % 2 == 0 ? (values[halfIndex] + values[halfIndex - 1])/2 : values[halfIndex];
            return median;
        }

        /// <summary>
        /// Deisotoping
        /// From a general list of peaks, identify isotopes for LE ions at charge state from max downro to 1
        /// </summary>
        private List<PrecursorProduct<ChargeCluster>> DeisotopeAndBinPrecursorIons(
            List<PeakHolder> leIons,
            int minClusterIons,
            string title = "")
        {
            // Every LE ion starts excluded, and only ions placed in a kept cluster are cleared.
            // The final excluded count therefore counts ions that never joined a cluster at any
            // charge.
            _reporter.ReportDescription(title);
            _reporter.LogOutputMessage(title);
            foreach (var leIon in leIons)
            {
                leIon.Exclude = true;
            }

            var ionsSortedByMass = leIons;
            var mphMassSorter = PeakHolder.SortByMassAscending();

            // The lower-bound search below needs ascending m/z order. Without LE ions there is
            // nothing to cluster.
            ionsSortedByMass.Sort(mphMassSorter);
            if (ionsSortedByMass.Count == 0)
                return new List<PrecursorProduct<ChargeCluster>>();
            // The largest observed m/z is the upper limit for chaining at every charge, possibly
            // lowered below by the calculator's mass limit.
            double maxExpMz = ionsSortedByMass.Last().Peak.m_z; // For the max charge

            int maxCharge = _params.MaxPrecursorZ;
            int minCharge = _params.MinPrecursorZ;
            if (maxCharge < minCharge)
            {
                throw new ApplicationException("MaxPrecursorZ must be greater than or equal to MinPrecursorZ");
            }
            var precursorProducts = new List<PrecursorProduct<ChargeCluster>>();
            var matchList = new List<PeakHolder>();

            int totalNumClusters = 0;
            int totalNumMatchIons = 0;

            // Charges are tried from high to low. An ion claimed at a higher charge is
            // IsMassMatched and skipped at lower ones, so a z = 2 chain spaced 0.5 apart is not
            // split into z = 1 pieces first.
            for (int z = maxCharge; z >= minCharge; z--)
            {
                double expMz = maxExpMz; // Maximum M/Z that can match at that charge state
                                         // For a given charge state, look through ions that may match isotopic distributions
                double expectedMw = MzToMhplus(expMz, z);
                // Caps the search so that no chain extends past the largest MH+ the isotope
                // calculator supports at this charge.
                if (expectedMw > _ipc.MaxMHPlus)
                {
                    expectedMw = _ipc.MaxMHPlus;
                    expMz = MhplusToMz(expectedMw, z);
                }

                // Neighbouring isotopes of a charge-z ion differ by about 1/z in m/z, for example
                // 0.5 at z = 2.
                double massSpacing = 1d / z;
                int clusterCount = 0;
                int multiIsotopeClusterCount = 0;
                int degenerateClusterCount = 0;
                _reporter.LogOutputMessage("Matching isotopes at charge state z = {0}", z);
                _reporter.SetupProgressIteration(1.0f, ionsSortedByMass.Count);

                // Each unmatched ion, in ascending m/z, is tried as a monoisotope. Later chains
                // can reuse ions only if earlier clusters did not mark them.
                for (int i = 0; i < ionsSortedByMass.Count; i++)
                {
                    var ionTarget = ionsSortedByMass[i];
                    if (ionTarget.IsMassMatched)
                    {
                        continue;
                    }

                    matchList.Clear();
                    matchList.Add(ionTarget);

                    double targetMz = ionTarget.Peak.m_z + massSpacing;

                    float expRet = ionTarget.Peak.fwhm*_params.RetTimeFwhmWindowFactor;
                    float minExpRet = ionTarget.Peak.retTime - expRet;
                    float maxExpRet = ionTarget.Peak.retTime + expRet;

                    double expDrift;
                    if (_params.ApplyApexDriftFwhmSchedule)
                    {
                        // The expected width comes from the drift-width schedule at the ion's
                        // drift position. A negative result signals no entry, and the ion's own
                        // measured width is used instead.
                        expDrift = _driftPeakWidthMapper.GetFWHMIndices((float)ionTarget.Peak.drift);
                        if (expDrift < 0)
                        {
                            // Unable to determine the expected driftFwhm...just use the actual drift width
                            expDrift = ionTarget.Peak.driftFwhm;
                        }
                    }
                    else
                    {
                        expDrift = ionTarget.Peak.driftFwhm;
                    }

                    if (expDrift < LowDriftFwhmLimit)
                    {
                        expDrift = LowDriftFwhmLimit;
                    }

                    double expDriftWidth = expDrift * _params.DriftFwhmWindowFactor;
                    double minExpDrift = ionTarget.Peak.drift - expDriftWidth;
                    double maxExpDrift = ionTarget.Peak.drift + expDriftWidth;

                    // Extends the chain one isotope at a time while the next expected position
                    // stays within the charge's m/z limit. The next target is measured from the
                    // matched peak, not from the starting ion.
                    while (targetMz <= expMz)
                    {
                        // DetermineMatchedPeakHolder - find the peak that matches the mzloc within the lower and upper mass bounds (tolerance)
                        double mzBinSize = targetMz/_params.MsResolution;
                        double massTolerance = mzBinSize * _params.MassFwhmWindowFactor;
                        double minMass = targetMz - massTolerance; //bounds for the lower m/z we can match
                        double maxMass = targetMz + massTolerance; //bounds for the upper m/z we can match

                        // select the first unmatched peak in range that also lies within the retention time and drift windows
                        PeakHolder bestProduct = null;
                        int k;

                        // A probe holding only the lower m/z bound. With the mass comparer, the
                        // search finds the first ion at or above minMass.
                        var lowerBoundKey = new PeakHolder {Peak = new Peak {m_z = minMass}};
                        int iStart = ListHelper.LowerBound(ionsSortedByMass, lowerBoundKey, mphMassSorter);
                        if (iStart >= 0)
                        {
                            k = iStart;
                        }
                        else
                        {
                            // A negative result is treated as the bitwise complement of the
                            // insertion point, as with List.BinarySearch.
                            k = ~iStart;
                        }

                        while (k < ionsSortedByMass.Count)
                        {
                            var candidate = ionsSortedByMass[k];
                            ++k;
                            if (candidate.IsMassMatched) continue;
                            // The list is in ascending m/z, so once one candidate passes maxMass,
                            // none further on can fit.
                            if (candidate.Peak.m_z > maxMass) break; //stop looking if the peak m/z is greater than our range

                            if (candidate.Peak.retTime < minExpRet || candidate.Peak.retTime > maxExpRet) continue;
                            if (candidate.Peak.drift < minExpDrift || candidate.Peak.drift > maxExpDrift) continue;
                            // The lowest-m/z candidate passing both windows is taken, not the one
                            // nearest targetMz.
                            bestProduct = candidate;
                            break;
                        }

                        if (bestProduct == null)
                        {
                            // No more matches found
                            break;
                        }

                        matchList.Add(bestProduct);

                        // The lastMatch becomes our new Peak target
                        targetMz = bestProduct.Peak.m_z + massSpacing;
                    }

                    // A chain must hold at least two ions to be considered at all.
                    if (matchList.Count > 1)
                    {
                        var peak = matchList.First();
                        var isoList = new List<Isotope>();
                        uint totalCounts = 0;

                        bool isZ1Saturated = false;
                        if (z == 1)
                        {
                            // At z = 1, a first ion whose m/z-to-drift ratio exceeds 9 is recorded
                            // as a single-isotope cluster at z = 2. Only that first ion is marked;
                            // the other chain members stay free for later chains.
                            double ratio = peak.Peak.m_z/peak.Peak.drift;
                            if (ratio > 9)
                            {
                                isZ1Saturated = true;

                                // Assume doubly charged
                                var isotope = new Isotope
                                {
                                    Number = 0,
                                    MHPlus = MzToMhplus(peak.Peak.m_z, 2),
                                    Z = 2,
                                    Counts = peak.Counts,
                                    IsCorrected = false,
                                    Ph = peak
                                };
                                isoList.Add(isotope);
                                totalCounts = peak.Counts;
                                peak.IsMassMatched = true;
                                peak.Exclude = false;
                                peak.NumMatches += 1;
                                clusterCount += 1;
                                multiIsotopeClusterCount += 1;
                            }
                        }

                        if (!isZ1Saturated)
                        {
                            double mhPlus = MzToMhplus(peak.Peak.m_z, z);
                            // Model abundances for a monoisotope at this MH+. Only as many
                            // isotopes as both the chain and the model supply are compared.
                            var distribution = _ipc.CalcIsotopicDistributionFromMHPlus(mhPlus);
                            int numIsos = Math.Min(matchList.Count, distribution.Count());
                            var monoRatio = new double[numIsos];
                            int j;
                            for (j = 0; j < numIsos; j++) // j = isotope index, 0 = mono
                            {
                                // Each ion's counts divided by its model abundance estimates the
                                // monoisotope intensity that ion implies. Taking the median keeps
                                // one outlying ion from skewing the estimate.
                                monoRatio[j] = matchList[j].Counts/distribution[j];
                            }
                            double monoisotopeIntensity = Median(monoRatio);

                            float thresholdIntensity = _params.IsoIntensityThresholdFactor*_params.AppliedLeThreshold;
                            // Worked case: counts {1000, 900, 400} against abundances {0.5, 0.4,
                            // 0.1} give ratios {2000, 2250, 4000} and a median of 2250. Predicted
                            // counts are then 1125, 900 and 225. With a range factor of 0.5, the
                            // third isotope's ceiling is 337, so 400 is clamped to 337 and marked
                            // corrected.
                            for (j = 0; j < numIsos; j++) // j = isotope index, 0 = mono
                            {
                                double calculatedIntensity = monoisotopeIntensity * distribution[j];
                                // Isotopes predicted below the cutoff end the cluster, because
                                // later isotopes in a chain are not expected to rise again.
                                if (calculatedIntensity < thresholdIntensity)
                                {
                                    break;
                                }

                                uint maxIntensity = (uint)((1 + _params.IsoIntensityRangeFactor) * calculatedIntensity);
                                uint minIntensity = (uint)((1 - _params.IsoIntensityRangeFactor) * calculatedIntensity);
                                var matchHolder = matchList[j];
                                uint matchedIntensity = matchHolder.Counts;
                                // An ion far weaker than predicted is taken as not belonging, so
                                // the cluster is cut there and later ions are not used.
                                if (matchedIntensity < minIntensity)
                                {
                                    break;
                                }

                                uint intensity = matchedIntensity;
                                bool isCorrected = false;
                                if (intensity > maxIntensity)
                                {
                                    intensity = maxIntensity;
                                    isCorrected = true;
                                }

                                var isotope = new Isotope
                                {
                                    Number = (uint) j,
                                    MHPlus = MzToMhplus(matchHolder.Peak.m_z, z),
                                    Z = z,
                                    Counts = intensity,
                                    IsCorrected = isCorrected,
                                    Ph = matchHolder
                                };
                                isoList.Add(isotope);
                                totalCounts += intensity;
                            }

                            // After the loop, j equals the number of isotopes accepted. Zero or
                            // one accepted isotope makes the cluster degenerate; its ions stay
                            // unmatched and excluded.
                            if (j < 2)
                            {
                                if (j > 0)
                                {
                                    // A single accepted isotope is degenerate, so the cluster is emptied.
                                    isoList.RemoveAll(x => true);
                                }
                                degenerateClusterCount += 1;
                            }
                            else if (_params.LeBinIntensityThreshold > 0  && totalCounts < _params.LeBinIntensityThreshold)
                            {
                                // Excluding this LE match
                                isoList.RemoveAll(x => true);
                            }
                            else
                            {
                                // Only kept clusters claim their ions. That stops the ions from
                                // starting or joining chains at lower charges.
                                foreach (var isotope in isoList)
                                {
                                    // match is ok...mark values
                                    isotope.Ph.IsMassMatched = true;
                                    isotope.Ph.Exclude = false;
                                    isotope.Ph.NumMatches += 1;
                                }
                                clusterCount += 1;
                                multiIsotopeClusterCount += isoList.Count;
                            }
                        }

                        if (isoList.Count > 0)
                        {
                            // Retention FWHM, drift FWHM and m/z sigma are averages weighted by
                            // each isotope's response. For example, responses 3 and 1 with FWHMs
                            // 0.2 and 0.4 give 0.25.
                            double intensity = isoList.Sum(x => x.Ph.Peak.response);
                            double sigma = 0;
                            double fwhm = 0; // could replace with expected fwhm by scan mode
                            double driftFwhm = 0;
                            double totalResponse = 0;
                            foreach (var isotope in isoList)
                            {
                                sigma += isotope.Ph.Peak.response * isotope.Ph.Peak.sigmaAmu / intensity;
                                fwhm += isotope.Ph.Peak.response * isotope.Ph.Peak.fwhm  / intensity;
                                driftFwhm += isotope.Ph.Peak.response * isotope.Ph.Peak.driftFwhm / intensity;
                                totalResponse += isotope.Ph.Peak.response;
                            }

                            double mzFwhm = FwhmPerSigma*sigma;

                            int chargeState = isZ1Saturated ? 2 : z;
                            var cluster = new ChargeCluster
                            {
                                Z = chargeState,
                                MHPlus = MzToMhplus(matchList[0].Peak.m_z, chargeState),
                                Intensity = totalResponse,
                                Counts = totalCounts,
                                Isotopes = isoList,
                                MzFWHM = mzFwhm,
                                RetTimeFWHM = fwhm,
                                DriftFWHM = driftFwhm
                            };

                            var pp = new PrecursorProduct<ChargeCluster>
                            {
                                Precursor = cluster,
                                Counts = totalCounts
                            };

                            precursorProducts.Add(pp);
                        }
                    }

                    _reporter.IncrementProgress();
                }

                totalNumClusters += clusterCount;
                totalNumMatchIons += multiIsotopeClusterCount;
                _reporter.LogOutputMessage("  Found {0:N0} matched clusters containing {1:N0} ions; discarded {2:N0} degenerate clusters",
                                    clusterCount, multiIsotopeClusterCount, degenerateClusterCount);
            }

            // Counts ions cleared by a kept cluster at any charge. The rest are reported as
            // excluded.
            int matchedIons = leIons.Count(x => !x.Exclude);
            var excludedIons = leIons.Count - matchedIons;

            _reporter.LogOutputMessage("Found total of {0:N0} matched clusters containing {1:N0} ions; excluded {2:N0} ions", totalNumClusters, totalNumMatchIons, excludedIons);

            return precursorProducts;
        }

        /// <summary>
        /// Deisotoping and Binning HE ions into LE ion precursors
        /// From a general list of peaks, identify isotopes for HE ions at charge state from max downro to 1
        /// As we deisotope subtracting matched HE ions, we then need to reassign them to existing LE ions
        /// </summary>
        private void DeisotopeAndBinProductIons(
            ref List<PrecursorProduct<ChargeCluster>> precursorProducts,
            List<PeakHolder> heIons,
            string title)
        {
            // As in the LE step, all HE ions start excluded. Any ion taken into a validated
            // cluster is cleared, including residuals and products that the intensity ratios later
            // reject.
            _reporter.ReportDescription(title);
            _reporter.LogOutputMessage(title);
            foreach (var heIon in heIons)
            {
                heIon.Exclude = true;
            }

            var mphMassSorter = PeakHolder.SortByMassAscending();

            var ionsSortedByMass = heIons;
            ionsSortedByMass.Sort(mphMassSorter);
            if (ionsSortedByMass.Count == 0)
                return;
            double maxExpMz = ionsSortedByMass.Last().Peak.m_z; // For the max charge

            int totalNumClusters = 0;
            int totalNumMatchIons = 0;
            int totalNumResiduals = 0;
            bool firstResidual = true;

            var mphMassSorterForMatch = MatchedPeakHolder.SortByMassAscending();

            // Each precursor reports progress once when its task finishes.
            _reporter.SetupProgressIteration(0.1f, precursorProducts.Count);

            // Precursors are handled in parallel. Each builds its own MatchedPeakHolder wrappers,
            // so IsMatched marks apply within one precursor only, and one HE ion can join clusters
            // of several precursors. Shared PeakHolder state is touched through Exclude and an
            // interlocked NumMatches increment.
            Parallel.ForEach(precursorProducts, _parallelOptions, pp =>
            {
                var precursor = pp.Precursor;
                if (precursor.Z < 1)
                {
                    throw new ApplicationException(string.Format("Unexpected precursor charge cluster state z = {0}", pp.Precursor.Z));
                }

                // The retention window is centred on the precursor's retention time, with a width
                // taken from its monoisotope peak's FWHM.
                float expRet = precursor.MonoIsotope.Ph.Peak.fwhm * _params.RetTimeFwhmWindowFactor;
                float minExpRet = precursor.RetTime - expRet;
                float maxExpRet = precursor.RetTime + expRet;

                double expDrift;
                if (_params.ApplyApexDriftFwhmSchedule)
                {
                    expDrift = _driftPeakWidthMapper.GetFWHMIndices((float)precursor.Drift);
                    if (expDrift < 0)
                    {
                        // Unable to determine the expected driftFwhm...just use the actual drift width
                        expDrift = precursor.MonoIsotope.Ph.Peak.driftFwhm;
                    }
                }
                else
                {
                    expDrift = precursor.MonoIsotope.Ph.Peak.driftFwhm;
                }

                if (expDrift < LowDriftFwhmLimit)
                {
                    expDrift = LowDriftFwhmLimit;
                }

                double expDriftWidth = expDrift * _params.DriftFwhmWindowFactor;
                // Products are looked for at the precursor drift shifted by ProductDriftOffset,
                // −2.5 by default.
                double correctedPrecursorDrift = precursor.Drift + _params.ProductDriftOffset;
                double minExpDrift = correctedPrecursorDrift - expDriftWidth;
                double maxExpDrift = correctedPrecursorDrift + expDriftWidth;

                // Where keeps the mass order of ionsSortedByMass, which the lower-bound searches
                // below need. The list holds only HE ions inside both windows.
                var ionsRtDriftMatched = ionsSortedByMass.Where(
                    ion => ion.Peak.retTime >= minExpRet
                    && ion.Peak.retTime <= maxExpRet
                    && ion.Peak.drift >= minExpDrift
                    && ion.Peak.drift <= maxExpDrift
                    ).Select(ion =>
                        new MatchedPeakHolder(ion)).ToList();

                int initialCharge = precursor.Z;
                if (initialCharge < 1)
                {
                    initialCharge = 1;
                }

                var matchedIons = new List<MatchedPeakHolder>();

                // Charges run from the precursor's own charge down to 1. Products may carry any
                // charge up to the precursor's.
                for (int z = initialCharge; z >= 1; z--)
                {
                    // At the precursor's own charge, the code first searches for a residual,
                    // meaning HE ions that repeat the precursor's isotope pattern.
                    bool isPrecursorZ = z == initialCharge;
                    double expMz = maxExpMz; // Maximum M/Z that can match at that charge state
                    double expectedMw = MzToMhplus(expMz, z);
                    if (expectedMw > _ipc.MaxMHPlus)
                    {
                        expectedMw = _ipc.MaxMHPlus;
                        expMz = MhplusToMz(expectedMw, z);
                    }

                    double massSpacing = 1d/z;

                    int clusterCount = 0;
                    int multiIsotopeClusterCount = 0;
                    int degenerateClusterCount = 0;

                    //Find monoisotopic offset for isotopic precursors (residual) under the actual precursor
                    if (isPrecursorZ)
                    {
                        // The residual chain starts at the precursor monoisotope's own m/z, not
                        // one spacing above it, so its first match stands for the precursor itself
                        // in HE data.
                        PeakHolder ionTarget = precursor.MonoIsotope.Ph;
                        matchedIons.Clear();

                        bool stillMatching = true;
                        double targetMz = ionTarget.Peak.m_z;

                        while (stillMatching && targetMz <= expMz)
                        {
                            // DetermineMatchedPeakHolder - find the peak that best matches the mzloc within the lower and upper mass bounds (tolerance)
                            double mzBinSize = targetMz/_params.MsResolution;
                            double massTolerance = mzBinSize*_params.MassFwhmWindowFactor;
                            double minMass = targetMz - massTolerance; //bounds for the lower m/z we can match
                            double maxMass = targetMz + massTolerance; //bounds for the upper m/z we can match

                            // The flag is set again only when a candidate is found, so a gap in
                            // the chain ends the search.
                            stillMatching = false;
                            var lowerBoundKey = new MatchedPeakHolder(new PeakHolder {Peak = new Peak {m_z = minMass}});
                            int iStart = ListHelper.LowerBound(ionsRtDriftMatched, lowerBoundKey, mphMassSorterForMatch);
                            int k;
                            if (iStart >= 0)
                            {
                                k = iStart;
                            }
                            else
                            {
                                k = ~iStart;
                            }

                            while (k < ionsRtDriftMatched.Count)
                            {
                                var candidate = ionsRtDriftMatched[k];
                                ++k;
                                if (candidate.IsMatched) continue;
                                if (candidate.Ph.Peak.m_z > maxMass) break;

                                stillMatching = true;
                                matchedIons.Add(candidate);
                                targetMz = candidate.Ph.Peak.m_z + massSpacing;
                                break;
                            }
                        }

                        if (matchedIons.Count > 0)
                        {
                            // Minimum intensity threshold
                            uint minCutoffCount = (uint) Math.Round(_params.IsoIntensityThresholdFactor*_params.AppliedHeThreshold);
                            // A minimum of 1 lets a single HE ion at the monoisotope position
                            // count as a residual.
                            var productCluster = ValidateCluster(matchedIons, z, minCutoffCount, 1);
                            if (productCluster != null)
                            {
                                Interlocked.Increment(ref clusterCount);
                                Interlocked.Add(ref multiIsotopeClusterCount, productCluster.Isotopes.Count);
                                pp.Residual = productCluster; // attach residual to the precursor

                                // The residual's counts come off the precursor's. Example: 1000 −
                                // 300 leaves 700. If the residual is larger, say 1500, counts
                                // become 1500 − 1000 = 500 and the precursor is flagged.
                                if (productCluster.Counts > pp.Counts)
                                {
                                    uint residualCounts = productCluster.Counts;
                                    residualCounts -= pp.Counts;
                                    pp.Counts = residualCounts;
                                    pp.ResidualIsTooIntense = true;
                                }
                                else
                                {
                                    pp.Counts -= productCluster.Counts;
                                }

                                double driftOffset = productCluster.MonoIsotope.Ph.Peak.drift - precursor.Drift;
                                // The drift window is recentred on the residual's measured drift,
                                // replacing the fixed ProductDriftOffset guess for this precursor.
                                correctedPrecursorDrift = precursor.Drift + driftOffset;
                                minExpDrift = correctedPrecursorDrift - expDriftWidth;
                                maxExpDrift = correctedPrecursorDrift + expDriftWidth;

                                //Refine plausible filter after finding a better parent residual

                                ionsRtDriftMatched = ionsSortedByMass.Where(
                                    ion => ion.Peak.retTime >= minExpRet
                                           && ion.Peak.retTime <= maxExpRet
                                           && ion.Peak.drift >= minExpDrift
                                           && ion.Peak.drift <= maxExpDrift
                                    ).Select(ion =>
                                        new MatchedPeakHolder(ion)).ToList();

                                if (_params.EmitProductDriftOffsetData)
                                {
                                    // The CSV header lines are written while firstResidual is
                                    // still true, which is then cleared before the data rows
                                    // follow.
                                    if (firstResidual)
                                    {
                                        _reporter.LogOutputMessage("Generating drift offset data...");
                                        _reporter.LogOutputMessage("prodPrec.offset,prec.ID,prec.z,prec.A0.m_z,prec.A0.drift,prec.A0.Counts");
                                        firstResidual = false;
                                    }
                                    _reporter.LogOutputMessage(string.Format("{0},{1},{2},{3},{4},{5}",
                                                               driftOffset.ToString("F4"),
                                                               precursor.Id,
                                                               z,
                                                               precursor.MonoIsotope.Ph.Peak.m_z.ToString("F4"),
                                                               precursor.MonoIsotope.Ph.Peak.drift.ToString("F3"),
                                                               precursor.MonoIsotope.Ph.Counts
                                        ));
                                }

                                Interlocked.Increment(ref totalNumResiduals);
                            }
                            else
                            {
                                ++degenerateClusterCount;
                            }
                        }

                        // A precursor's own charge is searched for products only when it is 1.
                        // Higher-charge products are skipped, and the loop moves to the next lower
                        // charge.
                        if (z != 1)
                        {
                            // Only attempting z=1 for an LE ion that was zdowned to z=1
                            continue;
                        }
                    }

                    // Every unmatched ion in the window, in ascending m/z, is tried as the start
                    // of a product chain at charge z.
                    for (int i = 0; i < ionsRtDriftMatched.Count; i++)
                    {
                        var ionTarget = ionsRtDriftMatched[i];
                        if (ionTarget.IsMatched)
                        {
                            continue;
                        }

                        // Reset 
                        matchedIons.Clear();
                        matchedIons.Add(ionTarget);

                        bool stillMatching = true;
                        double targetMz = ionTarget.Ph.Peak.m_z + massSpacing;

                        while (stillMatching && targetMz <= expMz)
                        {
                            // DetermineMatchedPeakHolder - find the peak that best matches the mzloc within the lower and upper mass bounds (tolerance)
                            double mzBinSize = targetMz/_params.MsResolution;
                            double massTolerance = mzBinSize*_params.MassFwhmWindowFactor;
                            double minMass = targetMz - massTolerance; //bounds for the lower m/z we can match
                            double maxMass = targetMz + massTolerance; //bounds for the upper m/z we can match

                            stillMatching = false;

                            var lowerBoundKey = new MatchedPeakHolder(new PeakHolder {Peak = new Peak {m_z = minMass}});
                            int iStart = ListHelper.LowerBound(ionsRtDriftMatched, lowerBoundKey, mphMassSorterForMatch);
                            int k;
                            if (iStart >= 0)
                            {
                                k = iStart;
                            }
                            else
                            {
                                k = ~iStart;
                            }

                            while (k < ionsRtDriftMatched.Count)
                            {
                                var candidate = ionsRtDriftMatched[k];
                                ++k;
                                if (candidate.IsMatched) continue;
                                if (candidate.Ph.Peak.m_z > maxMass) break; //stop looking if the peak m/z is greater than our range

                                stillMatching = true;
                                matchedIons.Add(candidate);
                                targetMz = candidate.Ph.Peak.m_z + massSpacing;
                                break;
                            }
                        }

                        if (matchedIons.Count > 0)
                        {
                            // Minimum intensity threshold
                            uint minCutoffCount = (uint) Math.Round(_params.IsoIntensityThresholdFactor*_params.AppliedHeThreshold);
                            // A product needs at least MinHeIsotopes ions in its chain before
                            // validation. The intensity-model checks inside ValidateCluster apply
                            // only when the chain holds more than one ion.
                            var he = ValidateCluster(matchedIons, z, minCutoffCount, _params.MinHeIsotopes);
                            if (he != null)
                            {
                                // Check the intensity thresholds of ProductPrecMaxIntensityRatio and AddUnMatchedHeIons
                                bool thresholdExceeded = false;
                                uint highestHeIntensity = 0;
                                // The ratios compare against the precursor's counts after any
                                // residual subtraction. Example: with precursor counts of 10000
                                // and the default ratios 1 and 250, a product must hold between 40
                                // and 10000 counts.
                                if (_params.ProdPrecMaxIntensityRatio > 0)
                                {
                                    highestHeIntensity = (uint)((double)pp.Counts*_params.ProdPrecMaxIntensityRatio);
                                    thresholdExceeded = he.Counts > highestHeIntensity;
                                }
                                bool tooSmall = false;
                                uint lowestPrecursorIntensity = 0;
                                if (_params.PrecProdMinIntensityRatio > 0)
                                {
                                    lowestPrecursorIntensity = (uint)((double)pp.Counts/_params.PrecProdMinIntensityRatio);
                                    tooSmall = he.Counts < lowestPrecursorIntensity;
                                }
                                if (!thresholdExceeded && !tooSmall)
                                {
                                    Interlocked.Increment(ref clusterCount);
                                    Interlocked.Add(ref multiIsotopeClusterCount, he.Isotopes.Count);

                                    // Created on first use, so a precursor with no accepted
                                    // product keeps a null list.
                                    if (pp.Products == null)
                                    {
                                        pp.Products = new List<ChargeCluster>();
                                    }
                                    pp.Products.Add(he); // attach product to the precursor
                                }
                                // else product interpreted as residual
                            }
                            else
                            {
                                ++degenerateClusterCount;
                            }
                        }
                    }

                    // Adds this charge's cluster count to the shared total. The retry loop repeats
                    // when another task changes the total between the read and the
                    // compare-exchange.
                    int originalNumClusters;
                    int tempNumClusters;
                    do
                    {
                        originalNumClusters = totalNumClusters;
                        tempNumClusters = originalNumClusters + clusterCount;
                    } while (originalNumClusters !=
                             Interlocked.CompareExchange(ref totalNumClusters, tempNumClusters, originalNumClusters));

                    int originalNumMatchIons;
                    int tempNumMatchIons;
                    do
                    {
                        originalNumMatchIons = totalNumMatchIons;
                        tempNumMatchIons = originalNumMatchIons + multiIsotopeClusterCount;
                    } while (originalNumMatchIons !=
                             Interlocked.CompareExchange(ref totalNumMatchIons, tempNumMatchIons, originalNumMatchIons));
                }

                var classMassSorter = ChargeCluster.SortByMassAscending();
                if (pp.Products != null)
                {
                    // Products found across several charges are put into ascending mass order
                    // using the ChargeCluster comparer.
                    pp.Products = pp.Products.OrderBy(x => x, classMassSorter).ToList();
                }

                _reporter.IncrementProgress();
            });

            // Counts HE ions taken into any validated cluster of any precursor. The rest are
            // reported as excluded.
            int matchedIons = heIons.Count(x => !x.Exclude);
            var excludedIons = heIons.Count - matchedIons;

            _reporter.LogOutputMessage("Found total of {0:N0} precursor residuals out of {1:N0} precursors",
                totalNumResiduals, precursorProducts.Count);
            _reporter.LogOutputMessage("Found total of {0:N0} matched clusters containing {1:N0} ions; excluded {2:N0} ions",
                totalNumClusters, totalNumMatchIons, excludedIons);
        }

        /// <summary>
        /// Builds a charge-z cluster from a chain of wrapped HE ions, or returns null. A chain
        /// shorter than minNumberIsotopes is rejected. A single ion is accepted as is, with no
        /// intensity check. Longer chains go through the same median-ratio model as the LE step,
        /// and a multi-ion chain with no surviving isotope also yields null. The minimum applies to
        /// the chain length, not to the number of isotopes accepted.
        /// </summary>
        private ChargeCluster ValidateCluster(IList<MatchedPeakHolder> cluster, int z, uint minCutoffCount, int minNumberIsotopes)
        {
            if (cluster.Count < minNumberIsotopes || cluster.Count == 0)
            {
                return null;  // Nothing to return if nothing is sufficiently matched
            }

            var startingPeak = cluster.First().Ph;
            uint totalCounts = 0;
            var isotopeList = new List<Isotope>();
            if (cluster.Count > 1)
            {
                double mhPlus = MzToMhplus(startingPeak.Peak.m_z, z);
                var distribution = _ipc.CalcIsotopicDistributionFromMHPlus(mhPlus);
                int numIsos = Math.Min(cluster.Count, distribution.Count());
                var monoRatios = new double[numIsos];
                for (int j = 0; j < numIsos; j++) // j = isotope index, 0 = mono
                {
                    monoRatios[j] = cluster[j].Ph.Counts/distribution[j];
                }
                // The monoisotope intensity is the median of the counts-to-abundance ratios, which
                // limits the pull of one outlying ion.
                double monoisotopeIntensity = Median(monoRatios);
            
                for (int j = 0; j < numIsos; j++) // j = isotope index, 0 = mono
                {
                    double calculatedIntensity = monoisotopeIntensity * distribution[j];

                    // The first isotope predicted below minCutoffCount ends the cluster, along
                    // with every isotope after it.
                    if (calculatedIntensity < minCutoffCount)
                    {
                        break;
                    }

                    uint maxIntensity = (uint)((1 + _params.IsoIntensityRangeFactor) * calculatedIntensity);
                    uint minIntensity = (uint)((1 - _params.IsoIntensityRangeFactor) * calculatedIntensity);
                    var clusterIon = cluster[j];
                    var peakHolder = clusterIon.Ph;
                    uint matchedIntensity = peakHolder.Counts;
                    // A matched ion below the lower bound ends the cluster there. Stronger ions
                    // are clamped to the upper bound and marked corrected.
                    if (matchedIntensity < minIntensity)
                    {
                        break;
                    }

                    uint intensity = matchedIntensity;
                    bool isCorrected = false;
                    if (intensity > maxIntensity)
                    {
                        intensity = maxIntensity;
                        isCorrected = true; 
                    }

                    var isotope = new Isotope
                    {
                        Number = (uint) j,
                        MHPlus = MzToMhplus(peakHolder.Peak.m_z, z),
                        Z = z,
                        Counts = intensity,
                        IsCorrected = isCorrected,
                        Ph = peakHolder
                    };
                    isotopeList.Add(isotope);
                    totalCounts += intensity;
                }
            }
            else
            {
                // A single-ion chain becomes one monoisotope entry at this charge, with its full
                // counts and no correction.
                var isotope = new Isotope
                {
                    Number = 0,
                    MHPlus = MzToMhplus(startingPeak.Peak.m_z, z),
                    Z = z,
                    Counts = startingPeak.Counts,
                    IsCorrected = false,
                    Ph = startingPeak
                };
                isotopeList.Add(isotope);
                totalCounts = startingPeak.Counts;
            }

            // Accepted isotopes always form a prefix of the chain, so the first isotopeList.Count
            // wrappers are marked. NumMatches is incremented atomically because several precursor
            // tasks can share the same PeakHolder.
            for (int j = 0; j < isotopeList.Count; j++)
            {
                var x = cluster[j];
                x.IsMatched = true;
                var peakHolder = x.Ph;
                peakHolder.Exclude = false;
                Interlocked.Increment(ref peakHolder.NumMatches);
            }

            ChargeCluster product = null;
            if (isotopeList.Count > 0)
            {
                // As in the LE step, retention FWHM, drift FWHM and m/z sigma are averages
                // weighted by each isotope's response.
                double intensity = isotopeList.Sum(x => x.Ph.Peak.response);
                double sigma = 0;
                double fwhm = 0; // could replace with expected fwhm by scan mode
                double driftFwhm = 0;
                double totalResponse = 0;
                foreach (var isotope in isotopeList)
                {
                    sigma += isotope.Ph.Peak.response*isotope.Ph.Peak.sigmaAmu/intensity;
                    fwhm += isotope.Ph.Peak.response*isotope.Ph.Peak.fwhm/intensity;
                    driftFwhm += isotope.Ph.Peak.response * isotope.Ph.Peak.driftFwhm / intensity;
                    totalResponse += isotope.Ph.Peak.response;
                }

                double mzFwhm = FwhmPerSigma*sigma;

                product = new ChargeCluster
                {
                    Z = z,
                    MHPlus = MzToMhplus(cluster[0].Ph.Peak.m_z, z),
                    Intensity = totalResponse,
                    Counts = totalCounts,
                    Isotopes = isotopeList,
                    MzFWHM = mzFwhm,
                    RetTimeFWHM = fwhm,
                    DriftFWHM = driftFwhm
                };
            }
            return product;
        }
    }
}
