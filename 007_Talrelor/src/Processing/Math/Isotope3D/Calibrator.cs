/*
 * Converts m/z values between raw and calibrated form by combining a machine calibration with a
 * correction factor that depends on retention time. The factor is interpolated linearly between
 * the two time-sorted Scans on either side of the requested time. Outside their range it is held
 * at the first or last scan's factor. The NewCorrection flag decides which stored factor is read
 * and how it is used: new style passes it to the machine calibration, and old style multiplies by
 * it around that calibration. Each Apply method mirrors a Remove method, so one undoes the other.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Concurrent;

namespace Talrelor.Processing.Math.Isotope3D
{
    public class Calibrator
    {
        private int _charge = -1;           // charge of peak used to calibrate.
        private bool _isApplied;            // have we already calibrated.
        private bool  _newCorrection;       // true = new style linear model calibration applied.
        private List<Scan> _scans = new List<Scan>();
        private MachineCal _machineCal;     // default machine calibration for data set.
        private double _targetMass;
        
        /// <summary>  charge of the peak chosen to calibrate
        /// </summary>
        public int charge
        {
            set{
                _charge = value;
            }
            get{
                return _charge;
            }
        }
        
        /// <summary>  true if calibration has been applied
        /// </summary>
        public bool isApplied
        {
            set{
                _isApplied = value;
            }
            get{
                return _isApplied;
            }
        }

        /// <summary>
        /// Callers fill this list, and it must stay sorted by ascending Time because the
        /// interpolation binary-searches it with CompareScans.
        /// </summary>
        public List<Scan> Scans
        {
            get { return _scans; }
        }

        public double TargetMass
        {
            set { _targetMass = value; }
            get { return _targetMass; }
        }

        public bool NewCorrection
        {
            set { _newCorrection = value; }
            get { return _newCorrection; }
        }

        public Calibrator( bool isApplied, double targetMass, int charge, bool newCorrection, MachineCal machineCal)
        {
            _isApplied = isApplied;
            _charge = charge;
            _newCorrection = newCorrection;
            _targetMass = targetMass;
            _machineCal = machineCal;
        }
        
        /// <summary>
        /// Leaves the machine calibration null, so MachineCal must be set before the Cal methods
        /// are used.
        /// </summary>
        public Calibrator()
        {
            _isApplied = false;
            _charge = -1;
            _newCorrection = false;
        }

        /// <summary>
        /// One calibration point: a retention time with its old-style and new-style correction
        /// factors.
        /// </summary>
        public class Scan
        {
            private double _correctionFactor;
            private double _newCorrectionFactor;
            private float _time;

            public double CorrectionFactor
            {
                get { return _correctionFactor; }
                set { _correctionFactor = value; }
            }

            public double NewCorrectionFactor
            {
                get { return _newCorrectionFactor; }
                set { _newCorrectionFactor = value; }
            }

            public float Time
            {
                get { return _time; }
                set { _time = value; }
            }
            public Scan( float time, double cf, double newCF )
            {
                _time = time;
                _correctionFactor = cf;
                _newCorrectionFactor = newCF;
            }
        }
        /// <summary>
        /// Orders scans by Time only, so scans with equal times compare as equal.
        /// </summary>
        private class CompareScans : IComparer<Scan>
        {
		    public int Compare( Scan x, Scan y)
		    {
			    if( x.Time < y.Time )
			    {
				    return -1;
			    }
			    else if ( x.Time > y.Time )
			    {
				    return 1;
			    }
			    return 0;
		    }	//end	Compare(..)
        }

        public MachineCal MachineCal
        {
            get { return _machineCal; }
            set { _machineCal = value; }
        }

        public double RemoveCal(double m_z)
        {
            return _machineCal.RemoveCalibration(m_z);
        }

        public double RemoveLMCal(double m_z, float retTime )
        {
            double correctionFactor = InterpolateCorrectionFactor(retTime);
            // Old style first divides the m/z by the factor, which reverses the multiplication
            // ApplyLMCal does after machine calibration.
            if (!_newCorrection)
            {
                // undo old style correction factor.
                double m_zUnCal2 = m_z / correctionFactor;
                return _machineCal.RemoveCalibration(m_zUnCal2);
            }
            else
            {
                // undo new style correction factor
                return _machineCal.RemoveCalibration(m_z, correctionFactor);
            }
        }

        public double ApplyCal(double m_zUnCal)
        {
            return _machineCal.CalibrateMass(m_zUnCal);
        }

        public double ApplyLMCal(double m_zUnCal, float retTime )
        {
            double correctionFactor = InterpolateCorrectionFactor(retTime);
            if (_newCorrection && _machineCal != null)
            {
                // new style calibration.
                return _machineCal.CalibrateMass(m_zUnCal, correctionFactor);
            }
            else
            {
                // old style calibration.
                double m_zCalibrated = _machineCal.CalibrateMass(m_zUnCal);
                // In old style the interpolated value here is already 1 minus the stored factor.
                return m_zCalibrated * correctionFactor;
            }
        }

        private double InterpolateCorrectionFactor(float time)
        {
            double correctionFactor = 0;
            if ( _scans.Count > 0)
            {
                // The search uses a probe scan that has only the time set. A miss returns the
                // complement of the insertion point, and the next step turns that back into the
                // index of the first later scan.
                int indexCal = _scans.BinarySearch(new Scan(time, 0, 0), new CompareScans());
                if (indexCal < 0)
                {
                    indexCal = ~indexCal;
                }
                if ( indexCal < _scans.Count )
                {
                    if ( indexCal > 0 )
                    {
                        float oldTime = _scans[indexCal - 1].Time;
                        double oldCF = _newCorrection ? _scans[indexCal - 1].NewCorrectionFactor : _scans[indexCal - 1].CorrectionFactor;
                        float nextTime = _scans[indexCal].Time;
                        double nextCF = _newCorrection ? _scans[indexCal].NewCorrectionFactor : _scans[indexCal].CorrectionFactor;

                        double diffTime = nextTime - oldTime;
                        // For example, scans at times 10 and 20 with factors 0.002 and 0.004,
                        // searched at time 15, give index 1 and 5 elapsed of 10, so the factor is
                        // 0.003. An exact hit on a later scan gives elapsed equal to diffTime,
                        // which yields that scan's factor.
                        double elapsedTime = time - oldTime;
                        double diffCF = nextCF - oldCF;
                        if (diffTime > 0)
                        {
                            correctionFactor = ((elapsedTime / diffTime) * diffCF) + oldCF;
                        }
                        else
                        {
                            // When two scans share a time, the earlier factor is used so there is
                            // no division by zero.
                            correctionFactor = oldCF;
                        }
                    }
                    else
                    {
                        // A time at or before the first scan takes the first factor unchanged.
                        correctionFactor = _newCorrection ? _scans[0].NewCorrectionFactor : _scans[0].CorrectionFactor;
                    }
                }
                else
                {
                    // A time after the last scan takes the last factor.
                    correctionFactor = _newCorrection ? _scans[_scans.Count - 1].NewCorrectionFactor : _scans[_scans.Count - 1].CorrectionFactor;
                }
            }
            // Old style returns 1 minus the interpolated value, so 0.003 becomes a multiplier of
            // 0.997, and an empty Scans list gives 1. New style returns the value unchanged, which
            // is 0 when the list is empty.
            return _newCorrection ? correctionFactor : 1 - correctionFactor;
        }
    }
}
