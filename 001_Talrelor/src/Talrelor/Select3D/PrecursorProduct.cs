using System.Collections.Generic;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// A precursor with the products binned to it. Residual is the precursor's own remnant found
    /// among the elevated-energy ions.
    /// </summary>
    public class PrecursorProduct<T>
    {
        public T Precursor;
        public T Residual;
        public List<T> Products;
        public uint Counts;
        public bool ResidualIsTooIntense;
    }
}
