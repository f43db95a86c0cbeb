/*
 * Holds a mass calibration polynomial of up to sixth order and applies it forward or in reverse.
 * CalOrder sets how many of the coefficients C0–C6 enter a Horner evaluation. IsRootCal decides
 * whether the polynomial acts on the square root of the mass or on the mass itself. CalibrateMass
 * works through the square root and squares the result. RemoveCalibration inverts the polynomial
 * by Newton iteration, using a derivative that mirrors the forward evaluation term by term.
 */
namespace Talrelor.Processing.Math.Isotope3D
{
    public class MachineCal
    {
        private double _C0;
        public double C0 { get { return _C0; } set { _C0 = value; } }

        /// <summary>
        /// Defaults to 1, so with C0 at zero an order-1 calibration returns its input unchanged.
        /// </summary>
        private double _C1 = 1;
        public double C1 { get { return _C1; } set { _C1 = value; } }

        private double _C2;
        public double C2 { get { return _C2; } set { _C2 = value; } }

        private double _C3;
        public double C3 { get { return _C3; } set { _C3 = value; } }
        private double _C4;
        public double C4 { get { return _C4; } set { _C4 = value; } }

        private double _C5;
        public double C5 { get { return _C5; } set { _C5 = value; } }

        private double _C6;
        public double C6 { get { return _C6; } set { _C6 = value; } }

        /// <summary>
        /// An order of 0 or below makes the public methods skip the polynomial: CalibrateMass
        /// returns the mass unchanged, and RemoveCalibration divides by the factor.
        /// </summary>
        private int _calOrder;
        public int CalOrder { get { return _calOrder; } set { _calOrder = value; } }

        private bool _isRTCal;

        private bool _isRootCal = true;

        public bool IsRootCal { get { return _isRootCal; } set { _isRootCal = value; } }

        private bool _isTempCal;

        private double _StdDev;
        public double StdDev { get { return _StdDev; } set { _StdDev = value; } }

        public MachineCal()
        {
        }

        /// <summary>
        /// Horner evaluation of the polynomial of degree _calOrder. The linear coefficient is
        /// passed in, so callers can replace C1 with a factor of their own. Example: order 2 with
        /// C0 = 0.1, C1 = 1, C2 = 0.001 and x = 20 gives (0.02 + 1) × 20 + 0.1 = 20.5. Orders
        /// outside 1–6 use the default branch, which scales x by the linear coefficient only.
        /// </summary>
        double CoreCalibration(double dMass, double C1Coefficient)
        {
            double dRetval;
            switch (_calOrder)
            {
                case 6:
                    dRetval = (((((_C6 * dMass + _C5) * dMass + _C4) * dMass + _C3) * dMass + _C2) * dMass + C1Coefficient) * dMass + _C0;
                    break;
                case 5:
                    dRetval = ((((_C5 * dMass + _C4) * dMass + _C3) * dMass + _C2) * dMass + C1Coefficient) * dMass + _C0;
                    break;
                case 4:
                    dRetval = (((_C4 * dMass + _C3) * dMass + _C2) * dMass + C1Coefficient) * dMass + _C0;
                    break;
                case 3:
                    dRetval = ((_C3 * dMass + _C2) * dMass + C1Coefficient) * dMass + _C0;
                    break;
                case 2:
                    dRetval = (_C2 * dMass + C1Coefficient) * dMass + _C0;
                    break;
                case 1:
                    dRetval = C1Coefficient * dMass + _C0;
                    break;
                case 0:
                default:
                    dRetval = dMass * C1Coefficient;
                    break;
            }

            return dRetval;
        }

        /// <summary>
        /// Example: order 1, C0 = 0, C1 = 1.0001 and IsRootCal true turn 400 into √400 = 20, then
        /// 20.002, then 400.08.
        /// </summary>
        public double CalibrateMass(double uncalMass)
        {
            double uncalMassSqrt = System.Math.Sqrt(uncalMass);
            double calMassRoot = CalibrateSqrtOfMass(uncalMassSqrt);
            return calMassRoot * calMassRoot;
        }

        /// <summary>
        /// In root mode the polynomial takes the square root directly. Otherwise the input is
        /// squared back to a mass, calibrated, and square-rooted again, so CalibrateMass's final
        /// squaring returns a mass in both modes.
        /// </summary>
        private double CalibrateSqrtOfMass(double uncalMassSqrt)
        {
            if (_calOrder <= 0)
                return uncalMassSqrt;
            double temp = uncalMassSqrt;
            if (!_isRootCal)
                temp *= temp;
            double retVal = CoreCalibration(temp, _C1);
            if (!_isRootCal)
                retVal = System.Math.Sqrt(retVal);
            return retVal;
        }

