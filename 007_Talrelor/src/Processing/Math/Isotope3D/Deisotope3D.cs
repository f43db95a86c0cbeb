using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrelor.Utilities;
using Talrelor.Processing.Math.Models;
using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;

namespace Talrelor.Processing.Math.Isotope3D
{
    internal partial class Deisotope3D
    {
        #region Private Fields and Constants
        private const int RtBins = 10;

        private IPeakWidthMapper _peakWidthMapper;
        private IIsotopeModel _isotopeModel;
        private StatusReporterAdapter _reporter;
        private MobilityPeakWidthMapper _mobPWMapper;
        private float _adcConvertMzK;
        private Deisotope3DParameters _params;
        private bool _isLowEnergy;
        private ParallelOptions _parallelOptions;
        private ConvertMass MHPlusToMz;
        private ConvertMass MzToMHPlus;
        private string _processString = ""; // Progress-description prefix ("Calibrate Z1 Drift: " or "Process: "), set by FindAmrts.
        private List<IonData> _rtSortedIons;
        /// <summary>
        /// This holds one m/z-sorted list per RT bin, so RtBins fixes the array length at 10.
        /// </summary>
        private List<IonData>[] _mzSortedIons = new List<IonData>[RtBins];
        private float _maxRT;
        #endregion
        
        #region Constructor
        /// <summary>
        /// Constructor for the Deisotope 3D class
        /// </summary>
        /// <param name="isLowEnergy"></param>
        /// <param name="reporter"></param>
        /// <param name="peakWidthMapper"></param>
        /// <param name="isotopeModel"></param>
        /// <param name="parameters"></param>
        public Deisotope3D(bool isLowEnergy, IStatusReporter reporter, IPeakWidthMapper peakWidthMapper, IIsotopeModel isotopeModel, Deisotope3DParameters parameters)
        {
            _peakWidthMapper = peakWidthMapper;
            _isotopeModel = isotopeModel;
            _params = parameters;
            _reporter = new StatusReporterAdapter(reporter);

            _isLowEnergy = isLowEnergy;

            if (_params.hasMobility)
            {
                _mobPWMapper = new MobilityPeakWidthMapper(_params.mobilityFWHMStart, _params.mobilityFWHMEnd, _params.mobilityChannels);
            }

            // The scale folds the calibration m/z and charge into one constant, so
            // response-to-counts conversion needs one square root per ion. With adcAveIonIntensity
            // 100, adcIntenCalMZ 400 and adcIntenCalZ 1, it is 100 * sqrt(400) = 2000. A zero
            // adcIntenCalZ makes it infinite or NaN, and a zero result makes the later divisions
            // infinite.
            _adcConvertMzK = (float)(_params.adcAveIonIntensity * System.Math.Sqrt(_params.adcIntenCalMZ / _params.adcIntenCalZ));

            // A maxCPUs of zero or less means the run uses every logical processor.
            _parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = _params.maxCPUs > 0 ? _params.maxCPUs : Environment.ProcessorCount };

            // Both tables are filled up to charge 20 here, so lookups for normal charges never
            // allocate while the parallel detection runs.
            SqrtInt(20);
            QuadRootInt(20);

            if (!_params.isNegIonMode)
            {
                // In positive mode one proton is removed from MH+, the isotope offset is added in
                // units of the 13C spacing, the result is divided by the charge, and a proton is
                // added back. MH+ 1000.0 at z=2 and isotope 0 gives (1000 - 1.007276) / 2 +
                // 1.007276 = 500.5036. MzToMHPlus below is the exact inverse for the same charge
                // and isotope.
                MHPlusToMz = (mhPlus, charge, isotope) => (mhPlus - 1.007276466 + Constants.C13_MINUS_C12_MASS_AMU * isotope) / charge + 1.007276466;
                MzToMHPlus = (m_z, charge, isotope) => (m_z - 1.007276466) * charge - Constants.C13_MINUS_C12_MASS_AMU * isotope + 1.007276466;
            }
            else
            {
                // In negative mode a proton is subtracted from the m/z instead of added. The
                // inverse adds it back before multiplying by the charge.
                MHPlusToMz = (mhPlus, charge, isotope) => (mhPlus - 1.007276466 + Constants.C13_MINUS_C12_MASS_AMU * isotope) / charge - 1.007276466;
                MzToMHPlus = (m_z, charge, isotope) => (m_z + 1.007276466) * charge - Constants.C13_MINUS_C12_MASS_AMU * isotope + 1.007276466;
            }
        }
        #endregion

