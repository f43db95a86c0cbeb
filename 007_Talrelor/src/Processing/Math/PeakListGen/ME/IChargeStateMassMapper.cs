/*
 * Gives the lock mass charge states, a default one, and a correction for a charge state, m/z and
 * float retention time.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.Processing.Math.PeakListGen.ME
{
    public interface IChargeStateMassMapper
    {
        double LMCorrectionCrossCharge(int chargeState, double m_zDefaultLMCalibrated, float retentionTime);

        int DefaultLMChargeState();

        List<int> AvailableLockMassCharges();
    }
}
