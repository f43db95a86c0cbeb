/*
 * Applies and removes a polynomial mass calibration of order up to six, with coefficients C0 to C6
 * set through the properties. CalibrateMass works on the square root of the mass. When IsRootCal
 * is true, the polynomial maps root mass to calibrated root mass; otherwise the root is squared
 * back and the polynomial acts on mass directly. The result is squared on return.
 * RemoveCalibration inverts the same polynomial by Newton iteration, using FirstDerivCal as the
 * slope, and each overload taking a factor uses it in place of C1.
 */
using System;
using Talrelor.Processing.Math;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Recalibrate the Mass
    /// </summary>
    public class MachineCal
    {
        private double _C0;
        private double _C2;
        private double _C3;
        private double _C4;
        private double _C5;
        private double _C6;
        private int _calOrder;
        private bool _isRTCal;
        private bool _isTempCal;
        private double _StdDev;

        /// <summary>
        /// Evaluates C0 + c·m + C2·m² + … up to the set order in Horner form, with the caller's
        /// factor standing in for C1. Orders outside 1 to 6 reduce to a plain scale by that factor.
        /// </summary>
        private double CoreCalibration(double dMass, double C1Coefficient)
        {
            double result;
            switch (_calOrder)
            {
                case 6:
                    result =
                        ((((((this._C6 * dMass) + this._C5) * dMass + this._C4) * dMass + this._C3) * dMass + this._C2) *
                        dMass + C1Coefficient) * dMass + this._C0;
                    break;
                case 5:
                    result = (((((this._C5 * dMass) + this._C4) * dMass + this._C3) * dMass + this._C2) * dMass +
                          C1Coefficient) * dMass +
                          this._C0;
                    break;
                case 4:
                    result = ((((this._C4 * dMass) + this._C3) * dMass + this._C2) * dMass + C1Coefficient) * dMass + this._C0;
                    break;
                case 3:
                    result = (((this._C3 * dMass) + this._C2) * dMass + C1Coefficient) * dMass + this._C0;
                    break;
                case 2:
                    result = ((this._C2 * dMass) + C1Coefficient) * dMass + this._C0;
                    break;
                case 1:
                    result = C1Coefficient * dMass + this._C0;
                    break;
                default:
                    result = dMass * C1Coefficient;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Calibrate Mass
        /// </summary>
        /// <param name="uncalMass"></param>
        /// <returns></returns>
        public double CalibrateMass(double uncalMass)
        {
            // Taking the root here and squaring at the end means the polynomial's input and output
            // are both root masses when IsRootCal is true.
            double dUncalMass = System.Math.Sqrt(uncalMass);
            double calibratedSqrt = CalibrateSqrtOfMass(dUncalMass);
            return calibratedSqrt * calibratedSqrt;
        }

        private double CalibrateSqrtOfMass(double uncalMassSqrt)
        {
            // An order of zero or below leaves the value unchanged, so CalibrateMass then returns
            // the input mass.
            if (this._calOrder <= 0)
                return uncalMassSqrt;

            double x = uncalMassSqrt;

            if (!_isRootCal)
                x *= x;
            double fMass = CoreCalibration(x, _C1);
            if (!_isRootCal)
                fMass = System.Math.Sqrt(fMass);
            return fMass;
        }
        /// <summary>
        /// Calibrate Mass with Cfactor
        /// </summary>
        /// <param name="uncalMass"></param>
        /// <param name="cfactor"></param>
        /// <returns></returns>
        public double CalibrateMass(double uncalMass, double cfactor)
        {
            double dUncalMass = System.Math.Sqrt(uncalMass);
            double calibratedSqrt = CalibrateSqrtOfMass(dUncalMass, cfactor);
            return calibratedSqrt * calibratedSqrt;
        }

        /// <summary>
        /// calibrated mass to uncalibrated mass
        /// </summary>
        /// <param name="calMass"></param>
        /// <returns></returns>
        public double RemoveCalibration(double calMass)
        {
            return RemoveCalibration(calMass, _C1);
        }
        public double RemoveCalibration(double calMass, double cfactor)
        {
            // With no polynomial, the calibration is undone as a pure scale by the factor.
            if (_calOrder <= 0)
                return calMass / cfactor;

            double x = calMass;
            // In root mode the polynomial was applied to root mass, so the inversion runs on the
            // root and the result is squared back to mass.
            if (_isRootCal)
                x = System.Math.Sqrt(x);

            double y = InverseCalibration(x, cfactor);
            if (_isRootCal)
                y *= y;
            return y;
        }

        /// <summary>
        /// Solves CoreCalibration(x) = fCalMass by Newton–Raphson, starting from x = fCalMass. It
        /// stops when the residual is under tolerance, when a step no longer changes x, or after 20
        /// steps, and returns the last estimate. For example, with order 1, C0 0.01, factor 1.0 and
        /// target 30, the first residual is 0.01 with slope 1, so x becomes 29.99; its residual is
        /// 0, so 29.99 is returned.
        /// </summary>
        private double InverseCalibration(double fCalMass, double cFactor)
        {
            double delta = 0;

            int iteration = 0;
            // Tolerance shrinks as the target grows: a target of 100 gives 1e-9.
            double tolerance = 0.1 / fCalMass * 1e-6;
            double x1;
            double x0 = fCalMass;
            do
            {
                double y = CoreCalibration(x0, cFactor);
                delta = y - fCalMass;
                if (System.Math.Abs(delta) < tolerance)
                    break;

                double y0p = FirstDerivCal(x0, cFactor);

                double dx = delta / y0p;
                x1 = x0 - dx;

                if (x0 == x1)
                    break;
                x0 = x1;
                iteration++;
            }
            while (iteration < 20);

            return x0;
        }

        /// <summary>
        /// Differentiates CoreCalibration with respect to dMass term by term, so C0 drops out and
        /// the factor becomes the constant term.
        /// </summary>
        private double FirstDerivCal(double dMass, double cFactor)
        {
            double result;
            switch (this._calOrder)
            {
                case 6:
                    result =
                        ((((((6.0 * this._C6) * dMass) + 5.0 * this._C5) * dMass + 4.0 * this._C4) * dMass +
                          3.0 * this._C3) * dMass + 2.0 * this._C2) * dMass + cFactor;
                    break;
                case 5:
                    result = (((((5.0 * this._C5) * dMass) + 4.0 * this._C4) * dMass + 3.0 * this._C3) * dMass +
                           2.0 * this._C2) * dMass + cFactor;
                    break;
                case 4:
                    result = ((((4.0 * this._C4) * dMass) + 3.0 * this._C3) * dMass + 2.0 * this._C2) * dMass + cFactor;
                    break;
                case 3:
                    result = (((3.0 * this._C3) * dMass) + 2.0 * this._C2) * dMass + cFactor;
                    break;
                case 2:
                    result = ((2.0 * this._C2) * dMass) + cFactor;
                    break;
                case 1:
                    result = cFactor;
                    break;
                default:
                    result = 0.0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Works the same as the single-argument overload, but uses cfactor in place of C1.
        /// </summary>
        private double CalibrateSqrtOfMass(double uncalMassSqrt, double cfactor)
        {
            if (this._calOrder <= 0)
                return uncalMassSqrt;

            double x = uncalMassSqrt;

            if (!_isRootCal)
                x *= x;
            double fMass = CoreCalibration(x, cfactor);
            if (!_isRootCal)
                fMass = System.Math.Sqrt(fMass);
            return fMass;
        }

        #region Properties

        public double C0
        {
            get { return _C0; }
            set { _C0 = value; }
        }

        /// <summary>
        /// C1 defaults to 1.0, so an unset linear term is an identity scale.
        /// </summary>
        private double _C1 = 1.0;
        public double C1
        {
            get { return _C1; }
            set { _C1 = value; }
        }

        public double C2
        {
            get { return _C2; }
            set { _C2 = value; }
        }

        public double C3
        {
            get { return _C3; }
            set { _C3 = value; }
        }
        public double C4
        {
            get { return _C4; }
            set { _C4 = value; }
        }
        public double C5
        {
            get { return _C5; }
            set { _C5 = value; }
        }
        public double C6
        {
            get { return _C6; }
            set { _C6 = value; }
        }
        public int CalOrder
        {
            get { return _calOrder; }
            set { _calOrder = value; }
        }

        /// <summary>
        /// Root-mode calibration is the default.
        /// </summary>
        private bool _isRootCal = true;
        public bool IsRootCal
        {
            get { return _isRootCal; }
            set { _isRootCal = value; }
        }

        public double StdDev
        {
            get { return _StdDev; }
            set { _StdDev = value; }
        }

        #endregion
    }

}
