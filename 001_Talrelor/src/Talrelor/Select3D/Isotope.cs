using Talrelor.Select3D;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// One isotope peak of a charge cluster; Number 0 is the monoisotope.
    /// </summary>
    public class Isotope
    {
        public uint Number;
        public double MHPlus;
        public int Z;
        /// <summary>
        /// The counts credited to this isotope, which may be clipped below the peak's own counts.
        /// </summary>
        public uint Counts;
        public bool IsCorrected;
        public PeakHolder Ph;
    }
}
