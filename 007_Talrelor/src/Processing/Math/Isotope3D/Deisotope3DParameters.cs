/*
 * Groups tunable settings for three-dimensional deisotoping as public mutable fields with default
 * values and no methods, so callers construct an instance and overwrite whichever fields they
 * need. Only the two bin fractions are derived, and they are computed once from the scale
 * constants during construction.
 */
using System;
using Talrelor.IADBs;

namespace Talrelor.Processing.Math.Isotope3D
{
   internal class Deisotope3DParameters
   {
      public float chroFWHMInMin = 0;
      private static Generator<float> to;
      public const float FWHM_CHR_BIN_SCALE = 7;
      public const float FWHM_DR_BIN_SCALE = 2;
      public float lowerC13_C12RatioFactor = 3;
      public float upperC13_C12RatioFactor = 3;
      public float cutoffInten = 0;
      public bool reportExcludedPeptides = true;
      public bool allowSingleIons = false;
      public double minMHPlus = 0;
      public float minIntensity = 0;
      public bool isADC = false;
      public bool adcInResponseUnits = true;
      public int adcIntenCalZ = 0;
      public double adcIntenCalMZ = 0;
      public float adcAveIonIntensity = 0;
      public float adcIonOffset = 0;
      public bool hasMobility = false;
      public bool isNegIonMode = false;
      public float mobilityFWHMStart = 5;
      public float mobilityFWHMEnd = 10;
      public int mobilityChannels = 200;
      public bool calcDriftSlope = false;
      public bool useMassDefectFilter = false;
      public int maxCPUs = -1;
      public float amrtChFWHMFraction = 0.5f;
      public float clusMzFwhmFraction = 0.5f;
      public float amrtMzFwhmFraction = 1.5f;
      public float clusDrFwhmFraction = 0.5f;
      /// <summary>
      /// Float division gives 1/7, about 0.1429, of the chromatographic FWHM per bin; the scale is
      /// a compile-time constant, so only reassigning this field changes the value.
      /// </summary>
      public float binFractionChrFWHM = 1.0f / FWHM_CHR_BIN_SCALE;
      /// <summary>
      /// Likewise, 1/2 gives 0.5 of the drift FWHM per bin.
      /// </summary>
      public float binFractionDrFWHM = 1.0f / FWHM_DR_BIN_SCALE;
      public bool useLeMaxCharge = true;
      #region mass defect
      public double massDefectFactor = 0.99952;
      public double massDefectOffset = -0.027;
      /// <summary>
      /// Starts with four entries, with index 0 holding 0.0 and index 3 holding 0.25.
      /// </summary>
      public AutoGrowList<double> maxMassDefectPerZ = new AutoGrowList<double> { 0.0, 0.175, 0.21, 0.25 }; //above specific z
      public double minPosMassDefectAngle = 1.42; //generic
      public double hardMinPosDefectAngle = 1.000; //generic
      public double maxNegMassDefectAngle = -1.35; //generic
      public double hardMaxNegDefectAngle = -1.00; //generic
      public double defectAngleMassOffset = 300.0; //generic
      public AutoGrowList<float> InterceptZ = new AutoGrowList<float>();
      public AutoGrowList<float> MinSlopesZ = new AutoGrowList<float>();
      /// <summary>
      /// Unlike the two lists above, this one is given a generator that returns float.MaxValue on
      /// each call.
      /// </summary>
      public AutoGrowList<float> MaxSlopesZ = new AutoGrowList<float>(new Talrelor.IADBs.Generator<float>(()=>{return float.MaxValue;}));
      #endregion

      public float minDeltaMobility = 1; // minimum difference
   }
}
