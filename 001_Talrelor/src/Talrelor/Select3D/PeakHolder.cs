using System.Collections.Generic;
using Talrelor.Schema;

namespace Talrelor.Select3D
{
    /// <summary>
    /// A peak read from the input file, with the state that screening and matching give it.
    /// </summary>
    public class PeakHolder
    {
        public Peak Peak;
        public PeakEx PeakEx;
        /// <summary>
        /// The peak ID as read from the input file.
        /// </summary>
        public int ApexId;
        public bool Exclude;
        public bool IsLeaky;
        public bool IsMassMatched;
        public int Z;
        /// <summary>
        /// A field, so that parallel matching can count through Interlocked.
        /// </summary>
        public int NumMatches;
        public uint Counts;

        /// <summary>
        /// Orders by m/z ascending.
        /// </summary>
        public static IComparer<PeakHolder> SortByMassAscending()
        {
            return new SortByMassAscendingHelper();
        }

        private class SortByMassAscendingHelper : IComparer<PeakHolder>
        {
            public int Compare(PeakHolder x, PeakHolder y)
            {
                return x.Peak.m_z.CompareTo(y.Peak.m_z);
            }
        }
    }
}