        #region Private Helper Functions

        /// <summary>
        /// This lookup table grows by copying. A reader grabs the current array once and indexes
        /// only that local copy, so it never sees a half-filled table. Two threads that grow it at
        /// once may publish tables of different length, but every entry holds the same value, so a
        /// shorter table only costs a later regrow. A negative z throws when it indexes the array.
        /// </summary>
        volatile float[] _sqrts = new float[] { 0.0f, 1.0f };
        private float SqrtInt(int z)
        {
            var lut = _sqrts;
            if (lut.Length <= z)
            {
                var newLut = new float[z + 1];
                Array.Copy(lut, newLut, lut.Length);
                for (int i = lut.Length; i <= z; ++i)
                {
                    newLut[i] = (float)System.Math.Sqrt(i);
                }
                lut = newLut;
                // worst case scenario, I get a late arrival of a slightly older version of the LUT.  No big deal.
                _sqrts = newLut;
            }
            return lut[z];
        }

        /// <summary>
        /// This is the same copy-on-grow scheme as the square-root table, holding z^0.25. For
        /// example, entry 16 holds 2.
        /// </summary>
        volatile float[] _quadrts = new float[] { 0.0f, 1.0f };
        private float QuadRootInt(int z)
        {
            var lut = _quadrts;
            if (lut.Length <= z)
            {
                var newLut = new float[z + 1];
                Array.Copy(lut, newLut, lut.Length);
                for (int i = lut.Length; i <= z; ++i)
                {
                    newLut[i] = (float)System.Math.Pow(i, 0.25);
                }
                lut = newLut;
                // worst case scenario, I get a late arrival of a slightly older version of the LUT.  No big deal.
                _quadrts = newLut;
            }
            return lut[z];
        }

        /// <summary>
        /// Given a response in any Counts and an m/z, calculate the Z=1 Counts for this ion.  Output is always in units of Counts Z=1.
        /// This is the adaptive interpretation of *all* of the provided Response.  For the iterative interpretation, a similar code snippet
        /// is employed, but with updated test data held in temporary structures (in particular the candidate next fiducial).
        /// </summary>
        /// <param name="response"></param>
        /// <param name="m_z"></param>
        /// <returns></returns>
        private float IntensityInZ1Counts(float response, double m_z)
        {
            if ((_params.isADC) && (_params.adcInResponseUnits))
            {
                // This assumes charge 1, so only sqrt(m/z) is applied. With the scale of 2000, a
                // response of 4000 at m/z 400 gives 4000 * 20 / 2000 = 40 counts.
                return (float)System.Math.Round(response * (float)System.Math.Sqrt(m_z) / _adcConvertMzK, 0);
            }
            else
            {
                return response;
            }
        }

        /// <summary>
        /// Given a response in any Counts, an m/z, and a z#, calculate the Counts for this ion.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="m_z"></param>
        /// <param name="zNum"></param>
        /// <returns></returns>
        private float ResponseToCounts(float response, double m_z, int zNum)
        {
            if ((_params.isADC) && (_params.adcInResponseUnits))
            {
                // The charge is divided out before the root is taken. A response of 4000 at m/z
                // 800 and charge 2 gives 4000 * sqrt(400) / 2000 = 40 counts. A zNum of 0 gives an
                // infinite or NaN result.
                return (float)System.Math.Round(response * System.Math.Sqrt(m_z / zNum) / _adcConvertMzK, 0);
            }
            else
            {
                return response;
            }
        }

        /// <summary>
        /// Since it is possible that z-values computed from the m/z values differ from the z-values implied in isotopes with identical m/z vaues (e.g.
        /// [300, 2],[301,3] vs. [300,2],[300.33,3], we must take consider the z-value of an ion when applying statistical transformations (divide by Sqrt(z)); Given
        /// this, it is necessary to return to original intensity values before presenting the intensities for use.  Because raw intensities are "added up", the added
        /// counts need to be (since we have in fact assumed a univalent-charged particles for the detector) subjected to a correction process that effectively reverses the
        /// action of statistical quasi-sqrt correction, and the subsequent division of the result by SqrtInt(z) to achieve a tabular response for that ion.  This process
        /// can be expressed as (Count_Final = Sum([Count[Iso=1..Iso=N]]) / SqrtInt(z)).  Since they are computed for a range of the SAME sums, the denominator is hoisted out of the sums.
        /// Also, all non-retimed clusters are formed from a common z-value...
        /// Note: multiplication is faster than division.
        /// </summary>
        /// <param name="z1Counts"></param>
        /// <param name="zNum"></param>
        /// <returns></returns>
        private float CorrectCounts(float z1Counts, int zNum)
        {
            if ((_params.isADC) && (_params.adcInResponseUnits))
            {
                // This turns summed Z=1 counts into counts for charge zNum by one division by
                // sqrt(z). For example, 80 Z=1 counts at charge 4 become 80 / 2 = 40. It has to be
                // the same charge the Z=1 counts were formed with, or the sqrt correction does not
                // cancel.
                return (float)System.Math.Round(z1Counts / SqrtInt(zNum), 0);
            }
            else
            {
                return z1Counts;
            }
        }

