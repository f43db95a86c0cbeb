/*
 * Opens a raw data folder as a run. The constructor creates one scan reader for the folder; every
 * function object returned by Function shares it, and Dispose(true) releases it. The function
 * count and experiment text are queried from the data access server again on each property read.
 */
using System;
using DACSERVERLib;
using MassLynxRawSDK;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService {
	/// <summary>
	/// Data Access Server run.
	/// </summary>
	public class DacServerRun : IDataAccessRun, IDisposable {
		private readonly IRawFolder rawFolder;
		private readonly MassLynxRawScanReader reader;

		public DacServerRun(IRawFolder rawFolder) {
			this.rawFolder = rawFolder;
			reader = new MassLynxRawScanReader(rawFolder.FullName);
		}

		~DacServerRun() { Dispose(false); }
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				reader.Dispose();
			}
		}

		public int NumberOfFunctions {
			get {
				DACFunctionInfo functionInfo = new DACFunctionInfo();
				try { return functionInfo.GetNumFunctions(rawFolder.FullName); }
				catch (ArgumentException) {
					// An ArgumentException from the function count query is rethrown as an
					// InvalidOperationException with a fixed message and no inner exception.
					throw new InvalidOperationException("D56AB83A-A221-44E4-863C-B50D3DD019C2: MassLynx probably isn't installed.");
				}
			}
		}
		public string ExperimentText {
			get {
				DACExperimentInfo experimentInfo = new DACExperimentInfo();
				experimentInfo.GetExperimentInfo(rawFolder.FullName);
				return experimentInfo.ExperimentText;
			}
		}
		
		public IDataAccessFunction Function(short functionNumber, ConversionDetailsSource conversionDetails) {
			return new DacServerFunction(rawFolder, reader, functionNumber);
		}
	}
}
