/*
 * Builds isotope distributions for peptide sequences. A static list of five element compositions
 * is built once and passed to the ChemIsotopeModel base constructor of every instance.
 * CreateIsotopeModel turns a sequence into summed element counts through the amino acid table. It
 * passes those counts to the inherited CalculateIsotopes and then scales the returned frequencies
 * so that the first peak is 1.
 */
using System.Collections.Generic;

namespace Talrelor.Processing.Math.Isotope3D
{
    public class PeptideIsotopeModel : ChemIsotopeModel
    {
        /// <summary>
        /// Shared by all instances and filled once by the static constructor, which runs before any
        /// instance constructor hands the list to the base class.
        /// </summary>
        private static List<ChemIsotopeModel.ElementComposition> _compositions;

        static PeptideIsotopeModel()
        {
            _compositions = new List<ChemIsotopeModel.ElementComposition>
                {
                    new ChemIsotopeModel.ElementComposition
                    {
                        Element = ElementDB.CElement.Carbon,
                        AveAmrtMassPer = 23.130179660000000,
                        FixedCount = 0,
                    },
                    new ChemIsotopeModel.ElementComposition
                    {
                        Element = ElementDB.CElement.Nitrogen,
                        AveAmrtMassPer = 80.62539708,
                        FixedCount = 0,
                    },
                    new ChemIsotopeModel.ElementComposition
                    {
                        Element = ElementDB.CElement.Sulfur,
                        AveAmrtMassPer = 719.6894591,
                        FixedCount = 0,
                    },
                    new ChemIsotopeModel.ElementComposition
                    {
                        Element = ElementDB.CElement.Oxygen,
                        AveAmrtMassPer = 66.541727380,
                        FixedCount = 0,
                    },
                    new ChemIsotopeModel.ElementComposition
                     {
                         Element = ElementDB.CElement.Hydrogen,
                         AveAmrtMassPer = 13.28137089,
                         FixedCount = 0
                     }
                };
        }

        private AminoAcidDB _aaDB = new AminoAcidDB();

        public PeptideIsotopeModel()
            : base(_compositions, .000001)
        {
        }

        /// <summary>
        /// Converts a peptide sequence to its elemental composition
        /// </summary>
        /// <param name="sequence"> peptide sequence </param>
        /// <param name="elementCounts"> element counts keyed by element: carbon, nitrogen, sulfur, oxygen, hydrogen</param>
        private void SequenceToComposition(string sequence, out Dictionary<ElementDB.CElement, int> elementCounts)
        {
            // A new dictionary is made on each call, so no state is shared between sequences; an
            // empty sequence yields zero for all five elements.
            elementCounts = new Dictionary<ElementDB.CElement, int>();
            int carbonCount = 0;
            int nitrogenCount = 0;
            int oxygenCount = 0;
            int sulferCount = 0;
            int hydrogenCount = 0;
            int length = sequence.Length;

            foreach (char ch in sequence)
            {
                // Counts accumulate per residue, so "GG" gives twice the glycine counts before the
                // terminal atoms are added.
                AminoAcidDB.AminoAcid aa = _aaDB[ch];

                carbonCount += aa.carbonCount;
                nitrogenCount += aa.nitrogenCount;
                sulferCount += aa.sulferCount;
                oxygenCount += aa.oxygenCount;
                hydrogenCount += aa.hydrogenCount;
            }

            //termini
            if (length > 1)
            {
                // Two hydrogens and one oxygen account for the free ends of the chain and are
                // added once per peptide rather than once per residue.
                hydrogenCount += 2;
                oxygenCount++;
            }

            elementCounts[ElementDB.CElement.Carbon] = carbonCount;
            elementCounts[ElementDB.CElement.Nitrogen] = nitrogenCount;
            elementCounts[ElementDB.CElement.Sulfur] = sulferCount;
            elementCounts[ElementDB.CElement.Oxygen] = oxygenCount;
            elementCounts[ElementDB.CElement.Hydrogen] = hydrogenCount;
        }

        private List<MassInfo> CreateIsotopeModel(string sequence)
        {
            Dictionary<ElementDB.CElement, int> counts;
            this.SequenceToComposition(sequence, out counts);

            List<MassInfo> massFreqList = CalculateIsotopes(counts);
            List<MassInfo> reducedList = new List<MassInfo>(massFreqList.Count);

            // CalculateIsotopes must return at least one entry, because indexing an empty list
            // throws.
            double firstFrequency = massFreqList[0].Frequency;
            foreach (MassInfo info in massFreqList)
            {
                // Dividing by the first frequency rescales every peak relative to the first:
                // frequencies 0.5, 0.3 and 0.2 become 1.0, 0.6 and 0.4, while the masses are kept
                // unchanged.
                reducedList.Add(new MassInfo(info.Mass, info.Frequency / firstFrequency));
            }

            return reducedList;
        }
    }
}
