/*
 * Reads full MS scans from one function and applies a lock mass m/z calibration that depends on
 * retention time. Each CurrentScan call packs the current spectrum into BinnedScanData. Every
 * drift bin's masses pass through the calibration function for the current retention time. The
 * polarity is fixed at construction.
 */
using System;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;

namespace DalroVoService
{
    public class TalrelorMSFunction : TalrelorFunction
    {
        readonly ILockMassCorrection lockMassCorrection;
        readonly Polarity polarity;

        public TalrelorMSFunction(IDataAccessFunction functionInfo, ILockMassCorrection lockMassCorrection,
                                IDeadTimeInstrumentScanInformation instrumentInformation, IPolarityParser polarity)
            : this(functionInfo, lockMassCorrection, instrumentInformation, polarity.FunctionPolarity(functionInfo.FunctionNumber))
        {
        }

        public TalrelorMSFunction(IDataAccessFunction functionInfo, ILockMassCorrection lockMassCorrection,
            IDeadTimeInstrumentScanInformation instrumentInformation, Polarity polarity)
            : base(functionInfo, instrumentInformation)
        {
            // If the function reports real-time lock mass calibration as already applied, the
            // supplied corrector is replaced by NoLockMassCorrection, so the masses are not
            // corrected a second time.
            this.lockMassCorrection = functionInfo.RealTimeLockMassCalibrationAlreadyApplied
                                          ? new NoLockMassCorrection()
                                          : lockMassCorrection;
            this.polarity = polarity;
        }

        public override BinnedScanData CurrentScan(int scanNumber)
        {
            return ReadCurrentSpectrum(scanNumber);
        }

        BinnedScanData ReadCurrentSpectrum(int scanNumber)
        {
            return new BinnedScanData
                {
                    DriftTimeData = CalibratedSpectraData(),
                    ScanNumber = scanNumber,
                    RetentionTime = CurrentRetentionTime,
                    SpectrumScanDataType = CurrentSpectrumScanDataType,
                    Polarity = polarity,
                    PrecursorMz = Double.NaN,
		    TransportRf = CurrentSpectrum.TransportRf
                };
        }

        IDriftTimeData CalibratedSpectraData()
        {
        	var driftTimeData = CurrentSpectrum.DriftTimeData;
	        var mzCalibrationMap = LockMassCorrection.MzCalibrationFunction(CurrentRetentionTime);
            return driftTimeData.CalibrateMassValues(mzCalibrationMap);
        }

        /// <summary>
        /// Exposed to subclasses so the precursor m/z can be calibrated with the same corrector as
        /// the fragment masses.
        /// </summary>
        protected ILockMassCorrection LockMassCorrection
        {
            get { return lockMassCorrection; }
        }
    }
}
