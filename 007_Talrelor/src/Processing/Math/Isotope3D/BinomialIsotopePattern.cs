#region Using Directives

using System;
using Talrelor.Processing.Math.Models;

#endregion

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Binomial Isotope Pattern for a given mass.
    /// </summary>
    internal class BinomialIsotopePattern : IIsotopePattern
    {
        /// <summary>
        /// C13/C12 ratio.  
        /// </summary>
        public const Double C13OVERC12RATIO = 0.0107;

        /// <summary>
        /// Converts the C13/C12 ratio into a per-carbon probability in the form p/(1-p) used by the
        /// binomial term recurrence.
        /// </summary>
        private const double C13Abundance = C13OVERC12RATIO / (1.0 - C13OVERC12RATIO);
        
        /// <summary>
        /// One peptide is expected to be 20 Da per 12C.
        /// </summary>
        public const Double PEPTIDE_MOLWT_PER_12C = 20; 

        /// <summary>
        /// A simple constructor of Isotope Pattern.
        /// </summary>
        /// <param name="mhPlus">The Mass of the monoisotopic (+1 charged) peptide.</param>
        public BinomialIsotopePattern(Double mhPlus)
        {
            _mhPlus = mhPlus;
            _numCarbon = (int)System.Math.Ceiling(_mhPlus / PEPTIDE_MOLWT_PER_12C);
        }

        /// <summary>
        /// Number of Iostope bins in this pattern.
        /// </summary>
        public int Count
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Allows access to Isotope bins in this pattern using a zero-based offset.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public MassInfo this[int index]
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Returns the ratio of modeled isotopic intensities.
        /// </summary>
        /// <param name="iso1">Index of iso1.</param>
        /// <param name="iso2">Index of iso2.</param>
        /// <returns></returns>
        public double ModelIsotopeRatio(int iso1, int iso2)
        {
          double benchMark1 = 1.0;
          double benchMark2 = 1.0;

          int maxIso = System.Math.Max(iso1, iso2);

          double currentA = 1.0;
          int k = 0;

          for (k = 1; k <= maxIso; k++)
          {
            // Recurrence term_k = term_{k-1} · a·(n-k+1)/k; once k passes n the factor becomes
            // zero or negative.
            currentA *= ((C13Abundance * (_numCarbon - k + 1.0)) / k);

            if (k == iso1)
            {
              benchMark1 = currentA;
            }

            if (k == iso2)
            {
              benchMark2 = currentA;
            }

          }

          Double ratioInt = benchMark1 / (benchMark2);

          return (float)ratioInt;
        }

        /// <summary>
        /// Gets the relative frequency and mass of the kth isotope.
        /// </summary>
        /// <param name="k">Index into the isotope pattern</param>
        /// <param name="frequency">Fraction of total frequency attributed to k</param>
        /// <param name="mass">Monoisotopic mass of the kth isotope.</param>
        public void GetIsotopeFrequency(int k, out double frequency, out double mass)
        {
            frequency = ModelIsotopeRatio(k, 0);
            mass = _mhPlus + k * Constants.C13_MINUS_C12_MASS_AMU;
        }

        /// <summary>
        /// Gets the relative frequency of the kth isotope.
        /// </summary>
        /// <param name="k">Index into the isotope pattern</param>
        /// <returns>Fraction of total frequency attributed to k</returns>
        public double GetIsotopeFrequency(int k)
        {
            return ModelIsotopeRatio(k, 0);
        }

        /// <summary>
        /// Computes the ratio of isotope bins k + 1:k
        /// </summary>
        /// <param name="k"></param>
        /// <returns></returns>
        public double ModelPairIsotopeRatio(int k)
        {
            double r = C13Abundance * (_numCarbon - k) / (1.0 + k);
            return (float) r;
        }

        /// <summary>
        /// Compute the monoisotopic bin for which the pair ratio makes sense
        /// By definition the monoisotopic bin is always '0'
        /// </summary>
        public int ModelFiducialIonIsotope()
        {
            Double curPairRatio = 1.0;
            Double prevRatio = 1.0;
            int k = 0;
            
            while ((curPairRatio >= prevRatio) && (k < 100))
            {
                ++k;
                prevRatio = curPairRatio;
                curPairRatio = prevRatio * (C13Abundance * (_numCarbon - k + 1.0)) / k;
            }
            return (k - 1);
        }

        Double _numCarbon;
        Double _mhPlus;
    }
}
