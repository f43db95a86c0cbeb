/*
 * Gives access to one scan of one function. Its scan statistics are read eagerly in the
 * constructor, while the mass, intensity and flag arrays are read through the function reader and
 * cached on first use. Drift time data, retention time, profile state and lock mass state come
 * from these two sources. Precursor m/z and transport RF query the extended scan statistics again
 * on each read.
 */
using System;
using System.Linq;
using DACSERVERLib;
using MassLynxRawSDK;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService {

	/// <summary>
	/// Data Access Server spectrum.
	/// </summary>
	public class DacServerSpectrum : IDataAccessSpectrum {
		private MassLynxRawSpectrum spectrum;
		private readonly DACScanStats scanStats;
		private readonly IRawFolder rawFolder;
		private readonly short functionNumber;
		private readonly int spectrumNumber;
		private readonly MassLynxFunctionReader reader;
		public DacServerSpectrum(IRawFolder rawFolder, MassLynxFunctionReader reader, short functionNumber, int spectrumNumber) {
			this.rawFolder = rawFolder;
			this.reader = reader;
			this.functionNumber = functionNumber;
			this.spectrumNumber = spectrumNumber;
			scanStats = new DACScanStats();
			// A nonzero status from the scan statistics query throws DacServerException, so a
			// spectrum object exists only once its statistics have loaded.
			HandleStatus(scanStats.GetScanStats(rawFolder.FullName, functionNumber, 0, spectrumNumber));
		}

		~DacServerSpectrum() { Dispose(false); }
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing) {
		}
		
		private MassLynxRawSpectrum Spectrum() {
			if (spectrum == null) {
				float[] mz, intensity;
				byte[] flags;
				reader.ReadScan(spectrumNumber, out mz, out intensity, out flags);
				// When the scan has no flags, a zero-filled array the length of the mass array is
				// used, so all three arrays stay the same length.
				if (flags.Length == 0) { flags = new byte[mz.Length]; }
				spectrum = new MassLynxRawSpectrum(mz, intensity, flags);
			}
			return spectrum;
		}
		private float[] Masses { get { return Spectrum().Masses; } }
		private float[] Intensities { get { return Spectrum().Intensities; } }
		private byte[] Flags { get { return Spectrum().Flags; } }

		public IDriftTimeData DriftTimeData {
			get {
				// This holds one saturation flag per peak, in the same order as Masses and
				// Intensities, and the array is rebuilt on every read.
				bool[] saturated = Flags.Select(x => ScanFlags.IsSaturated(x)).ToArray();
				return new DriftTimeData(Masses, Intensities, saturated);
			}
		}

		public double RetentionTimeInMinutes { get { return scanStats.RetnTime; } }

		public bool IsProfiled { get { return scanStats.Continuum > 0; } }

		public float PrecursorMz { get {
			DACExScanStats extendedScanStats = new DACExScanStats();
			extendedScanStats.GetExScanStats(rawFolder.FullName, functionNumber, 0, spectrumNumber);
			return extendedScanStats.SetMass;
		} }

		/// <summary>
		/// Gets either the precursor StepWave Rf value or 0 if the transport Rf wasn't found. Used in CCS.
		/// </summary>
		public short TransportRf { get {
			DACExScanStats extendedScanStats = new DACExScanStats();
			extendedScanStats.GetExScanStats(rawFolder.FullName, functionNumber, 0, spectrumNumber);
			return extendedScanStats.TransportRF;
		} }

		public bool RealTimeLockMassCalibrationAlreadyApplied {
			// This is true whenever the AccurateMass scan statistic is positive; DacServerFunction
			// asks it of scan 1 for the whole function.
			get { return scanStats.AccurateMass > 0; }
		}

		private static void HandleStatus(int status) {
			if (status != 0) throw new DacServerException(status);
		}
	}
}
