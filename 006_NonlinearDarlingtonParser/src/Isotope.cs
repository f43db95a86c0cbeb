/*
 * Stores one isotope's mass, relative abundance and extra neutron count as an immutable value.
 * Rescaling returns a new value instead of changing the struct. Equality and hashing compare all
 * three fields exactly, so two isotopes match only when their doubles are bit-for-bit equal.
 */
using System;
using System.Diagnostics;

namespace Nonlinear.Darlington.Parser
{
	[DebuggerDisplay("{Mass}, {Abundance}")]
	public struct Isotope : IEquatable<Isotope>
	{
		private readonly double mass;
		private readonly double abundance;

		private readonly int extraNeutronCount;

		public Isotope(double mass, double abundance, int extraNeutronCount)
		{
			this.mass = mass;
			this.abundance = abundance;
			this.extraNeutronCount = extraNeutronCount;
		}

		/// <summary>
		/// Multiplies abundance by factor and keeps mass and neutron count, e.g. abundance 25 with
		/// factor 4 gives 100.
		/// </summary>
		public Isotope NormalizeAbundace(double factor)
		{
			return new Isotope(Mass, Abundance * factor, ExtraNeutronCount);
		}

		public double Mass
		{
			get { return mass; }
		}

		public double Abundance
		{
			get { return abundance; }
		}

		public int ExtraNeutronCount
		{
			get { return extraNeutronCount; }
		}

		/// <summary>
		/// Exact double comparison, so abundances that differ only by rounding count as unequal.
		/// </summary>
		public bool Equals(Isotope other)
		{
			return mass.Equals(other.mass) && abundance.Equals(other.abundance) && extraNeutronCount == other.extraNeutronCount;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is Isotope && Equals((Isotope) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Combines the three field hashes with the multiplier 397 so that equal isotopes
				// hash equally.
				var hashCode = mass.GetHashCode();
				hashCode = (hashCode*397) ^ abundance.GetHashCode();
				hashCode = (hashCode*397) ^ extraNeutronCount;
				return hashCode;
			}
		}

		public static bool operator ==(Isotope left, Isotope right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Isotope left, Isotope right)
		{
			return !left.Equals(right);
		}
	}
}
