/*
 * Exposes a pattern as an indexed, counted set of MassInfo entries with ratio and frequency
 * queries.
 */
using System;
using Talrelor.Processing.Math.Isotope3D;

namespace Talrelor.Processing.Math.Models
{
    public interface IIsotopePattern
    {
        MassInfo this[int index] { get; }

        /// <summary>
        /// Gives both a frequency and a mass for isotope k through out parameters, while the
        /// overload below returns one double.
        /// </summary>
        void GetIsotopeFrequency(int k, out double frequency, out double mass);

        double GetIsotopeFrequency(int k);

        double ModelIsotopeRatio(int iso1, int iso2);

        double ModelPairIsotopeRatio(int k);

        int ModelFiducialIonIsotope();

        int Count { get; }
    }
}
