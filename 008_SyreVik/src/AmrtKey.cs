using System;

namespace SyreVik
{
    /// <summary>
    /// Identifies an AMRT row by its ID and whether it is a precursor; equal keys have equal ID and
    /// flag.
    /// </summary>
    public struct AmrtKey : IEquatable<AmrtKey>
    {
        public AmrtKey(int amrtID, bool isPrecursor)
        {
            AmrtID = amrtID;
            IsPrecursor = isPrecursor;
        }

        public int AmrtID { get; }
        public bool IsPrecursor { get; }

        public bool Equals(AmrtKey other)
        {
            return AmrtID == other.AmrtID && IsPrecursor == other.IsPrecursor;
        }

        public override bool Equals(object obj)
        {
            return obj is AmrtKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return AmrtID * 2 + (IsPrecursor ? 1 : 0);
        }
    }
}
