using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
	/// <summary>
	/// Ion data for a particular charge cluster and 
	/// tolerance interval
	/// </summary>
	public class ChargeCluster
	{
		/// <summary>
		/// Gets or sets retention time in minutes
		/// </summary>
		public float RetentionTime { get; set; }
		/// <summary>
		/// Gets or sets full-width-half-max in sec.
		/// </summary>
		public float Fwhm { get; set; }
		/// <summary>
		/// Gets or sets charge value
		/// </summary>
		public int Z { get; set; }
		/// <summary>
		/// Gets or sets drift time in milliseconds
		/// </summary>
		public double Drift { get; set; }
		/// <summary>
		/// Gets or sets drift time FWHM in milliseconds
		/// </summary>
		public double DriftFWHM { get; set; }
		/// <summary>
		/// Gets or sets ion response
		/// </summary>
		public float Response { get; set; }
		/// <summary>
		/// Gets or sets peak counts
		/// </summary>
		public float Counts { get; set; }
		/// <summary>
		/// Gets or sets corrected peak counts using quantitation tolerance values from Talrelor.Schema.Quantitation
		/// Array size = 2 x number of baselines.
		/// Counts[0] = x*sigma + baseline
		/// Counts[1] = x*sigma - baseline
		/// </summary>
		public float[] CorrectedCounts { get; set; }

		/// <summary>
		/// Gets or sets the ions of this cluster
		/// </summary>
		public List<IonData> Ions { get; set; } // list of ions for this tolerance value

	}


}
