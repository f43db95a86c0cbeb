/*
 * Reads a table of LE and HE peaks from the input database, marks unwanted peaks as excluded,
 * optionally groups the remaining ones, and writes the result out as a new binary database plus
 * optional CSV, PKL and MGF files. Process runs a fixed sequence. ReadPeaks builds one list of
 * PeakHolder objects; leaky-bin removal and SelectPeaks set Exclude flags on them; then at most
 * one of mass-pair, isotope or precursor/product matching runs; last, WriteBinary and WriteCSV
 * emit the peaks. Every stage works on the same PeakHolder instances, so flags set through a
 * filtered copy of the list are seen by later stages. ADC responses become ion counts through one
 * calibration constant that the constructor computes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Talrelor.IADBs;
using Talrelor.Processing.Math.Isotope3D;
using Talrelor.Schema;
using Talrelor.Utilities;


namespace Talrelor.Select3D
{
    /// <summary>
    /// Used by constructing it with the parameters and calling Process once. The peak counters
    /// below are filled in as Process runs, and later stages read them for log lines and progress
    /// sizing.
    /// </summary>
    public class Select3D
    {
        /// <summary>
        /// Ratio of full width at half maximum to standard deviation for a Gaussian, about 2.3548.
        /// WriteCSV multiplies Peak.sigmaAmu by it, so a sigma of 0.01 Da is written as an msFWHM
        /// of about 0.023548.
        /// </summary>
        public static readonly double FwhmPerSigma = (2.0 * Math.Sqrt(2.0 * Math.Log(2.0)));

        private readonly InputParams _params;
        private readonly StatusReporterAdapter _reporter; // bundled status interface for progress and error reporting
        /// <summary>
        /// Stays 0 when IsADC is false. Both conversion methods return their input unchanged in
        /// that case and never divide by it.
        /// </summary>
        private readonly double _adcConvertMzK;           // ADC to Counts conversion paramter; see ADCResponseToCountsZ1Mz
        /// <summary>
        /// Shared with Isotope3D. The matching code uses it for a drift-dependent width when
        /// MatchDriftFwhmUseApexFunc is set, instead of each peak's own driftFwhm.
        /// </summary>
        private readonly MobilityPeakWidthMapper _driftWidthMapper;

        // peak statistics
        private int _numPeaksRead;
        /// <summary>
        /// The LE and HE read counts are tallied in ReadPeaks before the filterReason filter.
        /// _numPeaksRead is the Peak table's record count.
        /// </summary>
        private int _numLePeaksRead;
        private int _numHePeaksRead;
        /// <summary>
        /// Set only at the end of SelectPeaks when it has at least one selector; otherwise all
        /// three stay at zero.
        /// </summary>
        private int _numPeaksSelected;
        private int _numLePeaksSelected;
        private int _numHePeaksSelected;

        public Select3D(InputParams inParams, TextWriter log)
        {
            _params = inParams;
            _reporter = new StatusReporterAdapter(Assembly.GetExecutingAssembly().GetName().Name, String.Empty, Console.Out, Console.Error);

            if (_params.IsADC)
            {
                // The divisor used by ADCResponseToCountsZ1Mz. For example, an average ion
                // intensity of 50 with calibration m/z 400 and charge 1 gives 50 × √400 = 1000.
                _adcConvertMzK = _params.ADCAveIonIntensity * Math.Sqrt(_params.ADCCalMz / (double)_params.ADCCalZ);
            }

            // The third argument is the index of the last drift channel, so 200 mobility channels
            // pass 199.
            _driftWidthMapper = new MobilityPeakWidthMapper(_params.MobilityFwhmStart,
                                                            _params.MobilityFwhmEnd,
                                                            _params.MobilityNumChannels - 1);
        }

        public void Process()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            List<PeakHolder> peakHolders;
            ReadPeaks(out peakHolders);

            // Leaky removal runs separately for LE and then HE peaks, each with its own bin
            // threshold. ReplicatesInBin selects the neighbourhood-bin variant; any other method
            // except None selects the exact-bin variant.
            if (_params.RemoveLeakies != LeakyRemovalMethod.None)
            {
                for (int leOrHe = 1; leOrHe <= 2; leOrHe++)
                {
                    var isLe = (leOrHe == 1);
                    // A new list, but its elements are the shared PeakHolder objects, so IsLeaky
                    // and Exclude flags set through it reach peakHolders.
                    var filteredPeaks = peakHolders.Where(peak => peak.Peak.isLE == isLe).ToList();
                    var binThreshold = isLe ? _params.LeakiesLeBinThreshold : _params.LeakiesHeBinThreshold;
                    var description = isLe ? "LE" : "EE";

                    if (_params.RemoveLeakies == LeakyRemovalMethod.ReplicatesInBin)
                    {
                        RemoveLeakies(filteredPeaks, binThreshold, description);
                    }
                    else
                    {
                        RemoveLeakies2(filteredPeaks, binThreshold, description);
                    }
                }
            }

            // Runs after leaky removal and only ever sets Exclude to true, so a peak already
            // marked leaky stays excluded whatever the selectors decide.
            SelectPeaks(peakHolders);

            // The three matching modes are exclusive and checked in this priority: mass pairs,
            // then isotopes, then precursor/product. Only the last returns clusters, and they feed
            // the optional charge-cluster CSV.
            if (_params.MatchMassPairs)
            {
                MatchMassPairs(peakHolders);
            }
            else if (_params.MatchIsotopes)
            {
                MatchIsotopes(peakHolders);
            }
            else if (_params.MatchPrecursorProduct)
            {
                var chargeClusters = MatchPrecursorProducts(peakHolders);
                if (_params.OutputPrecProdCSV && chargeClusters != null)
                {
                    // Charge-cluster and ion CSVs go to OutputUserDir, while the PKL and MGF files
                    // written inside MatchPrecursorProducts go to OutputDir.
                    var fileName = Path.Combine(_params.OutputUserDir, _params.BaseFileName + "ChargeClusters.csv");
                    WriteChargeClusterCSV(fileName, chargeClusters);
                }
            }


            // Always written, and only after matching has settled the Exclude flags that decide
            // which peaks it keeps.
            WriteBinary(peakHolders);

            if (_params.OutputIonsCsv)
            {
                var fileName = _params.BaseFileName + "Ions.csv";
                fileName = Path.Combine(_params.OutputUserDir, fileName);

                WriteCSV(fileName, peakHolders);
            }

            stopWatch.Stop();

            _reporter.ReportProgress("Processing completed", 100);
            _reporter.LogOutputMessage("Total processing time: {0}", stopWatch.Elapsed.ToString("hh':'mm':'ss"));

            _reporter.LogOutputMessage(String.Empty);
        }



        #region Select Peaks

        /// <summary>
        /// Loads every Peak row, attaches the matching PeakEx row when that table exists, and
        /// returns only peaks whose filterReason is zero.
        /// </summary>
        private void ReadPeaks(out List<PeakHolder> peakHolders)
        {
            _reporter.ReportProgress("Reading peaks...", 0);

            // The Peak record count sizes the key-indexed list and the progress iteration; it
            // includes peaks that are dropped later for a non-zero filterReason.
            _numPeaksRead = (int)_params.Reader.RecordCount("Peak");
            var autoList = new AutoGrowList<PeakHolder>(_numPeaksRead + 1);

            var peaks = _params.Reader.ReadTable<Peak>().ToList();
            // Highest LE PeakID, used to shift HE keys past all LE keys. Enumerable.Max throws
            // InvalidOperationException when there is no LE peak, so the input must contain at
            // least one.
            int maxLeID = peaks.Where(x => x.isLE).Select(x => x.PeakID).Max();
            _reporter.SetupProgressIteration(1.0f, _numPeaksRead);

            foreach (var peak in peaks)
            {
                // ApexId keeps the input PeakID unchanged. The PeakEx pairing check below and the
                // overflow message in MatchPrecursorProducts use it, even if Peak.PeakID is
                // renumbered later.
                var peakHolder = new PeakHolder { Peak = peak, ApexId = peak.PeakID };
                int peakKey = peak.PeakID;

                if (peak.isLE)
                    ++_numLePeaksRead;
                else
                {
                    ++_numHePeaksRead;
                    // LE and HE IDs each start their own sequence, so HE keys are offset. With LE
                    // IDs 1 to 500, HE peak 1 gets key 501 and HE peak 7 gets key 507, and the two
                    // ranges cannot collide.
                    peakKey += maxLeID;
                }

                autoList[peakKey] = peakHolder;

                _reporter.IncrementProgress();
            }

            if (_params.Reader.HasTable("PeakEx"))
            {
                _reporter.ReportProgress("Reading peak extensions...", 0);

                var peakExs = _params.Reader.ReadTable<PeakEx>();

                _reporter.SetupProgressIteration(1.0f, _numPeaksRead);

                foreach (var peakEx in peakExs)
                {
                    // Uses the same key rule as the Peak loop, so a PeakEx row lands on its own
                    // Peak. An empty slot, or a slot holding a different ApexId, means the two
                    // tables disagree, and reading stops with ArgumentOutOfRangeException.
                    int peakKey = peakEx.isLE ? peakEx.PeakID : peakEx.PeakID + maxLeID;
                    var peakHolder = autoList[peakKey];
                    if (peakHolder == null || peakHolder.ApexId != peakEx.PeakID)
                        throw new ArgumentOutOfRangeException("peakEx.PeakID", peakEx.PeakID, "extended peak ID out of sequence");
                    peakHolder.PeakEx = peakEx;
                    _reporter.IncrementProgress();
                }
            }

            _reporter.ReportProgress(100);

            // Null slots are keys no peak used, such as gaps in an ID sequence. Removing them and
            // every peak with a non-zero filterReason leaves the working list. The key layout puts
            // each LE peak at a lower key than any HE peak.
            peakHolders = autoList.Where(x => x != null && x.Peak.filterReason == 0).ToList();

            _reporter.LogOutputMessage("Read {0:N0} peaks: {1:N0} LEs, {2:N0} HEs",
                                       _numPeaksRead, _numLePeaksRead, _numHePeaksRead);

            // The difference between the record count and the surviving list is the number dropped
            // for a non-zero filterReason.
            var removedCount = _numPeaksRead - peakHolders.Count();
            if (removedCount > 0)
            {
                _reporter.LogOutputMessage("Removed {0:N0} peaks with non-zero filter reason", removedCount);
            }
        }

        /// <summary>
        /// Selection predicates, MZ, charge state, intensity etc.
        /// </summary>
        /// <param name="peakHolders"></param>
        private void SelectPeaks(IEnumerable<PeakHolder> peakHolders)
        {
            _reporter.ReportProgress("Selecting peaks...", 0);

            // Each active option adds one predicate, and a peak is kept only if every predicate
            // accepts it (see SelectedPeak). An option left at -1 adds nothing.
            var selectors = new List<Predicate<PeakHolder>>();

            // Minimum and/or maximum retention time -- ignored if -1
            if (_params.StartingRTMin != -1 && _params.EndingRTMin != -1)
            {
                // The range is half-open. With 10 to 20 min, a peak at 10.0 passes and one at
                // exactly 20.0 fails.
                var rtLow = _params.StartingRTMin;
                var rtHigh = _params.EndingRTMin;
                // The bounds are copied to locals, so each lambda captures the value as it is now
                // rather than reading _params later.
                selectors.Add((x) => x.Peak.retTime >= rtLow && x.Peak.retTime < rtHigh);
                _reporter.LogOutputMessage("Selecting by retention time: [{0:F4} to {1:F4}) min", rtLow, rtHigh);
            }
            else if (_params.StartingRTMin != -1)
            {
                var rtLow = _params.StartingRTMin;
                selectors.Add((x) => x.Peak.retTime >= rtLow);
                _reporter.LogOutputMessage("Selecting by retention time: [{0:F4} to...) min", rtLow);
            }
            else if (_params.EndingRTMin != -1)
            {
                var rtHigh = _params.EndingRTMin;
                selectors.Add((x) => x.Peak.retTime < rtHigh);
                _reporter.LogOutputMessage("Selecting by retention time: [...to {0:F4}) min", rtHigh);
            }

            if (_params.HasIMS)
            {
                // Minimum and/or maximum drift -- ignored if -1
                if (_params.StartingDriftBin != -1 && _params.EndingDriftBin != -1)
                {
                    // Unlike retention time, both drift bounds are inclusive, so a peak exactly on
                    // EndingDriftBin passes.
                    var driftLow = _params.StartingDriftBin;
                    var driftHigh = _params.EndingDriftBin;
                    selectors.Add((x) => x.Peak.drift >= driftLow && x.Peak.drift <= driftHigh);
                    _reporter.LogOutputMessage("Selecting by drift: [{0:F3} to {1:F3}] bins", driftLow, driftHigh);
                }
                else if (_params.StartingDriftBin != -1)
                {
                    var driftLow = _params.StartingDriftBin;
                    selectors.Add((x) => x.Peak.drift >= driftLow);
                    _reporter.LogOutputMessage("Selecting by drift: [{0:F3} to...] bins", driftLow);
                }
                else if (_params.EndingDriftBin != -1)
                {
                    var driftHigh = _params.EndingDriftBin;
                    selectors.Add((x) => x.Peak.drift <= driftHigh);
                    _reporter.LogOutputMessage("Selecting by drift: [...to {0:F3}] bins", driftHigh);
                }
            }

            // Minimum and/or maximum m/z (molecular weight) -- ignored if -1
            if (_params.StartingMassAmu != -1 && _params.EndingMassAmu != -1)
            {
                // Both mass bounds are inclusive and are compared against the calibrated m_z, not
                // m_zUnCal.
                var mzLow = _params.StartingMassAmu;
                var mzHigh = _params.EndingMassAmu;
                selectors.Add((x) => x.Peak.m_z >= mzLow && x.Peak.m_z <= mzHigh);
                _reporter.LogOutputMessage("Selecting by mass: [{0:F4} to {1:F4}] AMU", mzLow, mzHigh);
            }
            else if (_params.StartingMassAmu != -1)
            {
                var mzLow = _params.StartingMassAmu;
                selectors.Add((x) => x.Peak.m_z >= mzLow);
                _reporter.LogOutputMessage("Selecting by mass: [{0:F4} to...] AMU", mzLow);
            }
            else if (_params.EndingMassAmu != -1)
            {
                var mzHigh = _params.EndingMassAmu;
                selectors.Add((x) => x.Peak.m_z <= mzHigh);
                _reporter.LogOutputMessage("Selecting by mass: [...to {0:F4}] AMU", mzHigh);
            }

            // Minimum intensities -- ignored if -1

            if (_params.HasIMS)
            {
                // An LE threshold never rejects an HE peak, and an HE threshold never rejects an
                // LE peak; each predicate returns true for the other function.
                if (_params.Le4DThresholdCounts != -1)
                {
                    var leThreshold = _params.Le4DThresholdCounts;
                    _reporter.LogOutputMessage("Selecting by 4D LE intensity threshold: {0} counts", leThreshold);
                    // Keeps the larger of the earlier effective value and this threshold.
                    // MatchPrecursorProducts passes the result to Isotope3D as AppliedLeThreshold.
                    _params.EffectiveLeThreshold = Math.Max(leThreshold, _params.EffectiveLeThreshold);

                    if (_params.IsADC)
                    {
                        // Note that filterResponse is the relevant intensity in the 4D schema; Peak.response is the corrected intensity in 3D peak tables (also called RawIntensity)
                        selectors.Add((ph) =>
                        {
                            if (!ph.Peak.isLE)
                                return true;
                            // In ADC mode the threshold is in ion counts, so the 4D filterResponse
                            // is converted and rounded first. With the constant 1000, a response
                            // of 2000 at m/z 100 gives 2000 × 10 / 1000 = 20 counts, which passes
                            // a threshold of 20.
                            var countsZ1 = (int)Math.Round(ADCResponseToCountsZ1Mz(ph.PeakEx.filterResponse, ph.Peak.m_z));
                            return countsZ1 >= leThreshold;
                        });
                    }
                    else
                    {
                        // Without ADC the threshold is compared directly with the raw
                        // filterResponse.
                        selectors.Add((x) => !x.Peak.isLE || x.PeakEx.filterResponse >= leThreshold);
                    }
                }
                if (_params.He4DThresholdCounts != -1)
                {
                    var heThreshold = _params.He4DThresholdCounts;
                    _reporter.LogOutputMessage("Selecting by 4D HE intensity threshold: {0} counts", heThreshold);
                    // Follows the same larger-value rule for HE; the result becomes
                    // AppliedHeThreshold in Isotope3D.
                    _params.EffectiveHeThreshold = Math.Max(heThreshold, _params.EffectiveHeThreshold);

                    if (_params.IsADC)
                    {
                        // Note that filterResponse is the relevant intensity in the 4D schema; Peak.response is the corrected intensity in 3D peak tables (also called RawIntensity)
                        selectors.Add((ph) =>
                        {
                            if (ph.Peak.isLE)
                                return true;
                            var countsZ1 = (int)Math.Round(ADCResponseToCountsZ1Mz(ph.PeakEx.filterResponse, ph.Peak.m_z));
                            return countsZ1 >= heThreshold;
                        });
                    }
                    else
                    {
                        selectors.Add((x) => x.Peak.isLE || x.PeakEx.filterResponse >= heThreshold);
                    }
                }
                if (_params.MinLeCenterPixels != -1)
                {
                    _reporter.LogOutputMessage("Selecting by 4D LE Non-Zero Threshold--MinLeCenterPixels: {0} pixels", _params.MinLeCenterPixels);
                    selectors.Add((ph) =>
                    {
                        if (!ph.Peak.isLE)
                            return true;
                        // Reads _params each time the predicate runs, unlike the intensity
                        // thresholds, which were captured in locals.
                        var minCenterPixels = _params.MinLeCenterPixels;
                        var x = ((double)minCenterPixels) / ph.PeakEx.innerElementCount;
                        // The required number of non-zero elements is n(1 − e^(−m/n)), with m the
                        // pixel setting and n the innerElementCount. For m = 4 and n = 9: 9 × (1 −
                        // e^(−0.444)) ≈ 3.23, rounded to 3. The result approaches m when n is
                        // large and n when n is small. If n is 0 and m positive, x is infinite,
                        // the minimum is 0 and the peak passes.
                        var minNonZeros = (int)Math.Round(ph.PeakEx.innerElementCount * (1.0 - Math.Exp(-x)));
                        return ph.PeakEx.nonZeroElementCount >= minNonZeros;
                    });
                }
                if (_params.MinHeCenterPixels != -1)
                {
                    _reporter.LogOutputMessage("Selecting by 4D HE Non-Zero Threshold--MinHeCenterPixels: {0} pixels", _params.MinHeCenterPixels);
                    selectors.Add((ph) =>
                    {
                        if (ph.Peak.isLE)
                            return true;
                        var minCenterPixels = _params.MinHeCenterPixels;
                        var x = ((double)minCenterPixels) / ph.PeakEx.innerElementCount;
                        // Uses the same formula as the LE case, with MinHeCenterPixels, applied
                        // only to HE peaks.
                        var minNonZeros = (int)Math.Round(ph.PeakEx.innerElementCount * (1.0 - Math.Exp(-x)));
                        return (ph.PeakEx.nonZeroElementCount >= minNonZeros);
                    });
                }
                if (_params.MinLeSumCenterCounts != -1)
                {
                    _reporter.LogOutputMessage("Selecting by 4D LE Sum Threshold--MinLeSumCenterCounts: {0} counts", _params.MinLeSumCenterCounts);
                    selectors.Add((ph) =>
                    {
                        if (!ph.Peak.isLE)
                            return true;
                        // The sum setting is in counts. centerSumResponse goes through the same
                        // m/z conversion; without ADC the conversion returns the response
                        // unchanged, so the setting is then compared with the raw sum.
                        var countsZ1 = (int)Math.Round(ADCResponseToCountsZ1Mz(ph.PeakEx.centerSumResponse, ph.Peak.m_z)); ;
                        return (countsZ1 >= _params.MinLeSumCenterCounts);
                    });
                }
                if (_params.MinHeSumCenterCounts != -1)
                {
                    _reporter.LogOutputMessage("Selecting by 4D HE Sum Threshold--MinHeSumCenterCounts: {0} counts", _params.MinHeSumCenterCounts);
                    selectors.Add((ph) =>
                    {
                        if (ph.Peak.isLE)
                            return true;
                        var countsZ1 = (int)Math.Round(ADCResponseToCountsZ1Mz(ph.PeakEx.centerSumResponse, ph.Peak.m_z));
                        return (countsZ1 >= _params.MinHeSumCenterCounts);
                    });
                }
            }
            else
            {

                // Without IMS the thresholds use Peak.response instead of PeakEx.filterResponse,
                // so these predicates do not need a PeakEx row.
                if (_params.Le3DThresholdCounts != -1)
                {
                    var leThreshold = _params.Le3DThresholdCounts;
                    _reporter.LogOutputMessage("Selecting by 3D LE intensity threshold: {0} counts", leThreshold);
                    _params.EffectiveLeThreshold = Math.Max(leThreshold, _params.EffectiveLeThreshold);

                    if (_params.IsADC)
                    {
                        selectors.Add((ph) =>
                        {
                            if (!ph.Peak.isLE)
                                return true;
                            // In ADC mode Peak.response is converted to counts at the peak's m/z
                            // and rounded before it is compared with the count threshold.
                            var countsZ1 = (int)Math.Round(ADCResponseToCountsZ1Mz(ph.Peak.response, ph.Peak.m_z));
                            return countsZ1 >= leThreshold;
                        });
                    }
                    else
                    {
                        selectors.Add((x) => !x.Peak.isLE || x.Peak.response >= leThreshold);
                    }
                }
                if (_params.He3DThresholdCounts != -1)
                {
                    var heThreshold = _params.He3DThresholdCounts;
                    _reporter.LogOutputMessage("Selecting by 3D HE intensity threshold: {0} counts", heThreshold);
                    _params.EffectiveHeThreshold = Math.Max(heThreshold, _params.EffectiveHeThreshold);

                    if (_params.IsADC)
                    {
                        selectors.Add((ph) =>
                        {
                            if (ph.Peak.isLE)
                                return true;
                            var countsZ1 = (int)Math.Round(ADCResponseToCountsZ1Mz(ph.Peak.response, ph.Peak.m_z));
                            return countsZ1 >= heThreshold;
                        });
                    }
                    else
                    {
                        selectors.Add((x) => x.Peak.isLE || x.Peak.response >= heThreshold);
                    }
                }
            }
            // With no predicates, no peak is excluded here and the selected counters keep their
            // initial zero. The message wording reflects whether leaky removal and mass-pair
            // matching are enabled.
            if (selectors.Count == 0)
            {
                _reporter.LogOutputMessage(String.Format("No selection functions specified: all {0}peaks will be passed to {1}",
                                                         _params.RemoveLeakies != LeakyRemovalMethod.None ? "remaining " : "",
                                                         _params.MatchMassPairs ? "match mass pairs" : "output file"));
                return;
            }


            _reporter.SetupProgressIteration(1.0f, _numPeaksRead);

            int numLePeaksExcluded = 0, numHePeaksExcluded = 0;
            foreach (var ph in peakHolders)
            {
                // Every peak in the list is tested, including ones that leaky removal has already
                // excluded; this loop never clears an Exclude flag.
                if (!SelectedPeak(ph, selectors))
                {
                    ph.Exclude = true;
                    if (ph.Peak.isLE)
                    {
                        ++numLePeaksExcluded;
                    }
                    else
                    {
                        ++numHePeaksExcluded;
                    }
                }
                _reporter.IncrementProgress();
            }
            // Selected counts are the read counts minus the exclusions made in this loop. They
            // feed the log lines and the progress size in WriteCSV.
            _numLePeaksSelected = _numLePeaksRead - numLePeaksExcluded;
            _numHePeaksSelected = _numHePeaksRead - numHePeaksExcluded;
            _numPeaksSelected = _numLePeaksSelected + _numHePeaksSelected;

            _reporter.LogOutputMessage("Selected {0:N0} LE peaks out of {1:N0}: excluded {2:N0}",
                                       _numLePeaksSelected, _numLePeaksRead, numLePeaksExcluded);
            _reporter.LogOutputMessage("Selected {0:N0} HE peaks out of {1:N0}: excluded {2:N0}",
                                       _numHePeaksSelected, _numHePeaksRead, numHePeaksExcluded);
            _reporter.LogOutputMessage("Selected {0:N0} total peaks out of {1:N0}: excluded {2:N0}",
                                       _numPeaksSelected, _numPeaksRead, _numPeaksRead - _numPeaksSelected);
        }

        private static bool SelectedPeak(PeakHolder peak, IEnumerable<Predicate<PeakHolder>> selectors)
        {
            // Logical AND over the selectors in list order; an empty selector list returns true.
            var result = true;
            foreach (var predicate in selectors)
            {
                if (!predicate(peak))
                {
                    // If any selector rejects the peak, set result to false
                    // and break without evaluating the remaining selectors.
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Resequences Peak.Ion.PeakID and PeakEx.PeakID (if not Null)
        /// </summary>
        /// <param name="peakHolders"></param>
        private static void ResequenceSelectedPeakIDs(List<PeakHolder> peakHolders)
        {
            // Renumbers the kept peaks of each function 1, 2, 3… in ApexId order. Each new number
            // goes into Peak.PeakID and, when present, PeakEx.PeakID, so the two rows stay paired.
            // Kept LE ApexIds 3, 7 and 12 become 1, 2 and 3; ApexId itself is left as it was.
            var leIonicIds = from peak in peakHolders
                             where !peak.Exclude && peak.Peak.isLE
                             orderby peak.ApexId
                             select peak;

            int i = 1, ionicId;
            foreach (var peak in leIonicIds)
            {
                ionicId = i++;
                peak.Peak.PeakID = ionicId;
                if (peak.PeakEx != null)
                    peak.PeakEx.PeakID = ionicId;
            }

            var heIonicIds = from peak in peakHolders
                             where !peak.Exclude && !peak.Peak.isLE
                             orderby peak.ApexId
                             select peak;
            // HE numbering restarts at 1, independent of the LE sequence.
            int j = 1, heIonicId;
            foreach (var peak in heIonicIds)
            {
                heIonicId = j++;
                peak.Peak.PeakID = heIonicId;
                if (peak.PeakEx != null)
                    peak.PeakEx.PeakID = heIonicId;
            }
        }

        #endregion



        #region CSV Output

        /// <summary>
        /// Writes the peaks to a.csv file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="peakHolders"></param>
        private void WriteCSV(string fileName, IEnumerable<PeakHolder> peakHolders)
        {
            _reporter.ReportProgress("Writing CSV...", 0);

            var stringBuilder = new StringBuilder(2048);

            // Overwrites any existing file, because append is false, and uses Encoding.Default
            // with a 4096-byte buffer. AutoFlush off leaves flushing to disposal at the end of the
            // using block.
            using (var sw = new StreamWriter(fileName, false, Encoding.Default, 0x1000))
            {
                sw.AutoFlush = false;

                // The header is built under the same conditions and in the same order as each data
                // row below. A column added to one must be added to the other at the same
                // position, or the columns shift.
                stringBuilder.Length = 0;
                stringBuilder.Append("Function,ApexID,m_z,m_zNoCal,rt,inten,area");
                if (_params.IsADC)                          //has counts column--must be calibrated to create
                {
                    stringBuilder.Append(",counts");
                }
                if (_params.HasIMS)
                {
                    stringBuilder.Append(",mobility,mobilityFWHM,errMobility");
                }

                stringBuilder.Append(",errMzPPM,errRT,errArea,saturation,filterReason");

                // m_zRaw is filled from m_zUnCal in the rows, the same value as m_zNoCal.
                stringBuilder.Append(",m_zRaw,fIndex");

                stringBuilder.Append(",chFWHM");

                stringBuilder.Append(",msFWHM");

                stringBuilder.Append(",atStartTime,atInflectUpRT,atInflectDownRT,atStopTime");
                stringBuilder.Append(",atMsStartMass,atMsStopMass");

                if (_params.HasIMS)
                    stringBuilder.Append(",atDrift1Start,atDrift1Stop");

                stringBuilder.Append(",innerElementCount,centerSumResponse");
                stringBuilder.Append(",nonZeroElementCount");
                if (_params.IsADC)
                    stringBuilder.Append(",centerSumCounts");

                if (_params.ProcessedByApexVer3)
                {
                    stringBuilder.Append(",chrSNR,msSNR");
                    if (_params.HasIMS)
                        stringBuilder.Append(",drSNR");
                }
                if (_params.MatchIsotopes)
                {
                    stringBuilder.Append(",z");
                }
                if (_params.MatchPrecursorProduct)
                {
                    stringBuilder.Append(",NumMatches");
                }

                if (_params.OutputAllIonsToCsv)
                {
                    stringBuilder.Append(",Excluded,IsLeaky");
                }
                stringBuilder.Append(Environment.NewLine);
                sw.Write(stringBuilder.ToString());

                // The progress size counts every read peak when excluded rows are written too;
                // otherwise it uses the selected count.
                var progressStep = _params.OutputAllIonsToCsv ? _numPeaksRead : _numPeaksSelected;
                _reporter.SetupProgressIteration(0.1f, progressStep);
                // Two passes over the same list write all LE rows first, then all HE rows.
                for (int leFirst = 1; leFirst <= 2; leFirst++)
                {
                    // Process passes a List, so the cast succeeds; any other sequence would be
                    // copied to a list on each pass.
                    IList<PeakHolder> peaks = peakHolders as IList<PeakHolder> ?? peakHolders.ToList();
                    foreach (var peakHolder in peaks)
                    {
                        // Excluded peaks are skipped unless OutputAllIonsToCsv is set. In that
                        // case they are written and flagged in the trailing Excluded and IsLeaky
                        // columns.
                        if (peakHolder.Exclude && !_params.OutputAllIonsToCsv)
                        {
                            continue;
                        }
                        if (leFirst == 1 && peakHolder.Peak.isLE == false)
                        {
                            continue;
                        }
                        if (leFirst == 2 && peakHolder.Peak.isLE == true)
                        {
                            continue;
                        }

                        stringBuilder.Length = 0;
                        // The inten column is PeakEx.filterResponse and area is Peak.response.
                        // Like the later PeakEx columns, this needs a PeakEx attached to every
                        // written peak.
                        stringBuilder.AppendFormat("{0},{1},{2},{3},{4},{5},{6}",
                                        peakHolder.Peak.function,
                                        peakHolder.Peak.PeakID,
                                        peakHolder.Peak.m_z.ToString("F4"),
                                        peakHolder.Peak.m_zUnCal.ToString("F4"),
                                        peakHolder.Peak.retTime.ToString("F4"),
                                        peakHolder.PeakEx.filterResponse.ToString("F0"),
                                        peakHolder.Peak.response.ToString("F0"));
                        if (_params.IsADC)                          //has counts column--must be calibrated to create
                        {
                            // Peak.response converted with the m/z calibration and rounded to an
                            // unsigned whole count.
                            var counts = ADCResponseToCountsZ1Mz(peakHolder.Peak.response, peakHolder.Peak.m_z);
                            stringBuilder.AppendFormat(",{0}", (uint)Math.Round(counts));
                        }
                        if (_params.HasIMS)
                        {
                            stringBuilder.AppendFormat(",{0},{1},{2}", peakHolder.Peak.drift.ToString("F3"),
                                                                  peakHolder.Peak.driftFwhm.ToString("F3"),
                                                                  peakHolder.Peak.errDrift.ToString("F2"));
                        }
                        // filterReason is written as two hexadecimal digits; a value of 10 becomes
                        // 0A.
                        stringBuilder.AppendFormat(",{0},{1},{2},{3},{4}", peakHolder.Peak.errMzPpm.ToString("F4"),
                                                                         peakHolder.Peak.errRetTime.ToString("F4"),
                                                                         peakHolder.Peak.errIntensity.ToString("F2"),
                                                                         peakHolder.Peak.isSaturated ? "1" : "0",
                                                                         peakHolder.Peak.filterReason.ToString("X2"));
                        stringBuilder.AppendFormat(",{0},{1}", peakHolder.Peak.m_zUnCal.ToString("F4"),
                                                             peakHolder.Peak.fractionalIndex.ToString("F4"));

                        stringBuilder.AppendFormat(",{0}", peakHolder.Peak.fwhm.ToString("G5"));

                        // Converts the Gaussian sigma in Da to a full width at half maximum.
                        var msFwhmAmu = peakHolder.Peak.sigmaAmu * FwhmPerSigma;
                        stringBuilder.AppendFormat(",{0}", msFwhmAmu.ToString("G5"));

                        stringBuilder.AppendFormat(",{0},{1},{2},{3}",
                                                    peakHolder.Peak.liftOffRt.ToString("F4"),
                                                    peakHolder.Peak.infUpRt.ToString("F4"),
                                                    peakHolder.Peak.infDownRt.ToString("F4"),
                                                    peakHolder.Peak.touchDownRt.ToString("F4"));

                        stringBuilder.AppendFormat(",{0},{1}", peakHolder.Peak.msLiftOff.ToString("F4"), peakHolder.Peak.msTouchDown.ToString("F4"));

                        if (_params.HasIMS)
                            stringBuilder.AppendFormat(",{0},{1}", peakHolder.Peak.driftLiftOff.ToString("F4"), peakHolder.Peak.driftTouchDown.ToString("F4"));

                        stringBuilder.AppendFormat(",{0},{1}", peakHolder.PeakEx.innerElementCount,
                                                    peakHolder.PeakEx.centerSumResponse.ToString("F0"));
                        stringBuilder.AppendFormat(",{0}", peakHolder.PeakEx.nonZeroElementCount);
                        if (_params.IsADC)
                        {
                            // Sum of the center response converted to counts, the same quantity
                            // the MinLe/HeSumCenterCounts selectors test.
                            var counts = (uint)Math.Round(ADCResponseToCountsZ1Mz(peakHolder.PeakEx.centerSumResponse, peakHolder.Peak.m_z));
                            stringBuilder.AppendFormat(",{0}", counts);
                        }

                        if (_params.ProcessedByApexVer3)
                        {
                            stringBuilder.AppendFormat(",{0},{1}", peakHolder.Peak.chrSNR.ToString("F2"), peakHolder.Peak.msSNR.ToString("F2"));
                            if (_params.HasIMS)
                            {
                                stringBuilder.AppendFormat(",{0}", peakHolder.Peak.drSNR.ToString("F2"));
                            }
                        }

                        if (_params.MatchIsotopes)
                        {
                            // Charge assigned by MatchIsotopes; peaks that joined no cluster keep
                            // whatever Z they held before.
                            stringBuilder.AppendFormat(",{0}", peakHolder.Z);
                        }

                        if (_params.MatchPrecursorProduct)
                        {
                            stringBuilder.AppendFormat(",{0}", peakHolder.NumMatches);
                        }

                        if (_params.OutputAllIonsToCsv)
                        {
                            stringBuilder.AppendFormat(",{0},{1}", peakHolder.Exclude ? "1" : "0", peakHolder.IsLeaky ? "1" : "0");
                        }

                        stringBuilder.Append(Environment.NewLine);
                        sw.Write(stringBuilder.ToString());

                        _reporter.IncrementProgress();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per isotope of every cluster in each precursor/product group. Each row is
        /// the group prefix, then the cluster columns, then the isotope columns.
        /// </summary>
        private void WriteChargeClusterCSV(string fileName, List<PrecursorProduct<ChargeCluster>> precursorProducts)
        {
            // Guards against a call when precursor/product matching was not configured.
            if (!_params.MatchPrecursorProduct)
                throw new InvalidOperationException("MatchPrecursorProduct not set");

            _reporter.ReportProgress("Writing Charge Cluster CSV...", 0);

            var stringBuilder = new StringBuilder(2048);

            using (var sw = new StreamWriter(fileName, false, Encoding.Default, 0x1000))
            {
                sw.AutoFlush = false;
                stringBuilder.Append("prec.ID,prec.Counts");
                stringBuilder.Append(",cluster.ID,cluster.Function,cluster.Z,cluster.MHPlus,cluster.RetTime,cluster.Drift,cluster.Intensity,cluster.Counts");
                stringBuilder.Append(",cluster.MzFWHM,cluster.RetTimeFWHM,cluster.DriftFWHM");
                // Verbose mode adds the residual flags and the per-ion detail columns; the row
                // code below uses the same conditions in the same order.
                if (_params.VerboseCsv)
                    stringBuilder.Append(",cluster.IsResidual,residual.IsTooIntense");
                stringBuilder.Append(",ion.isoNumber");
                if (_params.VerboseCsv)
                {
                    stringBuilder.Append(",ion.MHPlus,ion.m_z,ion.RetTime");
                    if (_params.HasIMS)
                        stringBuilder.Append(",ion.Drift");
                    stringBuilder.Append(",ion.Intensity");
                    if (_params.IsADC)
                        stringBuilder.Append(",ion.Counts");
                    stringBuilder.Append(",ion.CorrectCounts");
                    stringBuilder.Append(",ion.IsCorrected");
                    stringBuilder.Append(",ion.NumMatches");
                }
                stringBuilder.Append(",ion.ApexID");
                stringBuilder.Append(Environment.NewLine);
                sw.Write(stringBuilder.ToString());

                var preSb = new StringBuilder(512);
                var sb = new StringBuilder(2048);

                _reporter.SetupProgressIteration(0.1f, precursorProducts.Count());
                foreach (var product in precursorProducts)
                {
                    var p = product.Precursor;
                    // The residual cluster's Id, or 0 when the group has none; it is compared with
                    // each cluster's Id to set the IsResidual flag.
                    var resid = (uint)(product.Residual != null ? product.Residual.Id : 0);

                    // Order within a group: the precursor cluster, then the residual cluster in
                    // verbose mode only, then products by descending charge and, within a charge,
                    // ascending m/z.
                    var clusters = new List<ChargeCluster> { p };
                    if (_params.VerboseCsv && product.Residual != null)
                        clusters.Add(product.Residual);
                    if (product.Products != null)
                    {
                        var tmp = product.Products.AsQueryable().OrderByDescending(x => x.Z).ThenBy(y => y.Mz).ToList();
                        clusters.AddRange(tmp);
                    }

                    preSb.Clear();
                    preSb.AppendFormat("{0},{1}", product.Precursor.Id, product.Counts);

                    foreach (var cluster in clusters)
                    {
                        stringBuilder.Clear();
                        // The cluster's function column is taken from the peak of its monoisotopic
                        // ion.
                        stringBuilder.AppendFormat(",{0},{1},{2},{3},{4},{5},{6},{7}",
                            cluster.Id, cluster.MonoIsotope.Ph.Peak.function, cluster.Z, cluster.MHPlus.ToString("F4"), cluster.RetTime.ToString("F4"), cluster.Drift.ToString("F3"), cluster.Intensity.ToString("F0"), cluster.Counts);
                        stringBuilder.AppendFormat(",{0},{1},{2}", cluster.MzFWHM.ToString("F6"), cluster.RetTimeFWHM.ToString("F6"), cluster.DriftFWHM.ToString("F6"));
                        if (_params.VerboseCsv)
                        {
                            var isResid = (cluster.Id == resid);
                            // IsTooIntense can be 1 only on the residual's row, and only when the
                            // group flags its residual as too intense.
                            stringBuilder.AppendFormat(",{0},{1}", isResid ? "1" : "0", (isResid && product.ResidualIsTooIntense) ? "1" : "0");
                        }

                        foreach (var iso in cluster.Isotopes)
                        {
                            var ion = iso.Ph;
                            sb.Clear();

                            sb.AppendFormat(",{0}", iso.Number);
                            if (_params.VerboseCsv)
                            {
                                sb.AppendFormat(",{0},{1},{2}", iso.MHPlus.ToString("F4"), iso.Ph.Peak.m_z.ToString("F4"), iso.Ph.Peak.retTime.ToString("F4"));
                                if (_params.HasIMS)
                                    sb.AppendFormat(",{0}", ion.Peak.drift.ToString("F3"));
                                sb.AppendFormat(",{0}", ion.Peak.response.ToString("F0"));
                                // ion.Counts is written only in ADC mode, matching the header;
                                // iso.Counts, the corrected count, follows it in every verbose
                                // row.
                                if (_params.IsADC)
                                    sb.AppendFormat(",{0}", iso.Ph.Counts);
                                sb.AppendFormat(",{0}", iso.Counts);
                                sb.AppendFormat(",{0}", iso.IsCorrected ? "1" : "0");
                                sb.AppendFormat(",{0}", ion.NumMatches);
                            }
                            sb.AppendFormat(",{0}", ion.Peak.PeakID);

                            // preSb and the cluster builder are reused for every isotope row of
                            // their group and cluster, so each isotope row repeats the group and
                            // cluster values.
                            sw.Write(string.Format("{0}{1}{2}{3}", preSb, stringBuilder, sb, Environment.NewLine));
                        }
                    }

                    _reporter.IncrementProgress();
                }
            }
        }

        #endregion



        #region Write Binary

        private void WriteBinary(IEnumerable<PeakHolder> peakHolders)
        {
            _reporter.ReportProgress("Writing output file...", 0);

            var hasPeakEx = _params.Reader.HasTable("PeakEx");
            // The output schema is ApexResults version 1.0. Every input table except
            // ProcessingProgram, Peak and PeakEx is copied as it is, and those three are added
            // back from their current class definitions.
            var schema = new BinaryFormat.DbSchema("ApexResults", 1, 0);
            foreach (var table in _params.Reader.TableNames)
            {
                if (String.CompareOrdinal(table, "ProcessingProgram") == 0 ||
                    String.CompareOrdinal(table, "Peak") == 0 ||
                    String.CompareOrdinal(table, "PeakEx") == 0)
                {
                    // These will be added later
                    continue;
                }

                schema.CopyTableSchema(_params.Reader, table);
            }

            schema.AddTableSchema(typeof(ProcessingProgram));
            schema.AddTableSchema(typeof(Peak));
            // PeakEx is declared only when the input had it, matching the later return that skips
            // writing it.
            if (hasPeakEx)
                schema.AddTableSchema(typeof(PeakEx));

            _reporter.ReportProgress(25);

            using (var writer = new BinaryFormat.BinaryFileWriter(_params.OutFileName, schema))
            {
                List<ProcessingProgram> programs;
                if (_params.Reader != null)
                {
                    // Tables are written in the same order the schema declared them: the copied
                    // tables first, then ProcessingProgram, Peak and PeakEx.
                    foreach (var table in _params.Reader.TableNames)
                    {
                        if (String.CompareOrdinal(table, "ProcessingProgram") == 0 ||
                            String.CompareOrdinal(table, "Peak") == 0 ||
                            String.CompareOrdinal(table, "PeakEx") == 0)
                        {
                            // These will be re-written below
                            continue;
                        }

                        writer.CopyTable(_params.Reader, table);
                    }

                    // Earlier ProcessingProgram rows are kept, and this run's row is appended
                    // after them.
                    programs = new List<ProcessingProgram>(_params.Reader.GetRecords<ProcessingProgram>());
                }
                else
                {
                    programs = new List<ProcessingProgram>();
                }

                // A new GUID identifies this run's ProcessingProgram row.
                var processorId = Guid.NewGuid();
                var dt = _params.BuildDateTime;
                programs.Add(new ProcessingProgram
                {
                    program = Path.GetFileNameWithoutExtension(_params.Progname),
                    version = _params.Version,
                    cmdline = _params.CommandLine,
                    overrideCmdline = _params.OverrideCmdLine,
                    compileTimeStamp = dt.ToUniversalTime(),
                    processDateTime = DateTime.Now.ToUniversalTime(),
                    ProcessorID = processorId
                });

                var programBytes = programs.Select((program) => program.ToBinary());
                writer.AddTable<ProcessingProgram>(programBytes, (uint)programs.Count);

                // With a null list the file still holds the copied tables and ProcessingProgram,
                // but no Peak or PeakEx rows.
                if (peakHolders == null)
                {
                    return;
                }

                var peaks = peakHolders as IList<PeakHolder> ?? peakHolders.ToList();
                // The row count is computed first because the writer takes it separately from the
                // deferred row sequence.
                var numPeaks = (UInt32)peaks.Where(peakHolder => peakHolder != null && !peakHolder.Exclude).Count();

                var peakValues = peaks.Where(peakHolder => peakHolder != null && !peakHolder.Exclude).Select(peakHolder => peakHolder.Peak);

                // peakValues and peakexValues are ordered such that LE peaks come before HE peaks
                writer.AddFixedTable(peakValues, numPeaks);

                if (!hasPeakEx)
                {
                    return;
                }

                // Uses the same filter over the same list, so PeakEx row n belongs to Peak row n.
                var peakexValues = peaks.Where(peakHolder => peakHolder != null && !peakHolder.Exclude).Select(peakHolder => peakHolder.PeakEx);
                writer.AddFixedTable(peakexValues, numPeaks);
            }
        }

        #endregion



        #region Match Masses

        /// <summary>
        /// Builds paired multipliers of MatchMass1 (kCoef) and MatchMass2 (rCoef). Zero
        /// miscleavages gives (1,0) and (0,1). One gives (1,0), (2,0), (0,1), (0,2) and (1,1). Two
        /// gives 1 to 3 of each mass alone, then (1,1), (1,2) and (2,1).
        /// </summary>
        private static void ComputeMatchMassCoefficients(int numMiscleavages, out int[] kCoef, out int[] rCoef)
        {
            if (numMiscleavages < 0)
            {
                throw new ArgumentOutOfRangeException("numMiscleavages", "must be greater than or equal to zero");
            }
            if (numMiscleavages == 0)
            {
                kCoef = new int[] { 1, 0 };
                rCoef = new int[] { 0, 1 };
                return;
            }

            // The array holds 2^(n+1) + 1 slots: 5 for one miscleavage and 9 for two.
            var numElements = ((1 << (numMiscleavages + 1)) + 1);
            kCoef = new int[numElements];
            rCoef = new int[numElements];

            // The first 2j slots take single-mass multiples 1..j, with k-only entries in the first
            // half and r-only entries in the second.
            var j = numMiscleavages + 1;
            for (var i = 0; i < j; ++i)
            {
                kCoef[i] = i + 1;
                rCoef[i] = 0;

                kCoef[i + j] = 0;
                rCoef[i + j] = i + 1;
            }

            // The remaining slots take mixed pairs (n, i+1). The bounds check stops filling once
            // the array is full, which trims the two-miscleavage case to (1,1), (1,2) and (2,1).
            var indexOffset = 2 * j;
            for (var n = 1; n <= numMiscleavages; ++n)
            {
                for (var i = 0; i < numMiscleavages; ++i)
                {
                    if (i + indexOffset >= numElements)
                        break;
                    kCoef[i + indexOffset] = n;
                    rCoef[i + indexOffset] = i + 1;
                }
                indexOffset += numMiscleavages;
            }
        }

        private void MatchMassPairs(List<PeakHolder> peakHolders)
        {
            var description = "Preparing for matching mass pairs...";
            _reporter.ReportProgress(description, 0);
            _reporter.LogOutputMessage(description);

            double[] deltaMassVector;

            // With both masses set, every coefficient pair becomes a delta k·MatchMass1 +
            // r·MatchMass2. Duplicates are removed and the list is sorted. With 0 miscleavages,
            // MatchMass1 = 128.09 and MatchMass2 = 156.10 give {128.09, 156.10}.
            if (_params.MatchMass1 > 0 && _params.MatchMass2 > 0)
            {
                int[] kCoef, rcoef;
                ComputeMatchMassCoefficients(_params.MatchMassMaxMiscleavages, out kCoef, out rcoef);
                var count = kCoef.Length;

                deltaMassVector = new double[count];
                for (var il = 0; il < count; il++)
                {
                    deltaMassVector[il] = (kCoef[il] * _params.MatchMass1) + (rcoef[il] * _params.MatchMass2);
                }
                deltaMassVector = deltaMassVector.Distinct().OrderBy(x => x).ToArray();
            }
            else
            {
                // With only one mass set, that mass is the single delta. With neither set, the
                // delta is 0.
                var deltaMass1 = 0.0;
                if (_params.MatchMass1 > 0)
                    deltaMass1 = _params.MatchMass1;
                else if (_params.MatchMass2 > 0)
                    deltaMass1 = _params.MatchMass2;

                deltaMassVector = new double[] { deltaMass1 };
            }

            var sb = new StringBuilder(1024);
            sb.Append("Delta masses:");
            for (int i = 0; i < deltaMassVector.Length; i++)
            {
                sb.AppendFormat(" {0}", deltaMassVector[i].ToString("F4"));
            }
            sb.Append(" Da");
            _reporter.LogOutputMessage(sb.ToString());

            // Drift windows apply only to IMS data; retention-time windows are always used for
            // mass pairs.
            bool matchByDrift = _params.HasIMS;

            // MatchFunction LE skips the HE pass, HE skips the LE pass, and any other value runs
            // both.
            for (int leFirst = 1; leFirst <= 2; leFirst++)
            {
                if (leFirst == 1 && _params.MatchFunction == KeyFunction.HE)
                    continue;

                if (leFirst == 2 && _params.MatchFunction == KeyFunction.LE)
                    continue;

                bool isLe;

                if (leFirst == 1)
                {
                    isLe = true;
                    description = "Matching LE mass pairs...";
                    _reporter.ReportProgress(description, 0);
                    _reporter.LogOutputMessage(description);
                }
                else
                {
                    isLe = false;
                    description = "Matching HE mass pairs...";
                    _reporter.ReportProgress(description, 0);
                    _reporter.LogOutputMessage(description);
                }

                // Only non-excluded peaks of one function take part. The list is a copy, so
                // sorting it leaves peakHolders in its original order, while flag changes reach
                // the shared objects.
                var filteredList = peakHolders.Where(peak => peak.Peak.isLE == isLe && !peak.Exclude).ToList();
                MatchMassesPairs(filteredList, ref deltaMassVector, true, matchByDrift);
            }
        }

        private void MatchMassesPairs(List<PeakHolder> peakHolders, ref double[] deltaMassVec, bool matchByRet, bool matchByDrift)
        {
            // The mass sort is needed for the lower-bound search below.
            peakHolders.Sort(PeakHolder.SortByMassAscending());

            _reporter.SetupProgressIteration(1.0f, peakHolders.Count);

            for (int i = 0; i < peakHolders.Count; ++i)
            {
                var peakHolder = peakHolders[i];
                // A peak already matched, for example as an earlier peak's partner, is not used as
                // a new source.
                if (peakHolder.IsMassMatched)
                    continue;

                float retMin;
                float retMax;
                if (matchByRet)
                {
                    // The retention window is the peak's own chromatographic FWHM times the factor
                    // on each side; fwhm 0.2 with factor 1.5 allows ±0.3 min.
                    var retDelta = peakHolder.Peak.fwhm * _params.MatchRetTimeWindowFactor;
                    retMin = peakHolder.Peak.retTime - retDelta;
                    retMax = peakHolder.Peak.retTime + retDelta;
                }
                else
                {
                    retMin = retMax = 0f;
                }

                double driftMin;
                double driftMax;

                if (matchByDrift)
                {
                    double driftFwhm;
                    // Drift width comes either from the channel-dependent mapper at this peak's
                    // drift or from the peak's own driftFwhm.
                    if (_params.MatchDriftFwhmUseApexFunc)
                        driftFwhm = _driftWidthMapper.GetFWHMIndices((float)peakHolder.Peak.drift);
                    else
                        driftFwhm = peakHolder.Peak.driftFwhm;

                    var driftDelta = driftFwhm * _params.MatchDriftWindowFactor;
                    driftMin = peakHolder.Peak.drift - driftDelta;
                    driftMax = peakHolder.Peak.drift + driftDelta;
                }
                else
                {
                    driftMin = driftMax = 0;
                }

                // One target per delta: the source m/z plus the delta mass.
                var massTargets = deltaMassVec.Select(deltaMass => new { deltaMass = deltaMass, targetMass = peakHolder.Peak.m_z + deltaMass }).Select(d => d.targetMass);

                foreach (var targetMass in massTargets)
                {
                    for (var curChargeState = _params.MatchMassMaxZ; curChargeState >= 1; curChargeState--)
                    {
                        // The mass difference is divided by each charge from MatchMassMaxZ down to
                        // 1. m/z 500 with delta 128.09 checks 628.09 at z = 1 and 564.045 at z =
                        // 2.
                        var massToCheck = peakHolder.Peak.m_z + (targetMass - peakHolder.Peak.m_z) / curChargeState;
                        // Calculate mass delta using MS resolution and massTolerance options (i.e. MatchMassWindowFactor)
                        var deltaMass = massToCheck / _params.MsResolution;
                        // The tolerance scales with mass. 564.045 at resolution 20000 is 0.0282,
                        // and a window factor of 2 makes ±0.0564.
                        var resolutionMass = deltaMass * _params.MatchMassWindowFactor;
                        var lowMass = massToCheck - resolutionMass;
                        var highMass = massToCheck + resolutionMass;
                        // A probe holder carrying only the low mass, so the search can use the
                        // same mass comparer the list was sorted with.
                        var lowPeak = new PeakHolder() { Peak = new Peak() { m_z = lowMass } };

                        var lowIndex = ListHelper.LowerBound(peakHolders, lowPeak, PeakHolder.SortByMassAscending());
                        // A negative result is the bitwise complement of the insertion point, the
                        // same convention List.BinarySearch uses, so ~ recovers the first index at
                        // or above lowMass.
                        if (lowIndex < 0)
                            lowIndex = ~lowIndex;
                        // Scans upward from the lower bound until a mass passes highMass; already
                        // matched candidates are skipped rather than ending the scan.
                        for (var k = lowIndex; k < peakHolders.Count; k++)
                        {
                            var targetPeakHolder = peakHolders[k];
                            if (targetPeakHolder.IsMassMatched)
                                continue;
                            if (targetPeakHolder.Peak.m_z > highMass)
                                break;

                            if (matchByRet && (targetPeakHolder.Peak.retTime < retMin || targetPeakHolder.Peak.retTime > retMax))
                                continue;
                            if (matchByDrift && (targetPeakHolder.Peak.drift < driftMin || targetPeakHolder.Peak.drift > driftMax))
                                continue;

                            // Every candidate inside all windows is flagged, not just the first,
                            // and the source is flagged with it.
                            targetPeakHolder.IsMassMatched = true;
                            peakHolder.IsMassMatched = true;
                        }
                    }
                }
                _reporter.IncrementProgress();
            }

            // Peaks left unmatched after every source was tried are excluded; this touches only
            // the function handled in this call.
            foreach (var peak in peakHolders.Where(peak => !peak.IsMassMatched))
            {
                peak.Exclude = true;
            }

            var numberMatched = peakHolders.Where(peak => peak.IsMassMatched).Count();
            _reporter.LogOutputMessage("Matched {0:N0} peaks out of {1:N0}: excluded {2:N0}",
                                       numberMatched, peakHolders.Count, peakHolders.Count - numberMatched);
        }

        #endregion



        #region Match Isotopes

        private void MatchIsotopes(List<PeakHolder> peakHolders)
        {
            string description;

            for (int leFirst = 1; leFirst <= 2; leFirst++)
            {
                if (leFirst == 1 && _params.MatchFunction == KeyFunction.HE)
                    continue;

                if (leFirst == 2 && _params.MatchFunction == KeyFunction.LE)
                    continue;

                bool isLe;
                int minClusterIsotopes;

                if (leFirst == 1)
                {
                    isLe = true;
                    minClusterIsotopes = _params.MatchMinLeIsotopes;
                    description = "Matching LE isotopic clusters...";
                    _reporter.ReportProgress(description, 0);
                    _reporter.LogOutputMessage(description);
                }
                else
                {
                    isLe = false;
                    minClusterIsotopes = _params.MatchMinHeIsotopes;
                    description = "Matching HE isotopic clusters...";
                    _reporter.ReportProgress(description, 0);
                    _reporter.LogOutputMessage(description);
                }

                var filteredList = peakHolders.Where(peak => peak.Peak.isLE == isLe && !peak.Exclude).ToList();
                // HE passes reduceChargeStates as true, so HE ions are searched at charges below
                // MatchIsotopesZ, while LE ions are searched at exactly that charge.
                MatchIsotopes(filteredList, _params.MatchIsotopesZ, !isLe, minClusterIsotopes);

            }

        }

        private void MatchIsotopes(List<PeakHolder> peakHolders, int chargeStateZ, bool reduceChargeStates, int minClusterIons)
        {
            if (peakHolders == null)
                throw new ArgumentNullException("peakHolders");

            peakHolders.Sort(PeakHolder.SortByMassAscending());
            // An empty list has nothing to match. The chain search
            // stops once the next expected isotope exceeds this mass.
            if (peakHolders.Count == 0)
                return;
            // Highest m/z in the sorted list; no isotope can be found beyond it.
            var maxMass = peakHolders.Last().Peak.m_z;

            var maxCharge = chargeStateZ;
            var minCharge = maxCharge;

            // With MatchIsotopesZ = 3, LE tries z = 3 only and HE tries z = 2 then z = 1. With 1,
            // HE's top charge becomes 0, the charge loop never runs, and no HE peak changes.
            if (reduceChargeStates)
            {
                minCharge = 1;
                --maxCharge;
                if (maxCharge < 1)
                    minCharge = 1;
            }

            var touchedIons = new List<PeakHolder>();

            var totalClusters = 0;
            var totalUsedIons = 0;

            for (var z = maxCharge; z >= minCharge; z--)
            {
                // Isotope spacing in m/z for this charge; z = 2 gives 0.5.
                var deltaIso = 1.0 / (double)z;

                var allMatchedClusters = 0;
                var clustersBelowMinimumSize = 0;
                var ionsInMatchedClusters = 0;

                _reporter.SetupProgressIteration(1.0f, peakHolders.Count);
                _reporter.LogOutputMessage("Matching isotopes at charge state z = {0}", z);

                for (int i = 0; i < peakHolders.Count; i++)
                {
                    PeakHolder ion = peakHolders[i];
                    // Ions placed in a cluster at a higher charge, including clusters too small to
                    // keep, are not reused at lower charges.
                    if (ion.IsMassMatched)
                        continue;

                    touchedIons.Clear();
                    touchedIons.Add(ion);

                    var deltaMass = ion.Peak.m_z;
                    // The first expected isotope lies one spacing above the seed ion.
                    var nextMass = deltaMass + deltaIso;

                    var retDelta = ion.Peak.fwhm * _params.MatchRetTimeWindowFactor;
                    var retMin = ion.Peak.retTime - retDelta;
                    var retMax = ion.Peak.retTime + retDelta;

                    double driftFWHM;
                    if (_params.MatchDriftFwhmUseApexFunc)
                    {
                        driftFWHM = _driftWidthMapper.GetFWHMIndices((float)ion.Peak.drift);
                        // A negative width from the mapper falls back to the ion's own driftFwhm.
                        if (driftFWHM < 0)
                            driftFWHM = ion.Peak.driftFwhm;
                    }
                    else
                    {
                        driftFWHM = ion.Peak.driftFwhm;
                    }

                    var driftDelta = driftFWHM * _params.MatchDriftWindowFactor;
                    var driftMin = ion.Peak.drift - driftDelta;
                    var driftMax = ion.Peak.drift + driftDelta;

                    var cluster = true;
                    // Extends the cluster one isotope at a time until a step finds nothing or the
                    // expected mass passes the largest m/z.
                    while (cluster && nextMass <= maxMass)
                    {
                        // The mass tolerance is computed at the expected mass. 500.5 at resolution
                        // 20000 gives 0.025, scaled by the window factor.
                        var massDelta = nextMass / _params.MsResolution;
                        var shortMassToScan = massDelta * _params.MatchMassWindowFactor;
                        var massMin = nextMass - shortMassToScan;
                        var massMax = nextMass + shortMassToScan;

                        cluster = false;
                        var tmp1 = new PeakHolder { Peak = new Peak { m_z = massMin } };
                        var lowIndex = ListHelper.LowerBound(peakHolders, tmp1, PeakHolder.SortByMassAscending());

                        if (lowIndex < 0)
                            lowIndex = ~lowIndex;

                        for (int k = lowIndex; k < peakHolders.Count; ++k)
                        {
                            PeakHolder matchPeak = peakHolders[k];
                            if (matchPeak.IsMassMatched)
                                continue;
                            if (matchPeak.Peak.m_z > massMax)
                                break;
                            // Retention and drift windows stay centred on the seed ion for the
                            // whole chain, not on the last ion found.
                            if ((matchPeak.Peak.retTime < retMin) || (matchPeak.Peak.retTime > retMax))
                                continue;
                            if ((matchPeak.Peak.drift < driftMin) || (matchPeak.Peak.drift > driftMax))
                                continue;

                            // Only the first qualifying ion is taken. The next expected mass is
                            // built from that ion's measured m/z, so small spacing errors do not
                            // add up along the chain.
                            touchedIons.Add(matchPeak);
                            nextMass = matchPeak.Peak.m_z + deltaIso;
                            cluster = true;
                            break;
                        }
                    }

                    if (touchedIons.Count > 1)
                    {
                        var delete = false;

                        // A chain shorter than the minimum is still marked matched and given Z, so
                        // its ions are not reused, but every ion in it is excluded.
                        if (touchedIons.Count < minClusterIons)
                        {
                            delete = true;
                            ++clustersBelowMinimumSize;
                        }
                        else
                        {
                            ++allMatchedClusters;
                            ionsInMatchedClusters += touchedIons.Count;
                        }

                        // Exclude is assigned, not only set. An ion excluded as a lone seed at a
                        // higher charge is kept again if it joins a large enough cluster here.
                        foreach (var touchedIon in touchedIons)
                        {
                            touchedIon.Z = z;
                            touchedIon.IsMassMatched = true;
                            touchedIon.Exclude = delete;
                        }
                    }
                    else
                    {
                        // A lone seed is excluded but not marked matched, so it can still seed or
                        // join a cluster at a lower charge.
                        touchedIons[0].Exclude = true;
                    }

                    _reporter.IncrementProgress();
                }

                totalClusters += allMatchedClusters;
                totalUsedIons += ionsInMatchedClusters;

                _reporter.LogOutputMessage("  Found {0:N0} matched clusters containing {1:N0} ions; discarded {2:N0} degenerate clusters",
                                            allMatchedClusters, ionsInMatchedClusters, clustersBelowMinimumSize);

            }

            // The excluded count is every ion in this function's list minus those in kept
            // clusters.
            _reporter.LogOutputMessage("Found total of {0:N0} matched clusters containing {1:N0} ions; excluded {2:N0} ions",
                                        totalClusters, totalUsedIons, peakHolders.Count - totalUsedIons);
        }

        #endregion



        #region Precursor / Product Matching

        private List<PrecursorProduct<ChargeCluster>> MatchPrecursorProducts(List<PeakHolder> peakHolders)
        {
            _reporter.LogOutputMessage("Matching Precursor/Product spectra");

            // Counts must be computed before using matching api...

            foreach (var ph in peakHolders)
            {
                // Counts are set on every holder passed in, excluded ones included, before
                // Isotope3D runs.
                var counts = ADCResponseToCountsZ1Mz(ph.Peak.response, ph.Peak.m_z);
                // Counts are stored as UInt32, so a converted value above its maximum stops
                // processing with the peak's ApexId in the message.
                if (counts > UInt32.MaxValue)
                {
                    throw new ApplicationException(String.Format("ADC response to counts over range: peak ID {0}", ph.ApexId));
                }
                ph.Counts = (uint)counts;
            }

            // Configure Isotope3D engine...

            var isoParams = new Isotope3D.Params
            {
                IpcPath = _params.IpcPath,
                MaxCPUs = _params.MaxCPUs,
                MaxPrecursorZ = _params.MaxPrecursorZ,
                MinPrecursorZ = _params.MinPrecursorZ,
                MinLeIsotopes = _params.MatchMinLeIsotopes,
                MinHeIsotopes = _params.MatchMinHeIsotopes,
                RetTimeFwhmWindowFactor = _params.MatchRetTimeWindowFactor,
                DriftFwhmWindowFactor = _params.MatchDriftWindowFactor,
                MassFwhmWindowFactor = _params.MatchMassWindowFactor,
                MsResolution = _params.MsResolution,
                ApplyApexDriftFwhmSchedule = _params.MatchDriftFwhmUseApexFunc,
                ProductDriftOffset = _params.ProductDriftOffset,
                EmitProductDriftOffsetData = _params.EmitDriftOffsetData,
                ProdPrecMaxIntensityRatio = _params.ProdPrecMaxIntensityRatio,
                PrecProdMinIntensityRatio = _params.PrecProdMinIntensityRatio,
                AppliedLeThreshold = _params.EffectiveLeThreshold,
                AppliedHeThreshold = _params.EffectiveHeThreshold,
                IsoIntensityRangeFactor = _params.IsoIntensityRangeFactor,
                IsoIntensityThresholdFactor = _params.IsoIntensityThresholdFactor,
                LeBinIntensityThreshold = _params.BinIntensityThreshold
            };
            // The engine shares the reporter and the drift width mapper. The effective LE and HE
            // thresholds from SelectPeaks reach it here.
            var iso = new Isotope3D(_reporter, _driftWidthMapper, isoParams);

            // Match by charge cluster..

            var chargeClusters = iso.DeisotopeIons(peakHolders);

            // Sort charge cluster results for consistent writing

            var precursorProducts = chargeClusters.AsQueryable().OrderBy(x => x.Precursor.RetTime).ThenBy(y => y.Precursor.Drift).ToList();

            // Write files...

            if (_params.OutputPkl)
            {
                // The PKL file goes to OutputDir and is built from the precursor/product groups
                // after they are sorted by retention time and then drift.
                var pklWriter = new PklWriter(_reporter);
                var fileName = Path.Combine(_params.OutputDir, _params.BaseFileName + ".pkl");
                pklWriter.WritePklFile(fileName, precursorProducts);
            }

            if (_params.OutputMgf)
            {
                OutputMgf(precursorProducts);
            }
            if (_params.OutputMzMl)
            {
                throw new NotImplementedException("mzML writer not implemented");
            }

            return precursorProducts;
        }
        #endregion

        /// <summary>
        /// counts = response × √mz / constant. With the constant 1000, a response of 2000 at m/z
        /// 100 gives 20 counts and the same response at m/z 400 gives 40.
        /// </summary>
        private double ADCResponseToCountsZ1Mz(float adcResponse, double mz)
        {
            if (_params.IsADC)
            {
                //  NormCount(i) = Clng(Round(Amp(i) / (DB.AveIonIntensity * Sqr(DB.CalMz / DB.CalZ) / Sqr(MSMS(i).mz(SC)))))
                //  nomcount = amp/(c * sqrt(calmz/realz) / sqrt(mz))  
                //       amp = ADC response
                //       N is calibrated mass
                //       M is the actual m (mz) of the ion
                return (adcResponse * Math.Sqrt(mz)) / _adcConvertMzK;
            }
            // Without ADC the response is returned unchanged and treated as counts.
            return adcResponse;
        }

        /// <summary>
        /// Inverse of the response-to-counts conversion: 20 counts at m/z 100 with the constant
        /// 1000 gives 20 × 1000 / 10 = 2000.
        /// </summary>
        private double CountsToADCResponseZ1Mz(int counts, double mz)
        {
            if (_params.IsADC)
            {
                return ((double)counts * _adcConvertMzK) / Math.Sqrt(mz);
            }
            return counts;
        }
        #region removeLeakies
        /// <summary>
        /// Groups peaks into small mass/drift neighbourhoods, then marks every peak in bins that
        /// pass the repeat test as leaky and excluded.
        /// </summary>
        private void RemoveLeakies(IEnumerable<PeakHolder> peakHolders, int binThreshold, string description)
        {
            var message = "Searching for " + description + " leakies...";
            _reporter.ReportProgress(message, 0);
            _reporter.LogOutputMessage(string.Empty);
            _reporter.LogOutputMessage(message);

            // Form mass and drift bins
            var binnedPeaks = peakHolders.Select((x, i) => new
            {
                i = i,
                x = x,
                massBin = (int)(Math.Round(x.Peak.m_z, 1) * 10),
                driftBin = (int)(Math.Round(x.Peak.drift))
            }).ToList();

            // Each bin holds its inclusive mass-bin range, its inclusive drift-bin range and its
            // member peaks.
            var bins = new List<Tuple<int, int, int, int, List<PeakHolder>>>();

            _reporter.SetupProgressIteration(.1f, binnedPeaks.Count);
            // Mass bins are m/z rounded to 0.1 and scaled by 10, so 523.46 becomes 5235. Drift is
            // rounded to a whole bin with Math.Round's default to-even rule, so 87.5 becomes 88
            // and 86.5 becomes 86.
            foreach (var binnedPeak in binnedPeaks)
            {
                var foundBin = false;
                // Bins are tried in creation order and a peak joins the first one whose ranges
                // contain it, so membership depends on the order of the peaks.
                foreach (var tuple in bins)
                {
                    if ((binnedPeak.massBin >= tuple.Item1) &&
                        (binnedPeak.massBin <= tuple.Item2) &&
                        (binnedPeak.driftBin >= tuple.Item3) &&
                        (binnedPeak.driftBin <= tuple.Item4))
                    {
                        tuple.Item5.Add(binnedPeak.x);
                        foundBin = true;
                        break;
                    }
                }
                if (!foundBin)
                {
                    // A new bin spans ±1 around its first peak. A seed at 5235/88 covers 5234–5236
                    // by 87–89: a peak at 5236/89 joins it, but one at 5237/89 starts a new bin.
                    var lowMassBin = binnedPeak.massBin - 1;
                    var highMassBin = binnedPeak.massBin + 1;
                    var lowDriftBin = binnedPeak.driftBin - 1;
                    var highDriftBin = binnedPeak.driftBin + 1;
                    var newBin = new Tuple<int, int, int, int, List<PeakHolder>>(lowMassBin, highMassBin, lowDriftBin, highDriftBin, new List<PeakHolder>());
                    newBin.Item5.Add(binnedPeak.x);
                    bins.Add(newBin);
                }
                _reporter.IncrementProgress();

            }

            // Maps each bin size to the list of bins of that size.
            var binsBySize = bins.GroupBy(x => x.Item5.Count)
                                 .ToDictionary(x => x.Key, x => x.ToList());

            message = "Removing " + description + " leakies...";
            _reporter.ReportProgress(message, 0);
            _reporter.LogOutputMessage(message);

            // The test divides the bin size by the number of bins sharing that size, in integer
            // arithmetic. Two bins of 50 give 25, and both are removed with threshold 20; five
            // bins of 30 give 6 and are kept. Removed bins are handled in order of their low mass
            // bin.
            var binsToRemove = binsBySize.Select(h => new { h = h, aveRepeatCount = h.Key / h.Value.Count })
                                          .Where(d => d.aveRepeatCount >= binThreshold)
                                          .Select(d => d.h)
                                          .SelectMany(x => x.Value)
                                          .OrderBy(x => x.Item1);

            _reporter.SetupProgressIteration(.1f, binsBySize.Count);
            var totalPeaks = 0;
            var numBinsRemoved = 0;
            foreach (var tuple in binsToRemove)
            {
                var forRemoval = tuple.Item5;
                foreach (var peak in forRemoval)
                {
                    // Setting IsLeaky as well as Exclude lets the full CSV show why a peak was
                    // dropped.
                    peak.IsLeaky = true;
                    peak.Exclude = true;

                }
                totalPeaks += forRemoval.Count;

                // Just for logging
                var aveMass = forRemoval.Average(m => m.Peak.m_z);
                var aveDrift = forRemoval.Average(d => d.Peak.drift);
                var minTime = forRemoval.Min(rt => rt.Peak.retTime);
                var maxTime = forRemoval.Max(rt => rt.Peak.retTime);
                _reporter.LogOutputMessage("bin: ave m/z: {0} ave drift: {1} ions: {2:N0} retTime: {3} to {4} min", aveMass.ToString("F3"), aveDrift.ToString("F2"), forRemoval.Count, minTime.ToString("F1"), maxTime.ToString("F1"));
                numBinsRemoved++;
            }
            _reporter.LogOutputMessage("Removed {0:N0} bins with a total of {1:N0} repeating ions", numBinsRemoved, totalPeaks);
        }

        /// <summary>
        /// Uses the same repeat test as RemoveLeakies, but each peak falls into exactly one fixed
        /// bin keyed by rounded mass and drift, so no neighbourhood search is needed.
        /// </summary>
        private void RemoveLeakies2(ICollection<PeakHolder> peakHolders, int binThreshold, string description)
        {
            var message = "Searching for " + description + " leakies...";
            _reporter.ReportProgress(message, 0);
            _reporter.LogOutputMessage(message);
            _reporter.SetupProgressIteration(1f, peakHolders.Count);

            // Form mass and drift bins
            var binsById = new Dictionary<int, List<PeakHolder>>();
            // Scale factor for the mass part of the bin key. It is chosen so each 0.1 m/z step is
            // as wide as the number of drift channels.
            var maxMassBin = _params.MobilityNumChannels * 10;
            foreach (var x in peakHolders)
            {
                var mass = x.Peak.m_z;
                var drift = x.Peak.drift;
                // With 200 channels, m/z 523.46 and drift 87.6 give 523.5 × 2000 + 88 = 1,047,088.
                // Any drift from 0 to 199 then stays inside its own mass step.
                var binId = (int)(Math.Round(mass, 1) * maxMassBin) + (int)Math.Round(drift);
                List<PeakHolder> bin;
                if (!binsById.TryGetValue(binId, out bin))
                {
                    bin = new List<PeakHolder>();
                    binsById[binId] = bin;
                }
                bin.Add(x);
                _reporter.IncrementProgress();
            }

            // Maps each bin size to that size's bins, first ordering the sizes ascending.
            var binsBySize = binsById.GroupBy(x => x.Value.Count)
                                 .ToDictionary(x => x.Key, x => x.ToList())
                                 .OrderBy(x => x.Key)
                                 .ToDictionary(x => x.Key, x => x.Value);

            message = "Removing " + description + " leakies...";
            _reporter.ReportProgress(message, 0);
            _reporter.LogOutputMessage(message);

            // Applies the same size-divided-by-bin-count test against binThreshold; removed bins
            // are processed in ascending key order.
            var binsToRemove = binsBySize.Select(h => new { h = h, aveRepeatCount = h.Key / h.Value.Count })
                                          .Where(d => d.aveRepeatCount >= binThreshold)
                                          .Select(d => d.h)
                                          .SelectMany(x => x.Value)
                                          .OrderBy(x => x.Key);

            _reporter.SetupProgressIteration(.1f, binsBySize.Count);
            var totalPeaks = 0;
            var numBinsRemoved = 0;
            // Each item is a key and peak-list pair from the bin dictionary.
            foreach (var tuple in binsToRemove)
            {
                var forRemoval = tuple.Value;
                foreach (var peak in forRemoval)
                {
                    peak.IsLeaky = true;
                    peak.Exclude = true;

                }
                totalPeaks += forRemoval.Count;

                // Just for logging
                var aveMass = forRemoval.Average(m => m.Peak.m_z);
                var aveDrift = forRemoval.Average(d => d.Peak.drift);
                var minTime = forRemoval.Min(rt => rt.Peak.retTime);
                var maxTime = forRemoval.Max(rt => rt.Peak.retTime);
                _reporter.LogOutputMessage("bin: ave m/z: {0} ave drift: {1} ions: {2:N0} retTime: {3} to {4} min", aveMass.ToString("F3"), aveDrift.ToString("F2"), forRemoval.Count, minTime.ToString("F1"), maxTime.ToString("F1"));
                numBinsRemoved++;
            }
            _reporter.LogOutputMessage("Removed {0:N0} bins with a total of {1:N0} repeating ions", numBinsRemoved, totalPeaks);
        }
        #endregion

        #region OutputMgf

        private void OutputMgf(List<PrecursorProduct<ChargeCluster>> precursorProducts)
        {
            var fileName = Path.Combine(_params.OutputDir, _params.BaseFileName + ".mgf");
            var queryComment = new StringBuilder();

            queryComment.AppendFormat("MS/MS query generated by {0} Version {1} {2}", _params.AssemblyName, _params.Version, _params.BuildDateTime.ToShortDateString());
            queryComment.AppendLine();
            queryComment.AppendFormat("{0}. All rights reserved.", _params.Copyright);
            queryComment.AppendLine();

            // Lists the processing history from the input database plus an entry for this run,
            // built the same way as the one added to the binary output.
            var programs = _params.Reader.ReadTable<ProcessingProgram>().ToList();
            programs.Add(new ProcessingProgram
            {
                program = Path.GetFileNameWithoutExtension(_params.Progname),
                version = _params.Version,
                cmdline = _params.CommandLine,
                overrideCmdline = _params.OverrideCmdLine,
                compileTimeStamp = _params.BuildDateTime.ToUniversalTime(),
                processDateTime = DateTime.Now.ToUniversalTime()
            });

            if (programs.Count > 0)
            {
                queryComment.AppendLine("Processed by:");
                foreach (var program in programs)
                {
                    queryComment.AppendFormat(" {0} version {1},  compiled: {2} processed: {3}", program.program, program.version, program.compileTimeStamp.ToShortDateString(), program.processDateTime.ToShortDateString());
                    queryComment.AppendLine();

                    queryComment.AppendFormat("    command line: {0}", program.cmdline);
                    queryComment.AppendLine();
                    // The override command line, when present, is indented under the command line;
                    // a blank line follows either way.
                    if (!String.IsNullOrEmpty(program.overrideCmdline))
                    {
                        queryComment.AppendFormat("                  {0}", program.overrideCmdline);
                    }
                    queryComment.AppendLine();
                }
            }
            var sampleDescription = _params.SampleDescription;
            var rawDataName = _params.Rawfile;

            // The writer receives the sorted precursor/product groups with the header text, sample
            // description and raw file name.
            var mgfWriter = new MgfWriter(_reporter);
            mgfWriter.WriteMgfFile(fileName, precursorProducts, queryComment.ToString(), sampleDescription, rawDataName);
        }

        #endregion

        #region TestIpc

        /// <summary>
        /// Prints isotope distributions to the console for a fixed set of inputs: an amino-acid
        /// string, chemical formulas, and compositions estimated from given masses.
        /// </summary>
        private void TestIpc()
        {
            var ipc = new IsotopePatternCalc(_params.IpcPath);
            ipc.Normalization = IsotopePatternCalc.NormalizationMode.FractionalAbundance;
            // The calculator takes a whole-number resolution, so MsResolution is rounded.
            ipc.Resolution = (int)Math.Round(_params.MsResolution);

            var isoDist = ipc.CalcIsotopicDistributionFromAminoAcids("AAAAA", 2);
            var i = 0;

            Console.WriteLine();
            Console.WriteLine("AAAAA+2");
            foreach (var iso in isoDist)
            {
                // Each abundance is printed with its position in the distribution, starting at A0,
                // to four decimals.
                Console.WriteLine("A{0} {1:F4}", i++, iso);
            }

            isoDist = ipc.CalcIsotopicDistributionFromChemFormula("HC15H25N5O5OH", 2);
            i = 0;
            Console.WriteLine();
            Console.WriteLine("H C15H25N5O5 OH+2");
            foreach (var iso in isoDist)
            {
                Console.WriteLine("A{0} {1:F4}", i++, iso);
            }

            isoDist = ipc.CalcIsotopicDistributionFromChemFormula("C15H25N5O5", 2);
            i = 0;
            Console.WriteLine();
            Console.WriteLine("C15H25N5O5");
            foreach (var iso in isoDist)
            {
                Console.WriteLine("A{0} {1:F4}", i++, iso);
            }

            var chemFormula = IsotopePatternCalc.CalcPeptideElementalComposition(373.1961, 0, true);
            Console.WriteLine();
            Console.WriteLine(chemFormula);
            isoDist = ipc.CalcIsotopicDistributionFromChemFormula(chemFormula, 2);
            i = 0;
            Console.WriteLine();
            foreach (var iso in isoDist)
            {
                Console.WriteLine("A{0} {1:F4}", i++, iso);
            }

            chemFormula = IsotopePatternCalc.CalcPeptideElementalComposition(187.6053, 2, true);
            Console.WriteLine();
            Console.WriteLine("mz {0} {1}", 187.6053, chemFormula);
            isoDist = ipc.CalcIsotopicDistributionFromChemFormula(chemFormula, 2);
            i = 0;
            Console.WriteLine();
            foreach (var iso in isoDist)
            {
                Console.WriteLine("A{0} {1:F4}", i++, iso);
            }

            // Switches to relative abundance for the mass series that follows, while the earlier
            // outputs used fractional abundance.
            ipc.Normalization = IsotopePatternCalc.NormalizationMode.RelativeAbundance;

            // Charge 1 compositions are estimated for masses doubling from 100 to 3200, and each
            // distribution is printed.
            var masses = new Double[] { 100, 200, 400, 800, 1600, 3200 };
            foreach (var m in masses)
            {
                chemFormula = IsotopePatternCalc.CalcPeptideElementalComposition(m, 1, true);
                Console.WriteLine();
                Console.WriteLine("mz = {0} {1}", m, chemFormula);
                isoDist = ipc.CalcIsotopicDistributionFromChemFormula(chemFormula, 1);
                i = 0;
                Console.WriteLine();
                foreach (var iso in isoDist)
                {
                    Console.WriteLine("A{0} {1:F4}", i++, iso);
                }
            }
        }
        /// <summary>
        /// Writes an isotope-distribution table for MH+ values from lowMhplus to highMhplus in
        /// steps of inc, with fractional abundance, resolution 50000 and a permutation limit of
        /// 100.
        /// </summary>
        private void GenerateIsoDistTable(string filename, int lowMhplus, int highMhplus, int inc)
        {
            var ipc = new IsotopePatternCalc(_params.IpcPath);
            ipc.Normalization = IsotopePatternCalc.NormalizationMode.FractionalAbundance;
            ipc.Resolution = 50000;
            ipc.MaxPermutations = 100;

            ipc.GenerateIsoDistTableCS(filename, lowMhplus, highMhplus, inc);
        }
        #endregion
    }
}