        /// <summary>
        /// Converts an m/z error into a mass error (MH+ error) given a particular z#.
        /// </summary>
        /// <param name="err"></param>
        /// <param name="zNum"></param>
        /// <returns></returns>
        private double CorrectError(double err, int zNum)
        {
            if ((_params.isADC) && (_params.adcInResponseUnits))
            {
                // The error grows with the fourth root of the charge. An error of 0.01 at charge
                // 16 becomes 0.01 * 2 = 0.02. Outside ADC response units the error passes through
                // unchanged.
                return err * QuadRootInt(zNum);
            }
            else
            {
                return err;
            }
        }

        private float RtBinWindow(float ionChromFWHM)
        {
            float fwhmFromABoundedMapping = FwhmBounded(ionChromFWHM);
            // The bounded FWHM is scaled by binFractionChrFWHM. For example, a bounded FWHM of 0.4
            // with a fraction of 0.5 gives a window of 0.2 on each side of the apex.
            return fwhmFromABoundedMapping * _params.binFractionChrFWHM;
        }

        private double DriftFwhmBounded(double mobility, double ionMobilityFWHM)
        {
            if (_mobPWMapper != null)
            {
                double fwhmFromABoundedMapping = _mobPWMapper.GetFWHMIndices((float)mobility);
                // minDeltaMobility acts as a floor only when it is positive. A value of zero or
                // less leaves the mapped FWHM as it is.
                if (_params.minDeltaMobility > 0 && fwhmFromABoundedMapping < _params.minDeltaMobility)
                    fwhmFromABoundedMapping = _params.minDeltaMobility;
                return fwhmFromABoundedMapping;
            }

            return ionMobilityFWHM;
        }

        private float DriftBinWindow(double mobility, double ionMobilityFWHM)
        {
            if (_mobPWMapper != null)
            {
                double drFwhmFromABoundedMapping = DriftFwhmBounded(mobility, ionMobilityFWHM);
                double driftBinWindow = (drFwhmFromABoundedMapping * _params.binFractionDrFWHM);
                // The floor is applied again after scaling, because a fraction below 1 can pull a
                // floored FWHM back under the minimum.
                if (_params.minDeltaMobility > 0 && driftBinWindow < _params.minDeltaMobility)
                    driftBinWindow = _params.minDeltaMobility;
                return (float)driftBinWindow;
            }
            // Without a mobility mapper the window is the full channel count, so every drift
            // position falls inside it.
            return _params.mobilityChannels;
        }

        Comparison<ChargeRange> compareByStartRT = (
            ChargeRange range1, ChargeRange range2) =>
        {
            // Math.Sign throws ArithmeticException on NaN, so a NaN StartRT makes the sort fail
            // instead of placing the range somewhere.
            return System.Math.Sign(range1.StartRT - range2.StartRT);
        };

        Comparison<ChargeRange> compareByStartDr = (
            ChargeRange range1, ChargeRange range2) =>
        {
            return System.Math.Sign(range1.StartDr - range2.StartDr);
        };

        private List<ChargeRange> _chargeRanges;

