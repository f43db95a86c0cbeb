/*
 * Defines two mass units, Da and kDa, each with an abbreviation and a scale of 1 or 1000, and
 * finds a unit by its abbreviation.
 */
using System.Linq;

namespace SyreVik
{
    public class MassUnit
    {
        public static MassUnit Dalton = new MassUnit("Da", 1);
        public static MassUnit KiloDalton = new MassUnit("kDa", 1000);

        /// <summary>
        /// Static fields initialise in textual order, so this array must stay below Dalton and
        /// KiloDalton or it would hold nulls.
        /// </summary>
        private static readonly MassUnit[] allUnits = new [] { Dalton, KiloDalton };

        private MassUnit(string abbreviation, int numberPerDalton)
        {
            Abbreviation = abbreviation;
            NumberPerDalton = numberPerDalton;
        }

        public string Abbreviation { get; private set; }

        public int NumberPerDalton { get; private set; }
        
        public static MassUnit Lookup(string abbreviation)
        {
            // Matching is exact and case-sensitive. "kda" or an unknown abbreviation returns null.
            return allUnits.FirstOrDefault(x => x.Abbreviation == abbreviation);
        }
    }
}
