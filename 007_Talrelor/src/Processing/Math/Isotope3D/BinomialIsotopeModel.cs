#region Using Directives

using System;
using Talrelor.Processing.Math.Models;

#endregion
namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Implements the binomial model for Isotope Intensity.
    /// </summary>
    public class BinomialIsotopeModel : IIsotopeModel
    {
        /// <summary>
        /// Gets the Isotope Pattern for a given mass
        /// </summary>
        /// <param name="mhPlus"></param>
        /// <returns></returns>
        public IIsotopePattern GetIsotopePatternByMass(double mhPlus)
        {
            // mhPlus is the singly protonated monoisotopic mass.
            return new BinomialIsotopePattern(mhPlus);
        }

        /// <summary>
        /// Gets the Isotopic Pattern for a given compound formula.
        /// </summary>
        /// <param name="compoundFormula"> A compound formula that is supported by the static
        /// CompoundFormula Class. Formula is case sensitive.</param>
        /// <returns>Always null; this model does not support compound formulas.</returns>
        public IIsotopePattern GetIsotopePatternByCompoundFormula(string compoundFormula)
        {
            // This model is specifically for proteomics modeling.
            return null;
        }

        /// <summary>
        /// Gets the Isotopic Pattern for a given amino acid sequence.
        /// </summary>
        /// <param name="peptideSequence">A valid list of amino acid symbols.</param>
        /// <returns>Always null; this model does not support amino acid sequences.</returns>
        public IIsotopePattern GetIsotopePatternByAminoAcidSequence(System.Collections.Generic.IList<char> peptideSequence)
        {
            
            return null;
        }
    }
}
