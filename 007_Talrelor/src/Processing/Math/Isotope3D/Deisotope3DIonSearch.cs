/*
 * Finds unmatched ions near a target m/z in an array of retention-time bins, where each bin's list
 * is sorted by m/z. Both methods turn a retention-time window into a range of bin indices,
 * binary-search each bin for the lower m/z bound and scan upward until past the upper bound. Ions
 * that pass the retention-time and mobility filters are yielded lazily, so IsMatched is read at
 * the moment each ion is reached. SearchIonsByIsotope searches the shared _mzSortedIons at an
 * isotope-shifted m/z with a ppm tolerance, and in low-energy cross-charge mode replaces the
 * mobility window with per-charge drift-slope limits.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;

namespace Talrelor.Processing.Math.Isotope3D
{
    internal partial class Deisotope3D
    {
        delegate double ConvertMass(double mass, int charge, int isotope);

        private IEnumerable<IonData> SearchIons(List<IonData>[] mzSortedIons, double mzTarget, float retTime, float fwhm, double curMobility, double curDriftFWHM)
        {
            int peakNum = mzSortedIons.Length;
            // Bin index is time divided by this width: with _maxRT 60 and 600 bins, each bin spans
            // 0.1, so retTime 10 with rrtMin 0.5 scans bins 95 to 105.
            float chromatogramResolution = _maxRT / peakNum;
            float dMin_target = retTime - fwhm;
            float dMax_target = retTime + fwhm;
            var rrtMin = 5 * _params.chroFWHMInMin;
            var iMin_target = (int)((retTime - rrtMin) / chromatogramResolution);
            if (iMin_target < 0) iMin_target = 0;
            // Clamping keeps both indices inside the array when the window runs past either end of
            // the run.
            if (iMin_target > peakNum - 1) iMin_target = peakNum - 1;
            var iMax_target = (int)((retTime + rrtMin) / chromatogramResolution);
            if (iMax_target > peakNum - 1) iMax_target = peakNum - 1;

            var haveMobility = _params.hasMobility;
            var mobilityMin = 0.0;
            double mobilityMax = _params.mobilityChannels;
            if (haveMobility)
            {
                mobilityMin = curMobility - curDriftFWHM;
                mobilityMax = curMobility + curDriftFWHM;
            }

            // The m/z window is plus or minus the peak width that _peakWidthMapper reports at the
            // target m/z.
            var dmz = _peakWidthMapper.GetFWHM(mzTarget);
            var minM_target = mzTarget - dmz;
            var maxM_target = mzTarget + dmz;
            for (var pn = iMin_target; pn <= iMax_target; pn++)
            {
                var countIon = mzSortedIons[pn].Count;
                int indexM_target = BinarySearchIonDataMz(mzSortedIons[pn], 0, countIon, minM_target);

                // Because each bin is sorted by m/z, the scan can stop at the first ion above the
                // upper bound.
                for (int i = indexM_target; i < countIon; i++)
                {
                    var ionData = mzSortedIons[pn][i];
                    if (ionData.M_z > maxM_target) break;

                    if (ionData.IsMatched) continue;

                    var isOverlappedByRT = (ionData.LiftOffRT <= retTime && retTime <= ionData.TouchDownRT);
                    var isFitRT = (dMin_target <= ionData.RetTime && ionData.RetTime <= dMax_target);

                    // An ion is kept if its lift-off to touch-down span covers retTime or its apex
                    // lies within plus or minus fwhm of it.
                    if (!isOverlappedByRT && !isFitRT) continue;

                    if (haveMobility)
                    {
                        if (ionData.Mobility < mobilityMin || ionData.Mobility > mobilityMax) continue;
                    }

                    yield return ionData;
                }
            }
        }

        private IEnumerable<IonData> SearchIonsByIsotope(double m_z, float retTime, float curFWHM, double curMobility, double curDriftFWHM, bool bCrossCharge, int zNum, int isotope)
        {
            // Both the apex tolerance and the bin-window half-width pass through DeltaRetTimeMin
            // before use.
            curFWHM = DeltaRetTimeMin(curFWHM);

            float dMin_target = retTime - curFWHM;
            float dMax_target = retTime + curFWHM;
            var rrtMin = DeltaRetTimeMin(5 * _params.chroFWHMInMin);
            var peakNum = _mzSortedIons.Length;
            var chromatogramResolution = _maxRT / peakNum;
            var iMin_target = (int)((retTime - rrtMin) / chromatogramResolution);
            if (iMin_target < 0) iMin_target = 0;
            if (iMin_target > peakNum - 1) iMin_target = peakNum - 1;
            var iMax_target = (int)((retTime + rrtMin) / chromatogramResolution);
            if (iMax_target > peakNum - 1) iMax_target = peakNum - 1;

            // The tolerance scales with m/z: at m/z 500 and 10 ppm it is 0.005.
            double deltaTh = m_z * PpmThreshold() / 1000000;
            // The mobility window is skipped only in low-energy cross-charge searches, which use
            // the drift-slope test below.
            var haveMobility = _params.hasMobility && (!_isLowEnergy || !bCrossCharge);
            var isCrossChargeForMS2Peaks = bCrossCharge && _params.hasMobility && _isLowEnergy;
            double mobilityMin = 0.0;
            double mobilityMax = _params.mobilityChannels;
            if (haveMobility)
            {
                var driftMin = DeltaMobility(curMobility, curDriftFWHM);
                mobilityMin = curMobility - driftMin;
                mobilityMax = curMobility + driftMin;
            }

            if (bCrossCharge)
            {
                deltaTh = m_z * PpmThresholdCrossCharge() / 1000000; ;
            }
            // Charges without their own MaxSlopesZ entry fall back to the last entry when there is
            // more than one, otherwise to no upper limit.
            float defaultMaxSlopeZ = float.MaxValue; 
            if (_params.MaxSlopesZ.Count > 1)
            {
                defaultMaxSlopeZ = _params.MaxSlopesZ[_params.MaxSlopesZ.Count - 1];
            }


            //Self isotope cluster
            var minM_target = m_z + isotope * Constants.C13_MINUS_C12_MASS_AMU / zNum - deltaTh;
            // Isotope spacing is divided by charge: isotope 2 at charge 2 shifts the target by one
            // C13 minus C12 mass difference.
            var maxM_target = m_z + isotope * Constants.C13_MINUS_C12_MASS_AMU / zNum + deltaTh;
            for (var pn = iMin_target; pn <= iMax_target; pn++)
            {
                var countIon = _mzSortedIons[pn].Count;
                var indexM_target = BinarySearchIonDataMz(_mzSortedIons[pn], 0, countIon, minM_target);

                for (var i = indexM_target; i < countIon; ++i)
                {
                    var ionData = _mzSortedIons[pn][i];
                    if (ionData.M_z > maxM_target) break;
                    if (ionData.IsMatched) continue;
                    // Unlike SearchIons, the span test uses the ion's MinMatchTime and
                    // MaxMatchTime.
                    var isOverlappedByRT = (ionData.RetTime >= dMin_target && ionData.RetTime <= dMax_target) ||
                            (retTime >= ionData.MinMatchTime && retTime <= ionData.MaxMatchTime);
                    if (!isOverlappedByRT) continue;

                    if (haveMobility)
                    {
                        if (ionData.Mobility < mobilityMin || ionData.Mobility > mobilityMax) continue;
                    }
                    
                    if (isCrossChargeForMS2Peaks)
                    {
                        double intercept = 0;
                        // intercept for this charge
                        if (zNum < _params.InterceptZ.Count)
                        {
                            intercept = _params.InterceptZ[zNum];
                        }
                        // Slope is drift time minus the charge's intercept, per unit mass, and is
                        // compared with that charge's bounds.
                        var driftTime1 = (ionData.Peak.DriftTime - intercept) / ionData.Peak.Mass;
                        if (zNum < _params.MinSlopesZ.Count && driftTime1 < _params.MinSlopesZ[zNum]) continue;
                         var maxSlopeZ = defaultMaxSlopeZ;
                        if (zNum < _params.MaxSlopesZ.Count)
                        {
                            maxSlopeZ = _params.MaxSlopesZ[zNum];
                        }
                        if (driftTime1 > maxSlopeZ)
                        {
                            // A slope above the maximum is retried with drift time increased by
                            // 200. The ion is kept only if that slope falls within both bounds for
                            // this charge.
                            var driftTime2 = (ionData.Peak.DriftTime + 200 - intercept) / ionData.Peak.Mass;
                            if (zNum >= _params.MinSlopesZ.Count || zNum >= _params.MaxSlopesZ.Count || driftTime2 < _params.MinSlopesZ[zNum] || driftTime2 > _params.MaxSlopesZ[zNum])
                            {
                                continue;
                            }
                        }
                    }

                    yield return ionData;
                }
            }
        }
    } 
}
