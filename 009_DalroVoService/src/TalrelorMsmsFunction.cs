/*
 * Reads MS/MS scans and merges consecutive spectra that share a precursor m/z into one aggregate
 * scan. The overridden ReadNext collects such a run through the base reader and advances the scan
 * number by the run's length. It wraps the run in an AggregateMsmsDataAccessSpectrum with the
 * precursor calibration, and an empty run ends reading with null. CurrentScan then adds a
 * precursor m/z calibrated by the same lock mass corrector as the fragment masses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nonlinear.RawDataReader;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;

namespace DalroVoService
{
    public class TalrelorMsmsFunction : TalrelorMSFunction
    {
        readonly ICalibratePrecursors precursorMzCalibration;

        public TalrelorMsmsFunction(IDataAccessFunction functionInfo, ILockMassCorrection lockMassCorrection,
                                  IDeadTimeInstrumentScanInformation instrumentInformation, IPolarityParser polarity,
                                  ICalibratePrecursors precursorMzCalibration)
            : base(functionInfo, lockMassCorrection, instrumentInformation, polarity)
        {
            this.precursorMzCalibration = precursorMzCalibration;
        }

        public override BinnedScanData CurrentScan(int scanNumber)
        {
            var scanData = base.CurrentScan(scanNumber);
            scanData.PrecursorMz = CurrentPrecursorMz;
            return scanData;
        }
		protected override IDataAccessSpectrum ReadNext(ref int scanNumber)
		{
			var spectraForOnePrecursor = FindSpectraForSamePrecursor(scanNumber).ToList();
			// The caller's scan number moves on by the number of merged spectra; for example,
			// three spectra with precursor 500.25 move it by 3.
			scanNumber += spectraForOnePrecursor.Count;
			return spectraForOnePrecursor.Count > 0 ? new AggregateMsmsDataAccessSpectrum(spectraForOnePrecursor, precursorMzCalibration) : null;
		}

        IEnumerable<IDataAccessSpectrum> FindSpectraForSamePrecursor(int scanNumber)
        {
            var spectrum = base.ReadNext(ref scanNumber);
        	var precursorMz = spectrum == null ? Double.NaN : spectrum.PrecursorMz;
            // Two precursors match only when they differ by less than float.Epsilon, which in
            // effect means exact equality.
            while (spectrum != null && Math.Abs(spectrum.PrecursorMz - precursorMz) < float.Epsilon)
            {
                yield return spectrum;
                spectrum = base.ReadNext(ref scanNumber);
            }
        }

        float CurrentPrecursorMz
        {
            get
            {
                var precursorMzConverter = LockMassCorrection.MzCalibrationFunction(CurrentRetentionTime);
                return precursorMzConverter(CurrentSpectrum.PrecursorMz);
            }
        }  
	}
}