        public double CalibrateMass(double uncalMass, double cfactor)
        {
            double uncalMassSqrt = System.Math.Sqrt(uncalMass);
            double calMassRoot = CalibrateSqrtOfMass(uncalMassSqrt, cfactor);
            return calMassRoot * calMassRoot;
        }

        public double RemoveCalibration(double calMass)
        {
            return RemoveCalibration(calMass, _C1);
        }

        /// <summary>
        /// In root mode the target is moved into square-root space before the inversion and squared
        /// afterwards; otherwise the polynomial is inverted on the mass directly.
        /// </summary>
        public double RemoveCalibration(double calMass, double cfactor)
        {
            if (_calOrder <= 0)
                return calMass / cfactor;
            double calMassTmp = calMass;
            if (_isRootCal)
                calMassTmp = System.Math.Sqrt(calMassTmp);
            double rootUncalMass = InverseCalibration(calMassTmp, cfactor);
            if (_isRootCal)
                rootUncalMass *= rootUncalMass;
            return rootUncalMass;
        }

        /// <summary>
        /// Newton's method for the x where CoreCalibration(x) equals fCalMass. It starts from
        /// fCalMass itself and runs at most 20 steps, stopping early once the residual is within
        /// tolerance or a step no longer changes x.
        /// </summary>
        private double InverseCalibration(double fCalMass, double cFactor)
        {
            double dMassError = 0.0;
            int idx = 0;
            // The tolerance shrinks as the target grows: a target of 20 gives 0.1 / 20 × 1e-6 =
            // 5e-9.
            double tolMass = 0.1 / fCalMass * 1.0e-06;

            double dMass = fCalMass;
            do
            {
                double calMass = CoreCalibration(dMass, cFactor);
                dMassError = calMass - fCalMass;
                if (System.Math.Abs(dMassError) < tolMass)
                    break;
                double m_deriv = FirstDerivCal(dMass, cFactor);
                double resi = dMassError / m_deriv;
                double tmp = dMass;
                dMass = tmp - resi;
                // An update that leaves dMass unchanged cannot improve further at double
                // precision, so the loop ends.
                if (tmp == dMass)
                    break;
                idx++;
            }
            while (idx < 20);
            return dMass;
        }

        /// <summary>
        /// Derivative of CoreCalibration for the same order and linear coefficient, evaluated by
        /// Horner. The order-0 branch is never reached from RemoveCalibration, which returns early
        /// for orders 0 and below.
        /// </summary>
        private double FirstDerivCal(double dMass, double cFactor)
        {
            double m_deriv;
            switch (_calOrder)
            {
                case 6:
                    m_deriv = ((((6.0 * _C6 * dMass + 5.0 * _C5) * dMass + 4.0 * _C4) * dMass + 3.0 * _C3) * dMass + 2.0 * _C2) * dMass + cFactor;
                    break;
                case 5:
                    m_deriv = (((5.0 * _C5 * dMass + 4.0 * _C4) * dMass + 3.0 * _C3) * dMass + 2.0 * _C2) * dMass + cFactor;
                    break;
                case 4:
                    m_deriv = ((4.0 * _C4 * dMass + 3.0 * _C3) * dMass + 2.0 * _C2) * dMass + cFactor;
                    break;
                case 3:
                    m_deriv = (3.0 * _C3 * dMass + 2.0 * _C2) * dMass + cFactor;
                    break;
                case 2:
                    m_deriv = 2.0 * _C2 * dMass + cFactor;
                    break;
                case 1:
                    m_deriv = cFactor; // C1
                    break;
                case 0:
                default:
                    m_deriv = 0;
                    break;
            }
            return m_deriv;
        }

        private double CalibrateSqrtOfMass(double uncalMassSqrt, double cfactor)
        {
            if (_calOrder <= 0)
                return uncalMassSqrt;
            double temp = uncalMassSqrt;
            if (!_isRootCal)
                temp *= temp;
            double retVal = CoreCalibration(temp, cfactor);
            if (!_isRootCal)
                retVal = System.Math.Sqrt(retVal);
            return retVal;
        }
    }
}
