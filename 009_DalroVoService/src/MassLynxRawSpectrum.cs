namespace DalroVoService
{
	/// <summary>
	/// Holds the masses, intensities and flag values of a MassLynx Raw Spectrum
	/// </summary>
	public class MassLynxRawSpectrum
	{
		/// <summary>
		/// The arrays are stored as given, not copied.
		/// </summary>
		public MassLynxRawSpectrum(float[] masses, float[] intensities, byte[] flags)
		{
			this.Masses = masses;
			this.Intensities = intensities;
			this.Flags = flags;
		}

		public float[] Masses
		{
			get;
		}

		public float[] Intensities
		{
			get;
		}

		public byte[] Flags
		{
			get;
		}
	}
}
