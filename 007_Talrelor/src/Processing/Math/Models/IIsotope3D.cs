/*
 * Declares the steps that turn MassPeak lists into AMRT lists and then group them. Every method
 * takes an IStatusReporter first, and all but CorrectLockMass take a configurationXml string. The
 * outputs chain by type: FindAmrts returns the AMRT list type that FindHeAmrts accepts as leAmrts.
 */
using System;
using System.Collections.Generic;
using Talrelor.Processing.Math.PeakListGen.ME;
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Models
{
    public interface IIsotope3D
    {
        List<AMRT> FindAmrts(IStatusReporter reporter, bool isLowEnergy, List<MassPeak> peaks,
            IPeakWidthMapper peakWidthMapper, IIsotopeModel isotopeModel, double chroFWHMInMin, string configurationXml);

        List<AMRT> FindHeAmrts(IStatusReporter reporter, List<MassPeak> peaks, List<AMRT> leAmrts,
            IPeakWidthMapper peakWidthMapper, IIsotopeModel isotopeModel, double chroFWHMInMin, string configurationXml);

        void CorrectLockMass(IStatusReporter reporter, List<AMRT> precursors, List<AMRT> products,
            IChargeStateMassMapper accurateChargeMassMapper);

        double[] AdjustChargeOffsets(IStatusReporter reporter, IChargeStateMassMapper accurateChargeMassMapper,
            List<AMRT> precursors, List<AMRT> products, string configurationXml);
        
        /// <summary>
        /// Besides the PrecursorProducts bins, it hands back binFractionFWHM and driftLowHighOffset
        /// through out parameters.
        /// </summary>
        List<PrecursorProducts> BinAmrts(IStatusReporter reporter, List<AMRT> precursors, List<AMRT> products,
            double binningThreshold, IPeakWidthMapper peakWidthMapper, double chroFWHMInMin, string configurationXml,
            out double binFractionFWHM, out double driftLowHighOffset);

        List<AmrtChargeClusterProducts> BinChargeClusters(IStatusReporter reporter, List<AMRT> precursors,
            List<AMRT> products, double binningThreshold, IPeakWidthMapper peakWidthMapper, double chroFWHMInMin,
            string configurationXml, out double binFractionFWHM, out double driftLowHighOffset);

        /// <summary>
        /// Accepts the list type BinChargeClusters returns and yields the same PrecursorProducts
        /// list type as BinAmrts, so both binning routes end in one shape.
        /// </summary>
        List<PrecursorProducts> CollapseCCBins(IStatusReporter reporter,
            List<AmrtChargeClusterProducts> ccProducts, double binningThreshold,
            IPeakWidthMapper peakWidthMapper, double chroFWHMInMin, string configurationXml);
    }
}
