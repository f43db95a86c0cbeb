using System.Collections.Generic;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Range look-ups on ion lists sorted by mass or by retention time.
    /// </summary>
    public static class IonDataExtensions
    {
        /// <summary>
        /// First index in [start, end) whose MassCal is not below searchMass, or end when there is
        /// none. The range must be sorted by MassCal.
        /// </summary>
        public static int BinarySearchMass(this AmrtData[] data, int start, int end, double searchMass)
        {
            int lo = start;
            int hi = end;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (data[mid].MassCal < searchMass)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            return lo;
        }

        /// <summary>
        /// Ions of a mass-sorted array whose MassCal lies in [massLow, massHigh].
        /// </summary>
        public static IEnumerable<AmrtData> GetMassMatched(this AmrtData[] data, double massLow, double massHigh)
        {
            for (int i = data.BinarySearchMass(0, data.Length, massLow); i < data.Length && data[i].MassCal <= massHigh; i++)
            {
                yield return data[i];
            }
        }

        /// <summary>
        /// Ions of a mass-sorted array within ppmTolerance of mass.
        /// </summary>
        public static IEnumerable<AmrtData> GetMassMatched(this AmrtData[] data, double mass, float ppmTolerance)
        {
            double window = mass * ppmTolerance / 1000000.0;
            return data.GetMassMatched(mass - window, mass + window);
        }

        /// <summary>
        /// Ions of a list sorted by RetT whose RetT lies in [lowRT, highRT].
        /// </summary>
        public static IEnumerable<AmrtData> GetRTMatch(this List<AmrtData> data, float lowRT, float highRT)
        {
            int lo = 0;
            int hi = data.Count;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (data[mid].RetT < lowRT)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            for (int i = lo; i < data.Count && data[i].RetT <= highRT; i++)
            {
                yield return data[i];
            }
        }

        /// <summary>
        /// The items of [start, end).
        /// </summary>
        public static IEnumerable<T> Range<T>(this List<T> data, int start, int end)
        {
            for (int i = start; i < end && i < data.Count; i++)
            {
                yield return data[i];
            }
        }
    }
}
