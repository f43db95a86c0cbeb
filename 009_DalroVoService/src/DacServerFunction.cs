/*
 * Wraps one numbered function of a raw data folder. On construction it loads that function's info
 * through the data access server and wraps the run's shared scan reader in a per-function reader.
 * The type is derived by matching substrings of the reported type text, and the raw folder decides
 * whether an MS function is a lock mass one. Spectra are built on demand from the folder, the
 * function reader and the function number.
 */
using System;
using DACSERVERLib;
using MassLynxRawSDK;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService {

	/// <summary>
	/// Data Access Server function.
	/// </summary>
	public class DacServerFunction : IDataAccessFunction, IDisposable {
		private readonly IRawFolder rawFolder;
		public short FunctionNumber { get; private set; }
		private readonly DACFunctionInfo functionInfo = new DACFunctionInfo();
		private readonly MassLynxFunctionReader reader;

		public DacServerFunction(IRawFolder rawFolder, MassLynxRawScanReader reader, short functionNumber) {
			this.rawFolder = rawFolder;
			this.reader = new MassLynxFunctionReader(reader, functionNumber);
			FunctionNumber = functionNumber;
			// The function info is read once here, and FunctionType and ScanCount later read this
			// cached copy.
			functionInfo.GetFunctionInfo(rawFolder.FullName, functionNumber);
		}

		~DacServerFunction() { Dispose(false); }
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing) {
		}
		
		public FunctionType FunctionType {
			get {
				string upper = functionInfo.FunctionType.ToUpperInvariant();
				// This test runs before the plain MS test because type text such as "MSMS" also
				// contains "MS"; text containing "DAUGHTER" maps to Msms as well.
				if (upper.Contains("MSMS") || upper.Contains("DAUGHTER")) {
					// Aquity reports functions as 'MS2' and 'MS'
					return FunctionType.Msms;
				}
				if (upper.Contains("MS")) {
					if (rawFolder.IsLockMassFunciton(FunctionNumber)) {
						return FunctionType.LockMass;
					}
					return FunctionType.Ms;
				}
				// This branch is reached only when the text has no "MS", so these functions come
				// back as Ms without the lock mass check.
				if (upper.Contains("SCAN") || upper.Contains("SURVEY") || upper.Contains("MALDI TOF")) {
					// A QTof Premier reports all functions as 'Scan'.
					// A Synapt reports MS functions as 'MALDI TOF'.
					return FunctionType.Ms;
				}
				return FunctionType.Unknown;
			}
		}
		public int ScanCount { get { return functionInfo.NumScans; } }
		
		public IDataAccessSpectrum Spectrum(int spectrumNumber) {
			return CreateDacServerSpectrum(spectrumNumber);
		}

		public IDataAccessFunction DacServerReader { get { return this; } }

		public bool RealTimeLockMassCalibrationAlreadyApplied {
			// Only scan 1 is checked; with zero scans the result is false and no spectrum is
			// built.
			get { return ScanCount > 0 && CreateDacServerSpectrum(1).RealTimeLockMassCalibrationAlreadyApplied; }
		}
		
		private DacServerSpectrum CreateDacServerSpectrum(int spectrumNumber) {
			return new DacServerSpectrum(rawFolder, reader, FunctionNumber, spectrumNumber);
		}
	}
}
