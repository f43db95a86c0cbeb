/*
 * Turns filtered raw mass peaks into AMRT records. Peaks are wrapped as ions ordered by retention
 * time and split into retention-time slices sorted by m/z. RawMatch then returns peptides whose
 * isotope strings are linked by charge, and Deplete is applied to them. When drift calibration is
 * requested, charge 2 and charge 1 standards fit median lines whose slopes and intercepts are
 * written into the shared parameters, and matching is redone from cleared match flags. Unmatched
 * ions may then become single-ion peptides, and each accepted peptide is summarised into an AMRT
 * with one charge cluster per isotope string and one wrapper per isotope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;
using Talrelor.Processing.Math.Models;
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Isotope3D
{
  internal partial class Deisotope3D
  {
    /// <summary>
    /// Consumes and empties rawPeaksIn. It overwrites _rtSortedIons, the _mzSortedIons slices and
    /// _maxRT, and, when calibrating, the per-charge slope and intercept parameters, so the second
    /// RawMatch sees the fitted bounds.
    /// </summary>
    public List<AMRT> FindAmrts(List<MassPeak> rawPeaksIn)
    {
      // Null or empty input returns an empty list before any instance state is touched.
      if (rawPeaksIn == null || rawPeaksIn.Count == 0)
      {
        return new List<AMRT>();
      }

      // Only peaks with no filter flags are kept, and each gets a symmetric match window around
      // its retention time, e.g. RT 20.0 with a delta of 0.5 gives 19.5 to 20.5.
      _rtSortedIons =
        rawPeaksIn
          .Where(peak => peak.filterFlags == 0)
          .Select(peak => new {peak, deltaRT = DeltaRetTimeMin((float) peak.RetentionTimeFWHM)})
          .OrderBy(a => a.peak.RetentionTime)
          .Select(a =>
                    new IonData(a.peak)
                    {
                      MinMatchTime = (float) a.peak.RetentionTime - a.deltaRT, MaxMatchTime = (float) a.peak.RetentionTime + a.deltaRT
                    }).ToList();

      // Each ion's counts are set from its response at its m/z before matching, so the counts
      // thresholds below read these values.
      _rtSortedIons.ForEach(ion => ion.Peak.Counts = IntensityInZ1Counts(ion.Response, ion.M_z));

      if (_rtSortedIons.Count > 0)
      {
        // The ceiling of the last retention time plus 0.001 sets the upper edge, e.g. 42.3 gives
        // 43, and an exact 60 gives 61, so the last ion lies strictly below the edge.
        _maxRT = (float) System.Math.Ceiling(_rtSortedIons[_rtSortedIons.Count - 1].RetTime + 0.001);
        var deltaRetTime = _maxRT / 10f;
        var firstIon = 0;
        var endRT = 0f;
        // Slices are _maxRT / 10 wide. Because ions are in RT order, each slice takes the next run
        // up to endRT, and firstIon advances by that run's length, so every ion falls in exactly
        // one slice.
        for (var i = 0; i < RtBins; i++)
        {
          endRT += deltaRetTime;
          _mzSortedIons[i] = _rtSortedIons.StartFromIndex(firstIon).TakeWhile(ion => ion.RetTime <= endRT).ToList();
          _mzSortedIons[i].Sort((x, y) => System.Math.Sign(x.M_z - y.M_z));
          firstIon += _mzSortedIons[i].Count();
        }
      }
      // The caller's list is emptied here; from now on the ions hold the peaks.
      rawPeaksIn.Clear();

      _reporter.LogOutputMessage(string.Format("Processing {0:N0} ions", _rtSortedIons.Count));

      // Calibration happens only for low-energy data with mobility when calcDriftSlope is set;
      // otherwise a single matching pass is made.
      var calibrate = _isLowEnergy && _params.calcDriftSlope && _params.hasMobility;
      var processStringCalibrate = "Calibrate Z1 Drift: ";
      var processStringNormal = "Process: ";
      _processString = calibrate ? processStringCalibrate : processStringNormal;
      // The first pass uses the slope parameters as they stand; _processString labels its
      // progress.
      var peptides = RawMatch();
      Deplete(peptides);

      if (calibrate)
      {
        CalculateNormalization(peptides, false);

        // Matched peptides are flattened into their isotope strings, and each string is flagged
        // when its fiducial ion has at least 100 counts.
        var good =
          peptides
            .Where(peptide => peptide.IsMatched)
            .SelectMany(peptide => peptide.IsotopeStrings(), (peptide, cc) => new {peptide, cc})
            .Select(a => new {a, hasGoodFid = a.cc.FiducialIsotope.Ion.Counts >= 100});

        // The mass defect is the distance of the scaled mass to the nearest whole number, e.g.
        // 1000.46 gives 0.46 and 999.98 gives 0.02.
        var a1 = good.Select(a => new {a, kendrickMass = a.a.cc.MHPlus * _params.massDefectFactor + _params.massDefectOffset});
        var a2 = a1.Select(a => new {a, massDefect = System.Math.Abs(a.kendrickMass - System.Math.Round(a.kendrickMass))});
        // A small defect gives an angle close to pi/2, because the denominator shrinks while the
        // mass term stays large.
        var a3 = a2.Select(a => new {a, defectAngle = System.Math.Atan((a.a.a.a.cc.MHPlus + _params.defectAngleMassOffset) / (1000.0 * a.massDefect))});

        // Charge 2 standards need more than three isotopes, a good fiducial, a defect below 0.070
        // and an angle outside the band between the two angle limits.
        var standardsZ2 = a3
          .Where(a => a.a.a.a.a.cc.NumIsotopes > 3)
          .Where(a => a.a.a.a.a.cc.ZNum == 2)
          .Where(a => a.a.a.a.hasGoodFid)
          .Where(a => a.a.massDefect < 0.070)
          .Where(a => a.defectAngle >= _params.minPosMassDefectAngle || a.defectAngle <= _params.maxNegMassDefectAngle)
          .Select(a => a.a.a.a.a.cc).ToList();

        var numZ2 = standardsZ2.Count;

        // With 200 or fewer standards nothing is fitted, the parameters stay unchanged and no
        // second pass runs.
        if (numZ2 > 200)
        {
          MedianFitToLine(standardsZ2, out var slopeZ2, out var interceptZ2);
          _reporter.LogOutputMessage(string.Format("Found {0} good z2.  Slope = {1} Intercept = {2}", numZ2, slopeZ2.ToString("F4"),
                                                   interceptZ2.ToString("F4")));

          // Residuals are sorted so the quartiles can be read by index, e.g. 400 standards take
          // indices 100 and 300.
          var residuals = standardsZ2.Select(a => new {a, res = DistanceFuncRt(slopeZ2, interceptZ2)(a)}).OrderBy(a => a.res).Select(a => a.res).ToList();
          var lowerQuartile = numZ2 / 4;
          var upperQuartile = 3 * numZ2 / 4;
          var residual25 = residuals[lowerQuartile];
          var residual75 = residuals[upperQuartile];
          var interquartileRange = residual75 - residual25;
          // Slopes within three interquartile ranges of the fit count as charge 2.
          var residualRange = 3.0 * interquartileRange;
          var maxZ2Slope = slopeZ2 + residualRange;

          var residualMedianRange = interquartileRange * 0.25;

          // These provisional bounds let charge 2 and charge 1 overlap by half an interquartile
          // range around maxZ2Slope. With an IQR of 0.04, the z2 maximum is slope + 0.13 and the
          // z1 minimum is slope + 0.11. They stand if the charge 1 fit fails.
          _params.InterceptZ[2] = (float) interceptZ2;
          _params.MaxSlopesZ[2] = (float) (maxZ2Slope + residualMedianRange);
          _params.MinSlopesZ[1] = (float) (maxZ2Slope - residualMedianRange);
          _params.MaxSlopesZ[1] = float.MaxValue;
          _params.InterceptZ[1] = 0;
          _params.MinSlopesZ[2] = 0;

          // Same filters as for charge 2, but charge 1 only, a fixed 300 offset in the angle, and
          // a distance from the charge 2 line that is strictly positive and at most ten charge 2
          // interquartile ranges.
          var standardsZ1 =
            peptides
              .Where(peptide => peptide.IsMatched)
              .SelectMany(peptide => peptide.IsotopeStrings(), (peptide, cc) => new {peptide, cc})
              .Select(a => new {a, distance = DistanceFuncRt(slopeZ2, interceptZ2)(a.cc)})
              .Select(a => new {a, hasGoodFid = a.a.cc.FiducialIsotope.Ion.Counts >= 100})
              .Select(a => new {a, kendrickMass = a.a.a.cc.MHPlus * _params.massDefectFactor + _params.massDefectOffset})
              .Select(a => new {a, massDefect = System.Math.Abs(a.kendrickMass - System.Math.Round(a.kendrickMass))})
              .Select(a => new {a, defectAngle = System.Math.Atan((a.a.a.a.a.cc.MHPlus + 300.0) / (1000.0 * a.massDefect))})
              .Where(a => a.a.a.a.a.a.cc.NumIsotopes > 3)
              .Where(a => a.a.a.a.a.a.cc.ZNum == 1)
              .Where(a => a.a.a.a.hasGoodFid)
              .Where(a => a.a.massDefect < 0.070)
              .Where(a => a.defectAngle >= _params.minPosMassDefectAngle || a.defectAngle <= _params.maxNegMassDefectAngle)
              .Where(a => a.a.a.a.a.distance > 0 && a.a.a.a.a.distance <= 10.0 * interquartileRange)
              .Select(a => a.a.a.a.a.a.cc).ToList();

          var numZ1 = standardsZ1.Count();

          // The charge 1 fit needs more than 200 standards; otherwise the provisional bounds above
          // are kept and no second pass runs.
          if (numZ1 > 200)
          {
            MedianFitToLine(standardsZ1, out var slopeZ1, out var interceptZ1);
            _reporter.LogOutputMessage(string.Format("Found {0} good z1.  Slope = {1} Intercept = {2}", numZ1, slopeZ1.ToString("F4"),
                                                     interceptZ1.ToString("F4")));

            var residualsZ1 = standardsZ1.Select(a => new {a, res = DistanceFuncRt(slopeZ1, interceptZ1)(a)}).OrderBy(a => a.res).Select(a => a.res).ToList();
            // Integer division again picks the quartile indices, e.g. 201 standards give indices
            // 50 and 150.
            var lowerQuartile1 = numZ1 / 4;
            var upperQuartile1 = 3 * numZ1 / 4;
            var lowerQuartileZ1 = residualsZ1[lowerQuartile1];
            var upperQuartileZ1 = residualsZ1[upperQuartile1];
            var interquartileRangeZ1 = upperQuartileZ1 - lowerQuartileZ1;
            var residualRange1 = 3.0 * interquartileRangeZ1;
            var minZ1Slope = slopeZ1 - residualRange1;
            var maxZ1Slope = slopeZ1 + residualRange1;

            // The charge 1 maximum is widened by a full interquartile range beyond its three-range
            // band.
            var residualMedianRange1 = interquartileRangeZ1 * 1.0;

            // When the ranges overlap, the charge 2 maximum is cut down to the charge 1 minimum.
            // When there is a gap, both become the midpoint, e.g. 0.30 and 0.34 give 0.32, and the
            // intercepts are averaged so the two ranges meet.
            if (maxZ2Slope >= minZ1Slope)
            {
              maxZ2Slope = minZ1Slope;
            }
            else
            {
              maxZ2Slope = minZ1Slope = (minZ1Slope + maxZ2Slope) / 2.0;
              interceptZ1 = interceptZ2 = (interceptZ1 + interceptZ2) / 2.0;
            }

            _params.InterceptZ[2] = (float) interceptZ2;
            _params.MaxSlopesZ[2] = (float) maxZ2Slope;
            _params.MinSlopesZ[1] = (float) minZ1Slope;
            _params.MaxSlopesZ[1] = (float) (maxZ1Slope + residualMedianRange1);
            _params.InterceptZ[1] = (float) interceptZ1;
            _params.MinSlopesZ[2] = 0;
            _reporter.LogOutputMessage(string.Format("Z1 Min Slope: {0} Max Slope: {1} Intercept: {2}", _params.MinSlopesZ[1].ToString("F4"),
                                                     _params.MaxSlopesZ[1].ToString("F4"), _params.InterceptZ[1].ToString("F4")));
            _reporter.LogOutputMessage(string.Format("Z2 Min Slope: {0} Max Slope: {1} Intercept: {2}", _params.MinSlopesZ[2].ToString("F4"),
                                                     _params.MaxSlopesZ[2].ToString("F4"), _params.InterceptZ[2].ToString("F4")));

            // Every ion's match flag is reset so the second pass starts from nothing matched; its
            // peptides replace those of the first pass.
            _rtSortedIons.ForEach(x => x.IsMatched = false);
            _processString = processStringNormal;
            peptides = RawMatch();
            Deplete(peptides);
          }
          else
          {
            _reporter.LogOutputMessage(string.Format("Found {0} good z1. Not enough AMRTs for z1 fit.", numZ1));
          }
        }
        else
        {
          _reporter.LogOutputMessage(string.Format("Found {0} good z2. Not enough AMRTs for z2 fit.", numZ2));
        }
      }

      // Leftover ions become one-ion peptides only when they will be reported or single ions are
      // allowed.
      if (_params.reportExcludedPeptides || _params.allowSingleIons)
      {
        var noMatches = _rtSortedIons.Where(ion => !ion.IsMatched);
        foreach (var ion in noMatches)
        {
          // Charges are tried from 1 upward; the break keeps only the lowest charge whose mass
          // defect is valid, so each ion yields at most one peptide.
          for (var z = 1; z <= 3; z++)
          {
            var fiducialIsotopeIndex = 0;
            if (ValidMassDefect(z, ion))
            {
              // The mass at isotope 0 selects the model pattern. It is then recomputed with the
              // model's fiducial index, so the ion is treated as that isotope.
              var mHPlus = MzToMHPlus(ion.M_z, z, 0);
              var pattern = _isotopeModel.GetIsotopePatternByMass(mHPlus);
              fiducialIsotopeIndex = pattern.ModelFiducialIonIsotope();
              mHPlus = MzToMHPlus(ion.M_z, z, fiducialIsotopeIndex);
              var isotope = new Peptide3Dv2.Isotope(null, ion, fiducialIsotopeIndex);
              // The single isotope serves as both first and fiducial isotope, and the peak width
              // is scaled by the charge.
              var newCharge = new IsotopeString(z)
              {
                FiducialIsotope = isotope,
                FirstIsotope = isotope,
                TopTwoIntensity = ion.Response,
                Mobility = ion.Mobility,
                MobilityFWHM = ion.MobilityFWHM,
                RetTime = ion.RetTime,
                MHPlus = mHPlus,
                ErrMHPlus = ion.ErrMz,
                ErrRetTime = ion.ErrRetTime,
                ErrMobility = ion.ErrMobility,
                ErrInten = ion.ErrIntensity,
                MassSigmaWidth = ion.MSPeakWidth * z,
                Fwhm = ion.Fwhm,
                ZNum = z
              };
              // Marked as matched so it passes the IsMatched filter below.
              var peptide = new Peptide
              {
                LowestCharge = newCharge,
                FiducialCharge = newCharge,
                MHPlus = mHPlus,
                NumIons = 1,
                State = Peptide.MatchState.Matched
              };
              peptides.Add(peptide);
              break;
            }
          }
        }
      }

      // Peptides from a single ion pass only when allowSingleIons is set, and every peptide must
      // reach minMHPlus.
      Predicate<Peptide> included = peptide => (_params.allowSingleIons || peptide.NumIons > 1) && peptide.MHPlus >= _params.minMHPlus;

      var picked =
        peptides
          .Where(peptide => peptide.IsMatched && included(peptide))
          .ToList();
      var amrts = new List<AMRT>(picked.Count);
      var amrtID = 0;
      var chargeClusterID = 0U;
      // From here only picked holds the peptides that are used.
      peptides.Clear();
      // Ordered by the fiducial string's retention time, then by its MH+; AMRT IDs follow this
      // order.
      picked.Sort((x, y) =>
                  {
                    var retTimeDiff = x.FiducialCharge.RetTime - y.FiducialCharge.RetTime;
                    if (retTimeDiff != 0f)
                    {
                      return System.Math.Sign(retTimeDiff);
                    }
                    var diff = x.FiducialCharge.MHPlus - y.FiducialCharge.MHPlus;
                    return System.Math.Sign(diff);
                  });

      for (var pIndex = 0; pIndex < picked.Count; pIndex++)
      {
        var peptide = picked[pIndex];
        // The slot is cleared so the list no longer refers to a peptide once it has been
        // processed.
        picked[pIndex] = null;
        var amrt = new AMRT();

        double totCounts = 0, totResponse = 0, massChargeTotIntensity = 0, totIntensityError = 0;
        var maxFwhm = float.MinValue;
        var peptideMHPlus = peptide.LowestCharge.MHPlus;
        var errorMHPlus = peptide.LowestCharge.ErrMHPlus;
        var errorMobility = peptide.LowestCharge.ErrMobility;
        var errorRT = peptide.LowestCharge.ErrRetTime;
        var maxIntensity = peptide.LowestCharge.TopTwoIntensity;

        // Walks the strings from the lowest charge. The most intense one supplies MH+ and the
        // errors, and because the test is strict a tie keeps the earlier string.
        for (var charge = peptide.LowestCharge; charge != null; charge = charge.NextCharge)
        {
          if (charge.TopTwoIntensity > maxIntensity)
          {
            maxIntensity = charge.TopTwoIntensity;
            peptideMHPlus = charge.MHPlus;
            errorMHPlus = charge.ErrMHPlus;
            errorMobility = charge.ErrMobility;
            errorRT = charge.ErrRetTime;
          }

          double stringCounts = 0, stringResponse = 0, intensityError = 0;
          // Counts are converted per isotope using the string's charge, and maxFwhm is taken over
          // every isotope of every charge.
          for (var isotope = charge.FirstIsotope; isotope != null; isotope = isotope.NextIsotope)
          {
            var intenCorrected = ResponseToCounts(isotope.Ion.Response, isotope.Ion.M_z, charge.ZNum);
            stringCounts += intenCorrected;
            stringResponse += isotope.Ion.Response;
            intensityError += isotope.Ion.ErrIntensity;
            if (isotope.Ion.Fwhm > maxFwhm)
            {
              maxFwhm = isotope.Ion.Fwhm;
            }
          }
          // The string's intensity error is replaced by the sum of its isotopes' raw errors.
          charge.ErrInten = (float) intensityError;
          totCounts += stringCounts;
          totResponse += stringResponse;
          massChargeTotIntensity += stringCounts * charge.ZNum;
          totIntensityError += intensityError;
        }
        // This is a counts-weighted mean charge: charge 2 with 300 counts and charge 3 with 100
        // gives (600 + 300) / 400 = 2.25. Zero total counts give NaN.
        var averageCharge = (float) (massChargeTotIntensity / totCounts);

        // Retention time and peak-edge times come from the fiducial string's fiducial ion, while
        // the mass comes from the most intense string.
        var fid = peptide.FiducialCharge;
        amrt.retTime = fid.RetTime;
        amrt.fwhm = maxFwhm;
        var fidIsotope = fid.FiducialIsotope;
        amrt.infDownRT = fidIsotope.Ion.InfDownRT;
        amrt.infUpRT = fidIsotope.Ion.InfUpRT;
        amrt.liftOffRT = fidIsotope.Ion.LiftOffRT;
        amrt.touchDownRT = fidIsotope.Ion.TouchDownRT;
        amrt.averageCharge = averageCharge;

        amrt.MHPlus = peptideMHPlus;
        amrt.intensity = (float) totResponse;
        amrt.counts = (float) totCounts;
        amrt.sigmaAMU = fid.MassSigmaWidth;

        // The errors come from the most intense string, but they are corrected with the fiducial
        // string's charge.
        var errorMH = CorrectError(errorMHPlus, peptide.FiducialCharge.ZNum);
        var errorRetTime = (float) CorrectError(errorRT, peptide.FiducialCharge.ZNum);
        var errorIntensity = (float) CorrectError(totIntensityError, peptide.FiducialCharge.ZNum);
        var good = included(peptide);
        var errMobility = 0.0;

        if (_params.hasMobility)
        {
          errMobility = CorrectError(errorMobility, peptide.FiducialCharge.ZNum);
        }
        // Peptides that pass the inclusion rule get IDs counting up from 1; any other peptide gets
        // -1.
        var myAMRTID = -1;

        if (good)
        {
          myAMRTID = ++amrtID;
        }

        amrt.amrtID = myAMRTID;
        amrt.isGood = good;

        amrt.errorMHPlus = errorMH;
        amrt.errorRetTime = errorRetTime;
        amrt.errorIntensity = errorIntensity;
        // The counts error reuses the corrected intensity error.
        amrt.errorCounts = errorIntensity;
        amrt.chargeMostIntenseIon = peptide.FiducialCharge.ZNum;
        amrt.mobilityMostIntenseIon = (float) peptide.FiducialCharge.Mobility;
        amrt.mobilityFWHM = peptide.FiducialCharge.MobilityFWHM;
        amrt.errorMobilityMostIntenseIon = (float) errMobility;

        amrt.chargeClusters = new List<ChargeCluster>();
        foreach (var charge in peptide.IsotopeStrings())
        {
          var chargeCluster = new ChargeCluster();
          chargeCluster.charge = charge.ZNum;
          // The cluster ID counter runs across all AMRTs of this call, starting at 1.
          chargeCluster.chargeClusterID = ++chargeClusterID;
          errorMH = CorrectError(charge.ErrMHPlus, charge.ZNum);
          errorRetTime = (float) CorrectError(charge.ErrRetTime, charge.ZNum);
          // Without mobility, errMobility keeps the 0.0 it started with.
          if (_params.hasMobility)
          {
            errMobility = CorrectError(charge.ErrMobility, charge.ZNum);
          }

          chargeCluster.errorMHPlus = errorMH;
          chargeCluster.errorRetTime = errorRetTime;
          chargeCluster.liftOffRT = charge.FiducialIsotope.Ion.LiftOffRT;
          chargeCluster.infUpRT = charge.FiducialIsotope.Ion.InfUpRT;
          chargeCluster.infDownRT = charge.FiducialIsotope.Ion.InfDownRT;
          chargeCluster.touchDownRT = charge.FiducialIsotope.Ion.TouchDownRT;
          chargeCluster.fwhm = charge.Fwhm;
          chargeCluster.Mobility = charge.Mobility;
          chargeCluster.MobilityFWHM = charge.MobilityFWHM;
          chargeCluster.MHPlus = charge.MHPlus;
          chargeCluster.sigmaAMU = charge.MassSigmaWidth;
          chargeCluster.retTime = charge.RetTime;
          chargeCluster.errorMobility = errMobility;
          chargeCluster.isotopes = new List<IsotopeWrapper>();
          amrt.chargeClusters.Add(chargeCluster);

          var intensity = 0f;
          var counts = 0f;
          var intensityErrorSum = 0f;
          foreach (var isotope in charge.Isotopes())
          {
            var intenRaw = isotope.Ion.Response;
            intensity += intenRaw;
            intensityErrorSum += isotope.Ion.ErrIntensity;
            var intenCorrected = ResponseToCounts(isotope.Ion.Response, isotope.Ion.M_z, charge.ZNum);
            counts += intenCorrected;
            errorMH = CorrectError(isotope.Ion.ErrMz, charge.ZNum);
            errorRetTime = (float) CorrectError(isotope.Ion.ErrRetTime, charge.ZNum);
            errorIntensity = (float) CorrectError(isotope.Ion.ErrIntensity, charge.ZNum);
            if (_params.hasMobility)
            {
              errMobility = (float) CorrectError(isotope.Ion.ErrMobility, charge.ZNum);
            }

            var isotopeWrapper = new IsotopeWrapper()
            {
              isotopeID = isotope.Ion.Peak.MassPeakID,
              isotopeNumber = isotope.IsotopeIndex,
              charge = charge.ZNum,
              intenCorrected = intenCorrected,
              peakProperties = isotope.Ion.Peak
            };
            // The corrected per-isotope errors are written onto the peak properties, and Counts is
            // replaced by the charge-aware conversion.
            isotopeWrapper.peakProperties.MassSD = errorMH;
            isotopeWrapper.peakProperties.RetentionTimeSD = errorRetTime;
            isotopeWrapper.peakProperties.Counts = intenCorrected;
            isotopeWrapper.peakProperties.CountsSD = errorIntensity;
            isotopeWrapper.peakProperties.IntensitySD = errorIntensity;
            isotopeWrapper.peakProperties.DriftTimeSD = errMobility;

            chargeCluster.isotopes.Add(isotopeWrapper);
          }

          chargeCluster.intensity = intensity;
          chargeCluster.counts = counts;
          // The cluster's intensity error is corrected from the sum of its isotopes' raw errors.
          errorIntensity = (float) CorrectError(intensityErrorSum, charge.ZNum);
          chargeCluster.errorIntensity = errorIntensity;
          chargeCluster.errorCounts = errorIntensity;
        }
        amrts.Add(amrt);
      }
      // AMRTs come back in the retention-time-then-mass order of picked.
      return amrts;
    }
  }
}
