using System.Collections.Generic;
using Talrelor.Utilities;
using System;

namespace Talrelor.Processing.Math.Models
{
    /// <summary>Interface that isotope distribution models must expose.</summary>
    public interface IIsotopeModel
    {
        /// <summary>Get the isotope pattern distribution for the specified mass, produced as 
        /// a list of isotope/mass pairs.  The relative frequencies of all isotopic elements
        /// sum to 1.0 by definition.</summary>
        /// <remarks>Conversion between monoisotopic mass and mono+H mass (and vice versa) 
        /// uses the stored nucleon and electron mass constants.</remarks>
        /// <param name="mhPlus">The target mass (singly protonated).</param>
        /// <returns>An isotope pattern.</returns>
        IIsotopePattern GetIsotopePatternByMass(double mhPlus);

        /// <summary>Get the isotope pattern distribution for the specified compound formula, produced
        /// as a list of isotope/mass pairs.  The relative frequencies of all isotopic elements
        /// sum to 1.0 by definition.</summary>
        /// <remarks>Conversion between monoisotopic mass and mono+H mass (and vice versa) 
        /// uses the stored nucleon and electron mass constants.</remarks>
        /// <param name="compoundFormula">A compound formula.</param>
        /// <returns>An isotope pattern.</returns>
        IIsotopePattern GetIsotopePatternByCompoundFormula(string compoundFormula);

        /// <summary>Get the isotope pattern distribution for the specified peptide sequence, 
        /// produced as a list of isotope/mass pairs.  The relative frequencies of all isotopic elements
        /// sum to 1.0 by definition.</summary>
        /// <remarks>*Note "N-terminal" and "C-terminal" groups are added automatically by this function.  To indicate a 
        /// modification of a terminal group simply include the atoms prior to the '-' sign, e.g. "H-SEQLENCE-O";
        /// conversely to remove a terminal group simply omit it on the relevant side of the hyphen, 
        /// e.g. "-FRAGMEN" or "CHOPPED-".  Valid values are a-z and A-Z, '-' and spaces;
        /// spaces are ignored.  Lower case forms denote a light isotope, upper forms the heavy e.g. for 15N rather than N.
        /// Residue modelling only applies to amino acid sequence input data.
        /// Conversion between monoisotopic mass and mono+H mass (and vice versa) 
        /// uses the stored nucleon and electron mass constants.</remarks>
        /// <param name="peptideSequence">An amino acid sequence string using IUPAC one letter abbreviations (V - Valine, A - Alanine, etc). </param>
        /// <returns>An isotope pattern.</returns>
        IIsotopePattern GetIsotopePatternByAminoAcidSequence(IList<char> peptideSequence);
    }

    /// <summary>Interface specifying the public signatures and semantics of an isotope mass store.</summary>
    public interface IIsotopePattern
    {
        /// <summary>Get the isotopic frequency and atomic mass of a specific isotope.</summary>
        /// <param name="k">0 is the lowest mass peak.</param>
        /// <param name="frequency">The isotopic ratio/frequency.</param>
        /// <param name="mass">The atomic weight of this isotope.</param>
        void GetIsotopeFrequency(int k, out double frequency, out double mass);

        /// <summary>Get the isotopic frequency of a specific isotope.</summary>
        /// <param name="k">0 is the lowest mass peak.</param>
        /// <returns>The isotopic frequency (ratio).</returns>
        double GetIsotopeFrequency(int k);

        /// <summary>Calculate the modelled ratio iso1/iso2 for this mass/isotope store.</summary>
        /// <param name="iso1">An isotope number.</param>
        /// <param name="iso2">An isotope number.</param>
        /// <returns>The ratio.</returns>
        double ModelIsotopeRatio(int iso1, int iso2);

        /// <summary>Calculate the modelled ratio M + k/M + k + 1 for this mass/isotope store.</summary>
        /// <param name="k">An isotope number greater than or equal to zero.</param>
        /// <returns>The ratio.</returns>
        double ModelPairIsotopeRatio(int k);

        /// <summary>Estimate the most likely best isotope in the peak cluster currently in scope.</summary>
        /// <returns>The best fiducial isotope.</returns>
        int ModelFiducialIonIsotope();

        /// <summary>Get the count of isotopes in this object.</summary>
        int Count { get; }

        /// <summary>Get isotopic mass details.</summary>
        /// <param name="index">An index to the required isotopic set of data.</param>
        /// <returns>Details of that isotope.</returns>
        Talrelor.Processing.Math.Isotope3D.MassInfo this[int index] { get; }
    }
}
