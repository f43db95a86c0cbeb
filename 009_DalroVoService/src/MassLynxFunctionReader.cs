/*
 * Reads one function's scans through a MassLynxRawScanReader, taking 1-based function and spectrum
 * numbers and passing them on 0-based. Flags are read for as long as the reader allows. The first
 * MassLynxException with code 50 switches this instance to a flagless read, returning an empty
 * flags array for that call and every later one, while any other code is rethrown.
 */
using SyreVik;
using WcfRawDataReaderService;
using MassLynxRawSDK;

namespace DalroVoService
{
	public class MassLynxFunctionReader
	{
		private readonly MassLynxRawScanReader reader;
		private readonly int functionNumber;
		private bool tryToReadFlags;
		private const int dataDoesNotSupportScanFlagsErrorCode = 50;

		public MassLynxFunctionReader(MassLynxRawScanReader reader, int functionNumber)
		{
			this.functionNumber = functionNumber;
			this.reader = reader;
			this.tryToReadFlags = true;
		}

		public void ReadScan(int spectrumNumber, out float[] masses, out float[] intensities, out byte[] flags)
		{
			if (this.tryToReadFlags)
			{
				try
				{
					this.reader.ReadScan(this.functionNumber - 1, spectrumNumber - 1, out masses, out intensities, out flags);
				}
				catch (MassLynxException massLynxEx)
				{
					if (massLynxEx.code == dataDoesNotSupportScanFlagsErrorCode)
					{
						this.tryToReadFlags = false;
					}
					else
					{
						throw;
					}

					this.reader.ReadScan(this.functionNumber - 1, spectrumNumber - 1, out masses, out intensities);
					flags = new byte[] { };
				}
			}
			else
			{
				this.reader.ReadScan(this.functionNumber - 1, spectrumNumber - 1, out masses, out intensities);
				flags = new byte[] { };
			}
		}
	}
}
