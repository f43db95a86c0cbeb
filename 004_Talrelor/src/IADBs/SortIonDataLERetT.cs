using System.Collections.Generic;

namespace Talrelor.IADBs
{
	/// <summary>
	/// Compare two objects to determine the less than relationship for retention time
	/// </summary>
	public class SortIonDataLERetT : IComparer<AmrtData>
	{
		/// <summary>
		/// Equal retention times give 0. A NaN RetT also gives 0, which makes ordering unstable for
		/// such entries.
		/// </summary>
		public int Compare(AmrtData x, AmrtData y)
		{
			if (x.RetT < y.RetT)
				return -1;
			if (x.RetT > y.RetT)
				return 1;
			return 0;
		}
	}

}
