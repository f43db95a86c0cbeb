/*
 * Builds a Pair from two values, so the type arguments are inferred from the values instead of
 * written out.
 */
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Util fucntion for Pair class
    /// </summary>
    public static class PairUtil
    {
        public static Pair<T1, T2> MakePair<T1, T2>(T1 first, T2 second)
        {
            return new Pair<T1, T2>()
            {
                First = first,
                Second = second
            };
        }
    }
}
