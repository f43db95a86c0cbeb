/*
 * Holds m/z, intensity and saturation triples in a list kept in ascending m/z order, and exposes
 * them as pairs or as separate value sequences. Every peak, whether it comes from the array
 * constructor or a direct call, is placed by AddPeak's insertion, so callers need not pre-sort.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WcfRawDataReaderService;

namespace DalroVoService
{
	public class MzIntensityData
	{
		private readonly List<MzIntensityPair> data;
		
		public MzIntensityData(int peaksCount)
		{
			this.data = new List<MzIntensityPair>(peaksCount);
		}

		/// <summary>
		/// All three arrays must be the same length; a mismatch throws InvalidOperationException
		/// before any peak is stored.
		/// </summary>
		public MzIntensityData(float[] masses, float[] intensities, bool[] saturated)
		{
			if (masses.Length != intensities.Length)
            {
				throw new InvalidOperationException("Must have the same number of masses and intensities");
            }
			if (masses.Length != saturated.Length)
            {
				throw new InvalidOperationException("Must have the same number of masses and saturated flags");
            }

			this.data = new List<MzIntensityPair>(masses.Length);
			for (var index = 0; index < masses.Length; index++)
			{
				this.AddPeak(new MzIntensityPair(masses[index], intensities[index], saturated[index]));
			}
		}

		public void AddPeak(MzIntensityPair peak)
		{
			// Appending when the new m/z exceeds the last one keeps already-sorted input at one
			// comparison per peak.
			if (this.data.Count == 0 || peak.Mz > this.data[this.data.Count-1].Mz)
			{
				this.data.Add(peak);	// fast path
				return;
			}

			// Scans back past every entry with a larger m/z, so a peak equal to an existing one
			// goes after it: adding 3 to [1, 3, 5] inserts at index 2.
			var insertIndex = this.data.Count;
			while ((insertIndex > 0) && (peak.Mz < this.data[insertIndex - 1].Mz))
			{
				insertIndex--;
			}

			this.data.Insert(insertIndex, peak);
		}

		public IEnumerable<MzIntensityPair> Pairs
		{
			get { return this.data; }
		}

		public IEnumerable<float> Masses
		{
			get { return this.data.Select(p => p.Mz); }
		}

		public IEnumerable<float> Intensities
		{
			get { return this.data.Select(p => p.Intensity); }
		}

		public IEnumerable<bool> Saturated
		{
			get { return this.data.Select(p => p.Saturated); }
		}

		public int PeakCount
		{
			get { return this.data.Count; }
		}

		/// <summary>
		/// Reads the first and last entries, so it needs at least one peak.
		/// </summary>
		public Range<float> MzRange
		{
			get { return new Range<float>(this.data[0].Mz, this.data[this.data.Count - 1].Mz); }
		}

		public MzIntensityPair GetPeakAt(int index)
		{
			return this.data[index];
		}
	}

	[DebuggerDisplay("{Mz}:{Intensity}")]
	public struct MzIntensityPair
	{
		private readonly float mz;
		private readonly float intensity;
		private readonly bool saturated;

		public MzIntensityPair(float mz, float intensity, bool saturated)
		{
			this.mz = mz;
			this.intensity = intensity;
			this.saturated = saturated;
		}
		
		public float Mz
		{
			get { return this.mz; }
		}

		public float Intensity
		{
			get { return this.intensity; }
		}
		
		public bool Saturated
		{
			get { return this.saturated; }
		}
	}
}
