using System.Collections.Generic;
using System.Linq;
using Talrelor.Processing.Math.Models;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Isotope pattern held as a list of isotope masses and relative frequencies, lightest first.
    /// Isotopes past the end of the list have frequency 0.
    /// </summary>
    internal class IsotopePattern : IIsotopePattern
    {
        private readonly List<MassInfo> _isotopes;

        public IsotopePattern(List<MassInfo> isotopes)
        {
            _isotopes = isotopes;
        }

        public MassInfo this[int index]
        {
            get { return _isotopes[index]; }
        }

        public int Count
        {
            get { return _isotopes.Count; }
        }

        public void GetIsotopeFrequency(int k, out double frequency, out double mass)
        {
            frequency = GetIsotopeFrequency(k);
            mass = k < _isotopes.Count ? _isotopes[k].Mass : _isotopes[0].Mass + k * Constants.C13_MINUS_C12_MASS_AMU;
        }

        public double GetIsotopeFrequency(int k)
        {
            return k >= 0 && k < _isotopes.Count ? _isotopes[k].Frequency : 0.0;
        }

        public double ModelIsotopeRatio(int iso1, int iso2)
        {
            return GetIsotopeFrequency(iso1) / GetIsotopeFrequency(iso2);
        }

        /// <summary>
        /// The ratio of isotope k + 1 to isotope k.
        /// </summary>
        public double ModelPairIsotopeRatio(int k)
        {
            return ModelIsotopeRatio(k + 1, k);
        }

        /// <summary>
        /// The most abundant isotope.
        /// </summary>
        public int ModelFiducialIonIsotope()
        {
            int best = 0;
            for (int k = 1; k < _isotopes.Count; k++)
            {
                if (_isotopes[k].Frequency > _isotopes[best].Frequency)
                {
                    best = k;
                }
            }
            return best;
        }
    }
}
