/*
 * Builds an IIsotopePattern from a mass in mhPlus, a compound formula string or a sequence of
 * amino acid characters.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.Processing.Math.Models
{
    public interface IIsotopeModel
    {
        IIsotopePattern GetIsotopePatternByMass(double mhPlus);
        IIsotopePattern GetIsotopePatternByCompoundFormula(string compoundFormula);
        IIsotopePattern GetIsotopePatternByAminoAcidSequence(IList<char> peptideSequence);
    }
}
