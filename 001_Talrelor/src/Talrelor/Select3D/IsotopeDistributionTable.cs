/*
 * Looks up a stored fractional distribution for an integer MH+ value, which falls into a bucket of
 * five consecutive values counted from the minimum.
 */
namespace Talrelor.Select3D
{
    using System;

    // Table used to convert to from elemental composition to spectrum
    public partial class IsotopeDistributionTable
    {
        private readonly double[][] _fractionalDistByMhplus;

        public double[] DistributionByMhplus(int mhplus)
        {
            if (mhplus < MinMHPlus || mhplus > MaxMHPlus)
            {
                throw new ArgumentOutOfRangeException(@"mhplus", string.Format("value must be between {0} and {1}, inclusive", MinMHPlus, MaxMHPlus));
            }

            // Integer division makes five neighbouring values share one row: 57 gives (57-45)/5 =
            // 2, the same row as 55 through 59.
            int d = (mhplus - MinMHPlus) / ModuloMhplus;
            return _fractionalDistByMhplus[d];
        }

        public const int MinMHPlus = 45;
        public const int MaxMHPlus = 7500;
        public const int ModuloMhplus = 5;
    }
}
