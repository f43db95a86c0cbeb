using System.Linq;

namespace Talrelor.IADBs
{
	/// <summary>
	/// Peak data within one tolerance
	/// </summary>
	public class IonData
	{
		/// <summary>
		/// MassOrig and MassCal both start as the peak m/z. MassCal changes only if calibration
		/// sets it later.
		/// </summary>
		public IonData(Talrelor.Schema.Peak peak)
		{
			Response = peak.response;
			MassOrig = peak.m_z;
			MassCal = peak.m_z;
			// MassFWHM takes sigmaAmu unchanged. Unlike AmrtData, no sigma-to-FWHM factor is
			// applied here.
			MassFWHM = peak.sigmaAmu;
			RetT = peak.retTime;
			// Drift values are narrowed from double to float, so some precision is lost.
			Mobility = (float)peak.drift;
			MobilitySD = (float)peak.errDrift;
			MobilityFWHM = (float)peak.driftFwhm;
			Fwhm = peak.fwhm;
		}

		/// <summary>
		/// Gets or sets calibrated peak centroided ion mass (Da)
		/// </summary>
		public double MassCal { get; set; }
		/// <summary>
		/// Gets or sets original peak centroided ion mass (Da)
		/// </summary>
		public double MassOrig { get; set; }
		/// <summary>
		/// Gets or sets standard deviation ion mass (Da)
		/// </summary>
		public double MassFWHM { get; set; }
		/// <summary>
		/// Gets or sets peak centroided ion retention time (minutes)
		/// </summary>
		public float RetT { get; set; }
		/// <summary>
		/// Gets ion response
		/// </summary>
		public float Response { get; private set; }
		/// <summary>
		/// Gets or sets ion counts from 3D
		/// </summary>
		public uint Counts { get; set; }
		/// <summary>
		/// Gets peak width
		/// </summary>
		public float Fwhm { get; private set; }
		/// <summary>
		/// Gets or sets peak centroided ion drift time (milliseconds)
		/// </summary>
		public float Mobility { get; set; }
		/// <summary>
		/// Gets or sets mobility FWHM
		/// </summary>
		public float MobilityFWHM { get; set; }
		/// <summary>
		/// Gets or sets peak standard deviation for drift time (milliseconds) 
		/// </summary>
		public float MobilitySD { get; set; }
	}
}
