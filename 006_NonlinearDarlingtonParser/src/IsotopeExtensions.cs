/*
 * Rescales isotope abundances so the most abundant one equals a given base peak value, either on a
 * copy or in place.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nonlinear.Darlington.Parser
{
	public static class IsotopeExtensions
	{
		public static List<Isotope> Normalize(this IEnumerable<Isotope> isotopes, double basePeakAbundance)
		{
			var returnThis = isotopes.ToList();
			returnThis.NormalizeInPlace(basePeakAbundance);
			return returnThis;
		}

		public static void NormalizeInPlace(this IList<Isotope> isotopeList, double basePeakAbundance)
		{
			// Example: abundances 50 and 25 with base 100 give factor 2, so 100 and 50. An empty
			// list makes Max throw InvalidOperationException.
			double factor = basePeakAbundance / isotopeList.Max(i => i.Abundance);
			for (int i = 0; i < isotopeList.Count; ++i)
				isotopeList[i] = isotopeList[i].NormalizeAbundace(factor);
		}
	}
}
