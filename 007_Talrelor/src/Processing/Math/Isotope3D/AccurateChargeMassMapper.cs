/*
 * Converts lock-mass calibrated m/z values between charge states using calibrators read once at
 * construction: the last applied calibrator is kept apart, and the others are indexed by their
 * charge. LMCorrectionCrossCharge undoes the applied correction and applies the calibrator for the
 * requested charge. The other methods report which charges have calibrators.
 */
using System;
using System.Collections.Generic;
using Talrelor.IADBs;
using Talrelor.Processing.Math.PeakListGen.ME;

namespace Talrelor.Processing.Math.Isotope3D
{
	internal class AccurateChargeMassMapper : IChargeStateMassMapper
	{
		public AccurateChargeMassMapper(IApexReader reader)
		{
			_calsToApply = new AutoGrowList<Calibrator>(2, new Talrelor.IADBs.Generator<Calibrator>(() => null));
			foreach (Calibrator cal in reader.Calibrators)
			{
				if (cal.isApplied)
				{
					// If several calibrators are marked applied, the last one seen wins.
					_appliedCal = cal;
				}
				else
				{
					// A later calibrator with the same charge replaces an earlier one.
					_calsToApply[cal.charge] = cal;
				}
			}
		}
		
		public double LMCorrectionCrossCharge(int chargeState, double m_zDefaultLMCalibrated, float retentionTime)
		{
			double result = m_zDefaultLMCalibrated;

			// time for cross-charge modification
			if (_calsToApply.Count > chargeState)
			{
				Calibrator candidate = _calsToApply[chargeState];
				if (candidate != null)
				{
					if (_appliedCal != null)
					{
						// When the requested charge is the applied one, the input is already
						// calibrated and is returned unchanged.
						if (_appliedCal.charge != chargeState)
						{
							// need to remove _appliedCal and apply
							double prelim = _appliedCal.RemoveLMCal(m_zDefaultLMCalibrated, retentionTime);
							result = candidate.ApplyLMCal(prelim, retentionTime);
						}
					}
					else
					{
						// With no applied calibrator, the candidate itself undoes the default
						// calibration first.
						double prelim = candidate.RemoveCal(m_zDefaultLMCalibrated);
						result = candidate.ApplyLMCal(prelim, retentionTime);
					}
				}
			}
			return result;

		}
		
		public int DefaultLMChargeState()
		{
			if (_appliedCal != null)
			{
				return _appliedCal.charge;
			}
			return -1;
		}
		
		public List<int> AvailableLockMassCharges()
		{
			List<int> result = new List<int>();

			// add the default charge state (the one already calibrated) first
			if (_appliedCal != null)
			{
				result.Add(_appliedCal.charge);
			}

			// look through list and add
			foreach (Calibrator cal in _calsToApply)
			{
				if (cal != null)
				{
					// The applied charge can appear twice if that charge also has an unapplied
					// calibrator.
					result.Add(cal.charge);
				}
			}

			return result;
		}

		private Calibrator _appliedCal;
		private AutoGrowList<Calibrator> _calsToApply;
	}

}
