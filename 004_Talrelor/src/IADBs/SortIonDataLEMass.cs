using System.Collections.Generic;

namespace Talrelor.IADBs
{
	/// <summary>
	/// Compare two objects to determine the less than relationship for mass
	/// </summary>
	public class SortIonDataLEMass : IComparer<AmrtData>
	{
		/// <summary>
		/// Equal masses give 0. A NaN mass also gives 0, because every comparison with NaN is
		/// false.
		/// </summary>
		public int Compare(AmrtData x, AmrtData y)
		{
			if (x.MassCal < y.MassCal)
				return -1;
			else if (x.MassCal > y.MassCal)
				return 1;
			else
				return 0;
		}
	}

}
