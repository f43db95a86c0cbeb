/*
 * Holds the proton mass and the carbon-13/carbon-12 mass gap in atomic mass units, plus the
 * Gaussian FWHM-to-sigma ratio.
 */
using System;

namespace Talrelor.Processing.Math.Isotope3D
{
	public static class Constants
	{
		public const double PROTON_MASS_AMU = 1.007276467;
		public const double C13_MINUS_C12_MASS_AMU = 1.0033548378;// 13.0033548378 - 12.0000000000;
        public const double FWHMPerSigma = 2.35482; // 2*Sqrt(2 Ln (2))
	}
}
