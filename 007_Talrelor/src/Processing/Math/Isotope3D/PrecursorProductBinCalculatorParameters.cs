using System;
using Talrelor.Processing.Math.Isotope3D.Peptide3Dv2;

namespace Talrelor.Processing.Math.Isotope3D
{
    internal class PrecursorProductBinCalculatorParameters
    {
        public float binningThreshold;
        /// <summary>
        /// A bin covers 1/7 of the chromatographic FWHM, matching FWHM_CHR_BIN_SCALE.
        /// </summary>
        public float binFractionChrFWHM = 1f / FWHM_CHR_BIN_SCALE;
        /// <summary>
        /// A bin covers half of the drift FWHM, matching FWHM_DR_BIN_SCALE.
        /// </summary>
        public float binFractionDrFWHM = 1f / FWHM_DR_BIN_SCALE;
        public float chroFWHMInMin;
        public bool hasMobility;
        public bool binByCharge;
        public float minDeltaMobility = 1.5f;
        /// <summary>
        /// -1 here and in maxCPUs is a value that sets no limit.
        /// </summary>
        public float maxPrecProductRatio = -1f;
        public float mobilityFWHMStart = 5f;
        public float mobilityFWHMEnd = 10f;
        public int mobilityChannels = 200;
        public int maxCPUs = -1;
        public bool filterStrongAnchors = true;
        public bool correctDriftMassOffset = true;
        public bool rdifFilterEnable = false;
        public string rdifParameterFile = string.Empty;
        //these are not base upon character count but rather upon FWHM in whatever unit the precurosr mass is in.
        //they are used as a division between tweak and split. A neighbor within the FWHM will be tweaked. One closer than
        //the lower value will not participate in a tweak, and one farther than the higher value will will not 
        //participate in a split
        public const float FWHM_CHR_BIN_SCALE = 7f;
        /// <summary>
        /// Used in the same way as the chromatographic scale, but over the drift dimension.
        /// </summary>
        public const float FWHM_DR_BIN_SCALE = 2f;
    }
}
