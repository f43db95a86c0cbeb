using System.Collections.Generic;

namespace Talrelor.Select3D
{
    /// <summary>
    /// Holds a peakholder and a bool as to whether it's been matched or not.
    /// </summary>
    internal class MatchedPeakHolder
    {
        public bool IsMatched;
        public PeakHolder Ph;

        /// <summary>
        /// This is the constructor.  It sets IsMatched to false.
        /// </summary>
        public MatchedPeakHolder(PeakHolder ph)
        {
            IsMatched = false;
            Ph = ph;
        }

        /// <summary>
        /// Orders by m/z ascending; equal m/z compares as zero, so List.Sort may leave ties in any
        /// order.
        /// </summary>
        public static IComparer<MatchedPeakHolder> SortByMassAscending()
        {
            return new SortByMassAscendingHelper();
        }

        private class SortByMassAscendingHelper : IComparer<MatchedPeakHolder>
        {
            public int Compare(MatchedPeakHolder x, MatchedPeakHolder y)
            {
                // x, y and their peak holders must be non-null, or this throws.
                if (x.Ph.Peak.m_z > y.Ph.Peak.m_z)
                {
                    return 1;
                }
                if (x.Ph.Peak.m_z < y.Ph.Peak.m_z)
                {
                    return -1;
                }
                // x == y
                return 0;
            }
        }
    }
}
