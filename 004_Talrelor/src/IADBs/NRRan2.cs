/*
 * Produces uniform doubles by combining two multiplicative linear congruential generators and
 * passing the result through a 32-entry shuffle table. Initialize seeds both generators and fills
 * the table. Each Rand call advances both generators, picks a table slot from the previous output,
 * and returns the scaled difference.
 */
using System;

namespace Talrelor.IADBs {
    public class NRRan2 {
        #region Constants
        private const int NTAB = 32;
        private const int IM1 = 2147483563;
        private const int IM2 = 2147483399;
        private const int IA1 = 40014;
        private const int IA2 = 40692;
        private const int IQ1 = 53668;
        private const int IQ2 = 52774;
        private const int IR1 = 12211;
        private const int IR2 = 3791;
        private const int IMM1 = (IM1 - 1);
        private const double EPS = 4.9E-324;
        private const double RNMX = 1.0;
        private const double AM = (1.0 / IM1);
        #endregion Constants

        #region Constructors and Initializations
        public NRRan2()
            : this(-1) {
        }
        public NRRan2(int seed) {
            Initialize(seed);
        }
        public void SetSeed(int seed) {
            Initialize(seed);
        }
        #endregion

        #region Data Members
        int m_idum;
        int m_idum2;
        /// <summary>
        /// The previous output, which selects the next table slot.
        /// </summary>
        int m_iy;
        int[] m_iv = new int[NTAB];
        #endregion

        #region Random Number function

        /// <summary>
        /// This function produces a random number greater than 0.0 and at most 1.0
        /// </summary>
        /// <returns>A random number</returns>
        ///
        public double Rand() {
            int j;
            int k;
            double temp;

            // Computes IA1*m_idum mod IM1 without overflow, since IQ1 = IM1 / IA1 and IR1 = IM1
            // mod IA1; the second generator does the same.
            k = m_idum / IQ1;
            m_idum = IA1*(m_idum - k*IQ1) - k*IR1;
            if (m_idum < 0)
                m_idum += IM1;
            k = m_idum2 / IQ2;
            m_idum2 = IA2*(m_idum2 - k*IQ2) - k*IR2;
            if (m_idum2 < 0)
                m_idum2 += IM2;
            // Maps m_iy from the range 1..IMM1 onto a slot from 0 to 31.
            j = m_iy / (1 + (IMM1 / NTAB));
            m_iy = m_iv[j] - m_idum2;
            m_iv[j] = m_idum;
            // Wraps the difference back into 1..IMM1, so temp stays above 0.
            if (m_iy < 1)
                m_iy += IMM1;
            temp = AM*m_iy;
            if ((temp) > RNMX) {
                return (RNMX);
            }
            return (temp);
        }
        #endregion

        #region Helpers
        private void Initialize(int seed) {
            // A seed of 0 becomes 1 and a negative seed is negated.
            if (seed == 0)
                m_idum = 1;
            else if (seed < 0)
                m_idum = -seed;
            else
                m_idum = seed;
            m_idum2 = m_idum;
            // Runs 40 steps and stores only the last 32, so the first 8 outputs are discarded.
            for (int j = NTAB + 7; j >= 0; --j) {
                int k = m_idum / IQ1;
                m_idum = IA1*(m_idum - k*IQ1) - k*IR1;
                if (m_idum < 0) {
                    m_idum += IM1;
                }
                if (j < NTAB) {
                    m_iv[j] = m_idum;
                }
            }
            m_iy = m_iv[0];
        }
        #endregion
    }
}
