/*
 * Builds a collision cross section calibration from pairs of drift time and cross section, and
 * evaluates it. ParseCalibrationFile reads comma-separated lines into two arrays. The constructor
 * fits the power law noted below through a native fitter wrapper and rejects poor fits.
 * CalculateCcs then applies the fitted A, B and t0 to a drift time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using DalroVoService.Properties;

namespace DalroVoService
{
    public class CollisionCrossSectionCalculator
    {
        public static CollisionCrossSectionCalculator ParseCalibrationFile(TextReader reader)
        {
            // Lines starting with '*' or '[' are skipped as comments or section headers, and blank
            // lines are skipped too.
            var rx = new Regex(@"^(\*|\[)", RegexOptions.Compiled);
            var driftValues = new List<double>();
            var ccsValues = new List<double>();
            while (true)
            {
                var line = reader.ReadLine();
                if (line == null) break;

                line = line.Trim();
                if (rx.IsMatch(line) || line.Length == 0) continue;

                // Only the first two fields are used and extra columns are ignored, while a line
                // with fewer than two fields fails the whole parse.
                var fields = line.Split(',');
                if (fields.Length < 2)
                    throw new CrossSectionalAreaCalibrationFailedException(string.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, Resource.NotEnoughTimeCrossSectionValues));

                driftValues.Add(Parse(fields[0]));
                ccsValues.Add(Parse(fields[1]));
            }
            return new CollisionCrossSectionCalculator(driftValues.ToArray(), ccsValues.ToArray());
        }

        static double Parse(string s)
        {
            try
            {
                // Invariant culture fixes '.' as the decimal point. A FormatException is rewrapped
                // so callers see a single calibration failure type.
                return double.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new CrossSectionalAreaCalibrationFailedException(string.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, Resource.CalibrationFileContainsANonNumericValue), e);
            }
        }

        // CCS = A(DT+t0)^B
        readonly double a;
        readonly double b;
        readonly double t0;
        readonly double rSquared;

        public CollisionCrossSectionCalculator(double[] driftTime, double[] crossSection)
        {
            if (!Validate(crossSection, driftTime)) return;

            var ccsCalibrationFitter = new DtCorrectWrap.CCSCalibrationFitterWrapper();
            // The fitter receives the coefficients by ref and writes them straight into the
            // readonly fields, which the language allows only inside the constructor.
            var sumOfSquares = double.MaxValue;
            ccsCalibrationFitter.DoFit(driftTime, crossSection, ref a, ref this.b, ref t0, ref sumOfSquares, ref rSquared);
            // A fit with R squared below 0.9 is refused rather than kept.
            if (rSquared < 0.9)
                throw new CrossSectionalAreaCalibrationFailedException(string.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, Resource.CalibrationDataCouldNotBeModelled));
        }

        bool Validate(double[] driftTime, double[] crossSection)
        {
            if ((driftTime == null) || (driftTime.Length == 0))
                throw new CrossSectionalAreaCalibrationFailedException(string.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, Resource.NoDriftTimeValuesWereSupplied));

            if ((crossSection == null) || (crossSection.Length != driftTime.Length))
                throw new CrossSectionalAreaCalibrationFailedException(string.Format(CultureInfo.CurrentCulture, Resource.CollisionCrossSectionCalculatorFailureReason, Resource.TheDriftCalibrationHasAnIncorectNumberOfCollisionCrossSections));

            return true;
        }

        public double CalculateCcs(double driftTime)
        {
            // For example, A = 100, t0 = 1, B = 0.5 and a drift time of 3 give 100 * (3 + 1)^0.5 =
            // 200.
            return a * Math.Pow(driftTime + t0, b);
        }

        public double A { get { return a; } }
        public double B { get { return b; } }
        public double T0 { get { return t0; } }
        public double RSquared { get { return rSquared; } }
    }
}
