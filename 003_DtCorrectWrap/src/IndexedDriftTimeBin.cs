/*
 * Holds one drift time bin as three parallel arrays: m/z axis indexes, intensities and flags, read
 * through matching properties.
 */
using System;
using DtCorrectWrap;

namespace DtCorrectWrap
{
    /// <summary>
    /// Stores uncalibrated drift time data
    /// </summary>
    internal class IndexedDriftTimeBin : IIndexedDriftTimeBin
    {
        /// <summary>
        /// The arrays are stored as given, without copying or any check that their lengths match,
        /// so later changes to them by the caller show through the properties.
        /// </summary>
        public IndexedDriftTimeBin(int[] mzAxisIndexes, float[] intensities, int[] flags)
        {
            this.mzAxisIndexes = mzAxisIndexes;
            this.intensities = intensities;
            this.flags = flags;
        }

        private int[] mzAxisIndexes;
        private float[] intensities;
        private int[] flags;

        #region IIndexedDriftTimeBin Members

        public int[] MzAxisIndexes
        {
            get
            {
                return mzAxisIndexes;
            }
        }

        public float[] Intensities
        {
            get
            {
                return intensities;
            }
        }

        public int[] Flags
        {
            get
            {
                return flags;
            }
        }

        #endregion
    }
}
