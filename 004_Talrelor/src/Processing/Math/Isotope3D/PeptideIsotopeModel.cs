/*
 * Builds a normalised isotope intensity model for a peptide from its amino acid sequence. A static
 * table of five elements, each with a per-element averaged value, is passed with 0.000001 to the
 * ChemIsotopeModel base. For a given sequence, per-residue atom counts from AminoAcidDB are summed
 * into an element composition. The base class's CalculateIsotopes then turns that composition into
 * isotope masses and frequencies, which are rescaled so the first entry has frequency 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talrelor.IADBs;

namespace Talrelor.Processing.Math.Isotope3D
{
    public class PeptideIsotopeModel : ChemIsotopeModel
    {
        /// <summary>
        /// Static, so one table is shared by every instance; the static constructor builds it
        /// before the first instance is created.
        /// </summary>
        private static List<ElementComposition> _compositions;

        static PeptideIsotopeModel()
        {
            _compositions = new List<ElementComposition>()
            {
                new ElementComposition() {
                    Element = ElementDB.CElement.Carbon,
                    AveAmrtMassPer = 23.13017966, FixedCount = 0},
                new ElementComposition() {
                    Element = ElementDB.CElement.Nitrogen,
                    AveAmrtMassPer = 80.62539708, FixedCount = 0},
                new ElementComposition() {
                    Element = ElementDB.CElement.Sulfur,
                    AveAmrtMassPer = 719.6894591, FixedCount = 0},
                new ElementComposition() {
                    Element = ElementDB.CElement.Oxygen,
                    AveAmrtMassPer = 66.54172738, FixedCount = 0},
                new ElementComposition() {
                    Element = ElementDB.CElement.Hydrogen,
                    AveAmrtMassPer = 13.28137089, FixedCount = 0},
            };
        }

        AminoAcidDB _aaDB = new AminoAcidDB();

        public PeptideIsotopeModel() :
            base(_compositions, 0.000001)
        {
        }

        /// <summary>
        /// Adds up carbon, nitrogen, sulfur, oxygen and hydrogen counts over the residues and
        /// returns all five elements, even those with a count of zero.
        /// </summary>
        private void SequenceToComposition(string sequence, 
            out Dictionary<ElementDB.CElement, int> elementCounts)
        {
            elementCounts = new Dictionary<ElementDB.CElement, int>();
            int carbonAtom = 0;
            int nitrogenAtom = 0;
            int oxygenAtom = 0;
            int sulferAtom = 0;
            int hydrogenAtom = 0;
            int peptideLength = sequence.Length;
            foreach (char aa in sequence)
            {
                var aminoAcid = _aaDB[aa];
                carbonAtom += aminoAcid.carbonCount;
                nitrogenAtom += aminoAcid.nitrogenCount;
                sulferAtom += aminoAcid.sulferCount;
                oxygenAtom += aminoAcid.oxygenCount;
                hydrogenAtom += aminoAcid.hydrogenCount;
            }
            // Two hydrogens and one oxygen are added only when the sequence has more than one
            // residue; a single residue keeps its table counts alone.
            if (peptideLength > 1)
            {
                hydrogenAtom += 2;
                oxygenAtom += 1;
            }
            
            elementCounts[ElementDB.CElement.Carbon] = carbonAtom;
            elementCounts[ElementDB.CElement.Nitrogen] = nitrogenAtom;
            elementCounts[ElementDB.CElement.Sulfur] = sulferAtom;
            elementCounts[ElementDB.CElement.Oxygen] = oxygenAtom;
            elementCounts[ElementDB.CElement.Hydrogen] = hydrogenAtom;
        }

        private List<MassInfo> CreateIsotopeModel(string sequence)
        {
            Dictionary<ElementDB.CElement, int> elementCount;
            SequenceToComposition(sequence, out elementCount);
            var massInfoList = CalculateIsotopes(elementCount);
            var normalized = new List<MassInfo>(massInfoList.Count);
            // Every frequency is divided by the first entry's, so frequencies 0.5, 0.3, 0.1 become
            // 1.0, 0.6, 0.2; masses are carried over unchanged.
            var normIntensity = massInfoList[0].Frequency;
            foreach (var massInfo in massInfoList)
            {
                normalized.Add(new MassInfo(massInfo.Mass, massInfo.Frequency / normIntensity));
            }
            return normalized;
        }
    }
}
