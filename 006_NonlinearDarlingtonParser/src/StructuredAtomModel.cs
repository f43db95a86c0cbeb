using System;
using System.Collections.Generic;
using System.Linq;
using Nonlinear.Darlington.Interfaces;

namespace Nonlinear.Darlington.Parser
{
    public class StructuredAtomModel : IStructuredAtomModel
    {
        public StructuredAtomModel(int index)
        {
            OriginalIndex = index;
            Bonds = new List<IStructuredBondModel>();
        }

        public int OriginalIndex { get; private set; }
        public double OriginalX { get; set; }
        public double OriginalY { get; set; }
        public double OriginalZ { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string Symbol { get; set; }
        public string Alias { get; set; }
        public int Charge { get; set; }
        public int Radical { get; set; }

        /// <summary>
        /// Difference from the element's mass number; for a symbol that is not an element it is
        /// the mass number itself.
        /// </summary>
        public int MassDifference { get; set; }

        public IList<IStructuredBondModel> Bonds { get; private set; }

        private Element Element
        {
            get { return Parser.Element.FromSymbol(Symbol); }
        }

        public bool IsElement
        {
            get { return Element != null; }
        }

        public int AtomicMassNumber
        {
            get { return IsElement ? Element.AtomicMassNumber : 0; }
        }

        /// <summary>
        /// The most abundant isotope's mass, or the mass of the isotope whose mass number the
        /// mass difference names (13C gives 13.0034).
        /// </summary>
        public double Mass
        {
            get
            {
                var element = Element;
                if (element == null)
                    return MassDifference;
                if (MassDifference == 0)
                    return element.MonoIsotopicMass;
                var massNumber = element.AtomicMassNumber + MassDifference;
                foreach (var isotope in element.Isotopes)
                {
                    if ((int)Math.Round(isotope.Mass) == massNumber)
                        return isotope.Mass;
                }
                return element.MonoIsotopicMass + MassDifference;
            }
        }

        /// <summary>
        /// Hydrogens that fill the element's usual valence, less the bond orders. A charge moves
        /// the valence electron count (N+ takes four, O- one, C+ three) and a radical takes one
        /// hydrogen (doublet) or two.
        /// </summary>
        public int ImplicitHydrogen
        {
            get
            {
                var element = Element;
                if (element == null || element.ImplicitHydrogenBalance == 0)
                    return 0;
                var balance = element.ImplicitHydrogenBalance;
                var electrons = (balance < 4 ? 8 - balance : balance) - Charge;
                var bondOrders = (int)Math.Ceiling(Bonds.Sum(b => BondOrder((int)b.Type)));
                var radical = Radical == 0 ? 0 : Radical == 2 ? 1 : 2;
                return Math.Max(0, Math.Min(electrons, 8 - electrons) - bondOrders - radical);
            }
        }

        private static double BondOrder(int type)
        {
            switch (type)
            {
                case 2:
                    return 2;
                case 3:
                    return 3;
                case 4:
                    return 1.5;
                default:
                    return 1;
            }
        }

        public void Shift(double x, double y)
        {
            X += x;
            Y += y;
        }
    }
}