        private void CalculateMaxCharge(List<AMRT> leAmrts)
        {
            _reporter.SetupProgressIteration(1.0f, leAmrts.Count);
            _reporter.ReportDescription("Calculate MaxZ: init");

            // Calcuate maximum charge, RT bounds, and Drift bounds for each charge cluster
            List<ChargeRange> chargeRanges = new List<ChargeRange>(leAmrts.Count); // aka XRefRange

            bool doDrift = false;

            if (doDrift)
            {
                foreach (AMRT amrt in leAmrts)
                {
                    _reporter.IncrementProgress();

                    int maxCharge = 0;
                    float maxRtBinWindow = 0.0f;

                    foreach (ChargeCluster cluster in amrt.chargeClusters)
                    {
                        if (cluster.charge > maxCharge)
                        {
                            maxCharge = cluster.charge;
                        }

                        float rtBinWindow = 0.0f;
                        float drBinWindow = 0.0f;
                        foreach (IsotopeWrapper iso in cluster.isotopes)
                        {
                            float rtw = RtBinWindow((float)iso.peakProperties.RetentionTimeFWHM);
                            if (rtw > rtBinWindow)
                                rtBinWindow = rtw;

                            float drw = DriftBinWindow(iso.peakProperties.DriftTime, iso.peakProperties.DriftFWHM);
                            if (drw > drBinWindow)
                                drBinWindow = drw;
                        }

                        if (rtBinWindow > maxRtBinWindow)
                            maxRtBinWindow = rtBinWindow;

                        chargeRanges.Add(
                            new ChargeRange()
                            {
                                Charge      = cluster.charge,
                                StartDr     = cluster.Mobility - drBinWindow,
                                EndDr       = cluster.Mobility + drBinWindow,
                                StartRT     = (float)(cluster.retTime - rtBinWindow),
                                EndRT       = (float)(cluster.retTime + rtBinWindow)
                            }
                            );
                    }

                }
            }
            else
            {
                foreach (AMRT amrt in leAmrts)
                {
                    _reporter.IncrementProgress();

                    int maxCharge = 0;
                    float maxRtBinWindow = 0.0f;
                    
                    foreach (ChargeCluster cluster in amrt.chargeClusters)
                    {
                        if (cluster.charge > maxCharge)
                        {
                            maxCharge = cluster.charge;
                        }

                        // Max throws on a cluster with no isotopes, so each charge cluster must
                        // hold at least one isotope.
                        float rtBinWindow = cluster.isotopes.Max((iso) => { return RtBinWindow((float)iso.peakProperties.RetentionTimeFWHM); });
                                                
                        if (rtBinWindow > maxRtBinWindow)
                            maxRtBinWindow = rtBinWindow;
                    }

                    // The window is centred on the AMRT retention time and uses the widest bin
                    // window of any of its clusters, paired with the highest charge. A retTime of
                    // 30.0 with a widest window of 0.2 gives [29.8, 30.2].
                    float rtWindowStart = amrt.retTime - maxRtBinWindow;
                    float rtWindowEnd = amrt.retTime + maxRtBinWindow;

                    chargeRanges.Add(
                        new ChargeRange()
                        {
                            Charge      = maxCharge,
                            StartRT     = rtWindowStart,
                            EndRT       = rtWindowEnd
                        }
                        );
                }
            
            }
            
            _reporter.SetupProgressIteration(1.0f, chargeRanges.Count);
            _reporter.ReportDescription("Calculate MaxZ: Collapse ranges");
            
            // At this point I have a bundle of charge ranges which may be totally non-overlapping, may partially cover multiple charge states, or may fully cover a range
            // of charge states...

            // The strategy in this loop is to create a sorted list of ranges on Elution Time.  Each element in this list will reference a single charge, and each will either
            // begin where the other ends, OR will begin below the endpoint of its preceding range and extend past the end.

            // STEP 1:  I need to sort my ranges by starting elution time... This will provide something quite orderly for me to work with.
            chargeRanges.Sort(compareByStartRT);

            // STEP 3:  I need to create a data structure that allows me to re-insert elements in the correct order, in correct time per insertion (I can afford O(N) per insertion
            // but not O(NlogN).  linksList has InsertBefore and InsertAfter, QueueU === Queue<T> has incomplete functionality.
            var reinsertRange = new LinkedList<ChargeRange>(chargeRanges.AsEnumerable());

            ChargeRange prev = null;
            // On exit the list is ordered by StartRT. Each range either starts at or after the end
            // of the one before it, or is a same-charge range that was merged into it. Where
            // ranges overlap, the higher charge wins the overlap.
            _chargeRanges = new List<ChargeRange>();

            // The loop always takes the earliest-starting range. Trimmed remainders are put back
            // through InsertSorted, so that ordering still holds on later passes.
            while (reinsertRange.First != null)
            {
                _reporter.IncrementProgress();

                // Pop off our leading range...
                ChargeRange curr = reinsertRange.First.Value;
                reinsertRange.RemoveFirst();

                if (prev == null)
                {
                    // Loads the first AMRT, this "accepts" the very first range (after sorting)
                    prev = curr;

                    if (doDrift)
                    {
                        if (curr.DriftRanges == null)
                        {
                            curr.DriftRanges = new List<ChargeRange>();
                        }

                        curr.DriftRanges.Add(curr);
                    }

                    _chargeRanges.Add(curr);
                }
                else if (prev.EndRT >= curr.StartRT)
                {
                    // Two overlapping ranges of the same charge merge into one by extending the
                    // right edge. A range that lies fully inside the accepted one adds nothing.
                    if (curr.Charge == prev.Charge)
                    {
                        // There is only one case... we are extending the range by growing the RT on its right side
                        // NOTE:  In the case where we discover that there are clusts which are rather substantially
                        // elements with the same Fids, this may be a place we want to discard the element containing the lesser number of values;

                        if (curr.EndRT > prev.EndRT)
                        {
                            // Copy prev range...
                            ChargeRange newPrev = new ChargeRange(prev);

                            // NOTE: This is the algorithm affecting and changing the RT ranges of the VALID or ACCEPTED elements...
                            // reassign last established element of XRefRanges to the copy of prev...
                            _chargeRanges[_chargeRanges.Count - 1] = newPrev;
                            // The accepted range is copied before it is edited, so that the range
                            // objects in the sorted input list are never changed in place.
                            prev = newPrev; // redirect the pointer "prev" to the newly published version of the range...

                            // Extend the new element's limit on the right side...
                            prev.EndRT = curr.EndRT; ;

                            if (doDrift)
                            {
                                if (prev.DriftRanges == null)
                                {
                                    prev.DriftRanges = new List<ChargeRange>();
                                }

                                prev.DriftRanges.Add(curr);
                            }
                        }
                        else
                        {
                            // this range is completely contained by, or identical to the last added range in length...
                            // there is no room for growth, so we discard this element.
                            if (doDrift)
                            {
                                if (prev.DriftRanges == null)
                                {
                                    prev.DriftRanges = new List<ChargeRange>();
                                }

                                prev.DriftRanges.Add(curr);
                            }
                        }
                    }
                    else if (curr.Charge < prev.Charge)
                    {
                        // A lower charge never takes over an overlap. For example, prev z=3
                        // [10,12] and curr z=2 [11,14] become curr [12,14], which is queued again.
                        // A range that ends inside prev is dropped.
                        if (curr.EndRT > prev.EndRT)
                        {
                            if (curr.StartRT == prev.EndRT)
                            {
                                // Just accept it...
                                prev = curr;

                                _chargeRanges.Add(curr);

                                if (doDrift)
                                {
                                    if (curr.DriftRanges == null)
                                    {
                                        curr.DriftRanges = new List<ChargeRange>();
                                    }

                                    curr.DriftRanges.Add(curr); // curr is in fact, prev, so any fid sets will be accounted for in prev
                                }
                            }
                            else
                            {
                                // Reinsert our new Pseudo Emission range...
                                ChargeRange newCurr = new ChargeRange(curr);
                                curr = newCurr;
                                curr.StartRT = prev.EndRT;

                                // A remainder of zero width is not queued again, which also stops
                                // the loop from cycling on empty ranges.
                                if (curr.EndRT > curr.StartRT)
                                {
                                    // Maintain position of "current" pointer...
                                    InsertSorted(reinsertRange, curr, compareByStartRT);
                                }
                            }
                        }
                        else
                        {
                            // the currently active element, is entirely consumed by our currently active range...  we discard the current element, noting the Fids if available...
                            if (doDrift)
                            {
                                if (prev.DriftRanges == null)
                                {
                                    prev.DriftRanges = new List<ChargeRange>();
                                }

                                prev.DriftRanges.Add(curr);
                            }
                        }
                    }
                    else
                    {
                        // A higher charge takes over from its own start. For example, prev z=2
                        // [10,12] and curr z=3 [11,14] leave prev at [10,11] and accept curr at
                        // [11,14]. A higher-charge range that ends inside prev splits it, and the
                        // rest of prev is queued again.
                        if (curr.EndRT > prev.StartRT)
                        {
                            if (prev.EndRT > curr.EndRT)
                            {
                                // Schedule a remainder range to be inserted back int the range list...
                                // [Xs...Xs][Xs...Xs....Js...Js][Xs...Xs][Xs...Xs] VERSUS [xxxxxxxx][Xxxxxxxxxxxxxxxxxxxxxxxx][Xxxxxxxx][Xxxxxxxx]
                                // prev     curr     curr->nxt     prev2  prev3     prevsrt      curr     curr->nxt
                                ChargeRange newEntry = new ChargeRange(prev);
                                newEntry.StartRT = curr.EndRT;
                                InsertSorted(reinsertRange, newEntry, compareByStartRT);
                            }
                            
                            // Copy prev range...
                            ChargeRange newPrev = new ChargeRange(prev);

                            // NOTE: This is the algorithm affecting and changing the RT ranges of the VALID or ACCEPTED elements...
                            // reassign last established element of XRefRanges to the copy of prev...
                            _chargeRanges[_chargeRanges.Count - 1] = newPrev;
                            prev = newPrev; // redirect the pointer "prev" to the newly published version of the range...

                            // Extend the new element's limit on the right side...
                            prev.EndRT = curr.StartRT;

                            // Accept the new range...
                            prev = curr;
                            _chargeRanges.Add(curr);

                            if (doDrift)
                            {
                                if (curr.DriftRanges == null)
                                {
                                    curr.DriftRanges = new List<ChargeRange>();
                                }

                                curr.DriftRanges.Add(curr); // curr is in fact, prev, so any fid sets will be accounted for in prev
                            }

                        }
                        else
                        {
                            // the currently active element, is entirely consumed by our currently active range...  we discard the current element, noting the Fids if available...
                            if (doDrift)
                            {
                                if (prev.DriftRanges == null)
                                {
                                    prev.DriftRanges = new List<ChargeRange>();
                                }

                                prev.DriftRanges.Add(curr);
                            }
                        }
                    }
                }                
                else
                {
                    // Add our new cluster to the range...
                    prev = curr;
                    _chargeRanges.Add(curr);

                    if (doDrift)
                    {
                        if (curr.DriftRanges == null)
                        {
                            curr.DriftRanges = new List<ChargeRange>();
                        }

                        curr.DriftRanges.Add(curr);
                    }
                }
            }

            if (doDrift)
            {
                if (_chargeRanges.Count == 0)
                {
                    // With no ranges at all there is nothing to split by drift.
                    return;
                }

                // STEP 1 (This Step, Directly after the preceding OPTIONAL rt requirements)
                // foreach... I need to iterate over the charge ranges...  For each charge range, determine if there is more than one drift zone.
                // STEP 2
                // test if the number of drift ranges is > 1
                // This time I will have to follow through until there is only 1 main element remaining (in this data structure)
                _reporter.SetupProgressIteration(1.0f, _chargeRanges.Count);
                _reporter.ReportDescription("Calculate MaxZ: Find Drift Ranges");

                foreach (ChargeRange currentRange in _chargeRanges)
                {
                    _reporter.IncrementProgress();

                    if ((currentRange.DriftRanges != null) && (currentRange.DriftRanges.Count > 1))
                    {
                        // Sort ranges by start Dr...
                        currentRange.DriftRanges.Sort(compareByStartDr);

                        // Populate the List<> into a stack.
                        reinsertRange = new LinkedList<ChargeRange>(currentRange.DriftRanges.AsEnumerable());

                        // Only begin this process if we actually have more than 1 drift zone.
                        // Allocate the variable per loop over charge state/RT window
                        currentRange.DriftRanges = new List<ChargeRange>();

                        prev = null; // fresh range for a fresh set of Drift Ranges...
                        // This loop follows the same rules as the RT pass, but along drift time
                        // within one RT window. Here a same-charge range that is contained is
                        // simply dropped.
                        while (reinsertRange.First != null)
                        {
                            // Pop off our leading range...
                            ChargeRange curr = reinsertRange.First.Value;
                            reinsertRange.RemoveFirst();

                            if (prev == null)
                            {
                                // Loads the first AMRT, this "accepts" the very first range (after sorting)
                                prev = curr;
                                currentRange.DriftRanges.Add(curr);
                            }
                            else if (prev.EndDr >= curr.StartDr)
                            {
                                if (curr.Charge == prev.Charge)
                                {
                                    // There is only one case... we are extending the range by growing the RT on its right side
                                    // NOTE:  In the case where we discover that there are clusts which are rather substantially
                                    // elements with the same Fids, this may be a place we want to discard the element containing the lesser number of values;

                                    if (curr.EndDr > prev.EndDr)
                                    {
                                        // Copy prev range...
                                        ChargeRange newPrev = new ChargeRange(prev);

                                        // NOTE: This is the algorithm affecting and changing the RT ranges of the VALID or ACCEPTED elements...
                                        // reassign last established element of XRefRanges to the copy of prev...
                                        currentRange.DriftRanges[currentRange.DriftRanges.Count - 1] = newPrev;
                                        prev = newPrev; // redirect the pointer "prev" to the newly published version of the range...

                                        // Extend the new element's limit on the right side...
                                        prev.EndDr = curr.EndDr;
                                    }
                                }
                                else if (curr.Charge < prev.Charge)
                                {
                                    if (curr.EndDr > prev.EndDr)
                                    {
                                        if (curr.StartDr == prev.EndDr)
                                        {
                                            // Just accept it...
                                            prev = curr;
                                            currentRange.DriftRanges.Add(curr);
                                        }
                                        else
                                        {
                                            // Reinsert our new Pseudo Emission range...
                                            ChargeRange newCurr = new ChargeRange(curr);
                                            curr = newCurr;
                                            curr.StartDr = prev.EndDr;
                                            if (curr.EndDr > curr.StartDr)
                                            {
                                                // Maintain position of "current" pointer...
                                                InsertSorted(reinsertRange, curr, compareByStartDr);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // the currently active element, is entirely consumed by our currently active range...  we discard the current element, noting the Fids if available...
                                    }
                                }
                                else
                                {
                                    if (curr.EndDr > prev.EndDr)
                                    {
                                        if (prev.EndDr > curr.EndDr)
                                        {
                                            // Schedule a remainder range to be inserted back int the range list...
                                            // [Xs...Xs][Xs...Xs....Js...Js][Xs...Xs][Xs...Xs] VERSUS [xxxxxxxx][Xxxxxxxxxxxxxxxxxxxxxxxx][Xxxxxxxx][Xxxxxxxx]
                                            // prev     curr     curr->nxt     prev2  prev3     prevsrt      curr     curr->nxt
                                            ChargeRange newEntry = new ChargeRange(prev);
                                            newEntry.StartDr = curr.EndDr;
                                            InsertSorted(reinsertRange, newEntry, compareByStartDr);
                                        }

                                        // Copy prev range...
                                        ChargeRange newPrev = new ChargeRange(prev);

                                        // NOTE: This is the algorithm affecting and changing the Dr ranges of the VALID or ACCEPTED elements...
                                        // reassign last established element of XRefRanges to the copy of prev...
                                        currentRange.DriftRanges[currentRange.DriftRanges.Count - 1] = newPrev;
                                        prev = newPrev; // redirect the pointer "prev" to the newly published version of the range...

                                        // Extend the new element's limit on the right side...
                                        prev.EndDr = curr.StartDr;

                                        // Accept the new range...
                                        prev = curr;
                                        currentRange.DriftRanges.Add(curr);
                                    }
                                    else
                                    {
                                        // the currently active element, is entirely consumed by our currently active range...  we discard the current element, noting the Fids if available...
                                    }
                                }
                            }
                            else
                            {
                                // Add our new cluster to the range...
                                prev = curr;
                                currentRange.DriftRanges.Add(curr);
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Inserts the range before the first element of the list that does not sort before it,
        /// or at the end of the list when there is no such element.
        /// </summary>
        void InsertSorted(LinkedList<ChargeRange> reinsertRange, ChargeRange range, Comparison<ChargeRange> compare)
        {
            // Reinjection code...
            var node = reinsertRange.First;
            bool found = false;
            while (node != null)
            {
                // A tie counts as "not before", so the new range goes ahead of existing ranges
                // with the same start. The walk is linear in the list length.
                if (compare(range, node.Value) <= 0)
                {
                    // Maintain position of "current" pointer...
                    reinsertRange.AddBefore(node, range);
                    found = true;
                    break;
                }

                node = node.Next;
            }

            if (!found)
            {
                // This is reached when every element sorts before the range, including when the
                // list is empty.
                reinsertRange.AddLast(range);
            }
        }
        #endregion
        #region Public Functions

        /// <summary>
        /// Each worker thread gets its own pattern instance, so parallel fits never share mutable
        /// pattern state.
        /// </summary>
        System.Threading.ThreadLocal<IIsotopePattern> _isoPattern = new System.Threading.ThreadLocal<IIsotopePattern>();

        double? _mhplusPPMErrNormalization = null;
        double? _rtErrNormalization = null;
        double? _drErrNormalization = null;
        double? _isoErrNormalization = null;

        /// <summary>
        /// Entry point for HE detection.
        /// </summary>
        /// <param name="rawPeaksIn"></param>
        /// <param name="leAmrts"></param>
        /// <returns></returns>
        public List<AMRT> FindHeAmrts(List<MassPeak> rawPeaksIn, List<AMRT> leAmrts)
        {
            // Compute the max charge and general RT span to be examined on the next pass...
            // Retrieve the RT for each Low Energy cluster so that the high energy clusters can be identified by this
            if (_params.useLeMaxCharge)
            {
                // When useLeMaxCharge is off, _chargeRanges is not rebuilt by this call.
                CalculateMaxCharge(leAmrts);
            }

            return FindAmrts(rawPeaksIn);
        }
        
        /// <summary>
        /// Estimate fit from 3 median datasets... low value third, medium value third, high value third.  Each set median is computed after greater than or less than mz/dr relationships 
        /// with other sets.  The method used is presented in "Applied non-parametric statistics", by W.J. Conover, SECOND EDITION, 1980 John Whiley & Sons, 
        /// I applied this because I expect to have a very detailed relationship to one variable, and a less smart to the other.
        /// </summary>
        /// <param name="chargeClusters"></param>
        /// <param name="slope"></param>
        /// <param name="intercept"></param>
        void MedianFitToLine(List<IsotopeString> chargeClusters, out double slope, out double intercept)
        {
            // The clusters are split into thirds by m/z. For n = 9, t1 = 3 and t2 = 6, and the
            // first-third median index is (4 * 0.5 + 0.5) = 2. The m/z and mobility medians of
            // each third are chosen separately, so x and y may come from different clusters.
            int n = chargeClusters.Count;
            List<int> indices = new List<int>(n);

            for (int i = 0; i < n; ++i)
            {
                indices.Add(i);
            }

            Comparison<int> compareByMZInd = (int x, int y) => { return System.Math.Sign(chargeClusters[x].FiducialIsotope.Ion.M_z - chargeClusters[y].FiducialIsotope.Ion.M_z); };
            Comparison<int> compareByMobilityInd = (int x, int y) => { return System.Math.Sign(chargeClusters[x].FiducialIsotope.Ion.Mobility - chargeClusters[y].FiducialIsotope.Ion.Mobility); };

            int t1 = (int)((double)n * (1.0/3.0) + 0.5);
            int t2 = (int)((double)n * (2.0 / 3.0) + 0.5);
            ListHelper.nth_element<int>(indices, 0, t1, n - 1, compareByMZInd);
            ListHelper.nth_element<int>(indices, t1 + 1, t2, n - 1, compareByMZInd);

            // The median for the first third.
            int i11 = (int)((double)(t1 + 1) * 0.5 + 0.5);
            ListHelper.nth_element<int>(indices, 0, i11, t1, compareByMZInd);
            double x1 = chargeClusters[indices[i11]].FiducialIsotope.Ion.M_z;
            ListHelper.nth_element<int>(indices, 0, i11, t1, compareByMobilityInd);
            double y1 = chargeClusters[indices[i11]].FiducialIsotope.Ion.Mobility;

            // The median for the second third.
            int t22 = t2 - t1 - 1;
            int i22 = t1 + 1 + (int)((double)(t22) * 0.5 + 0.5);
            ListHelper.nth_element<int>(indices, t1 + 1, i22, t2 - 1, compareByMZInd);
            double x2 = chargeClusters[indices[i22]].FiducialIsotope.Ion.M_z;
            ListHelper.nth_element<int>(indices, t1 + 1, i22, t2 - 1, compareByMobilityInd);
            double y2 = chargeClusters[indices[i22]].FiducialIsotope.Ion.Mobility;

            // The median for the third third.
            int t33 = n - t2;
            int i33 = t2 + (int)((double)(t33) * 0.5 + 0.5);
            ListHelper.nth_element<int>(indices, t2, i33, n - 1, compareByMZInd);
            double x3 = chargeClusters[indices[i33]].FiducialIsotope.Ion.M_z;
            ListHelper.nth_element<int>(indices, t2, i33, n - 1, compareByMobilityInd);
            double y3 = chargeClusters[indices[i33]].FiducialIsotope.Ion.Mobility;

            // The slope runs through the outer-third medians. If the low and high thirds share the
            // same median m/z, it becomes infinite or NaN.
            slope = (y3 - y1) / (x3 - x1);
            double intercept1 = y1 - slope * x1;
            double intercept2 = y2 - slope * x2;

            intercept = (intercept1 + intercept1 + intercept2) / 3.0;
        }

        /// <summary>
        /// The distance of a charge cluster's fiducial ion from the line fitted by MedianFitToLine,
        /// in the units of the drift slopes: (mobility - intercept) / m/z - slope.
        /// </summary>
        Func<IsotopeString, double> DistanceFuncRt(double slope, double intercept)
        {
            return cc => (cc.FiducialIsotope.Ion.Mobility - intercept) / cc.FiducialIsotope.Ion.M_z - slope;
        }
        #endregion
    }
}
