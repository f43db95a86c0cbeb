/*
 * Sorts parallel peak arrays by mass while keeping each peak's values together. It bundles the
 * values into one struct per peak, orders by Mass and splits the result back out. The ref
 * parameters receive newly built arrays rather than being sorted in place.
 */
namespace DalroVoService
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class PeakDataSorter
	{
		private struct MsPeakValues
		{
			public float Mass;
			public float Intensity;
			public bool Saturated;
			public float LowerArea;
			public float HigherArea;
		}

		private struct MsmsPeakValues
		{
			public float Mass;
			public double Intensity;
		}

		public static void SortMsPeakData(ref float[] masses, ref float[] intensities, ref bool[] saturated, ref float[] lowerAreas, ref float[] higherAreas)
		{
			// Every array must match the masses length; otherwise ArgumentException is thrown
			// before any array is replaced.
			if (masses.Length != intensities.Length || masses.Length != lowerAreas.Length || masses.Length != higherAreas.Length || masses.Length != saturated.Length)
			{
				throw new ArgumentException("Collections of peak data do not match in length");
			}

			var peaks = new List<MsPeakValues>();
			for (var i = 0; i < masses.Length; i++)
			{
				peaks.Add(new MsPeakValues { Mass = masses[i], Intensity = intensities[i], Saturated = saturated[i], LowerArea = lowerAreas[i], HigherArea = higherAreas[i] });
			}
			
			// OrderBy is stable, so peaks with equal mass keep their original relative order.
			peaks = peaks.OrderBy(p => p.Mass).ToList();
			masses = peaks.Select(p => p.Mass).ToArray();
			intensities = peaks.Select(p => p.Intensity).ToArray();
			saturated = peaks.Select(p => p.Saturated).ToArray();
			lowerAreas = peaks.Select(p => p.LowerArea).ToArray();
			higherAreas = peaks.Select(p => p.HigherArea).ToArray();
		}

		/// <summary>
		/// Same approach for the MS/MS case, where only float masses and double intensities travel
		/// together.
		/// </summary>
		public static void SortMsmsPeakData(ref float[] masses, ref double[] intensities)
		{
			if (masses.Length != intensities.Length)
			{
				throw new ArgumentException("Collections of peak data do not match in length");
			}

			var peaks = new List<MsmsPeakValues>();
			for (var i = 0; i < masses.Length; i++)
			{
				peaks.Add(new MsmsPeakValues
				          	{
				          		Mass = masses[i],
				          		Intensity = intensities[i]
				          	});
			}

			peaks = peaks.OrderBy(p => p.Mass).ToList();
			masses = peaks.Select(p => p.Mass).ToArray();
			intensities = peaks.Select(p => p.Intensity).ToArray();
		}
	}
}
