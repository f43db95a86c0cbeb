/*
 * Keeps a weighted mean and weighted population variance in one pass, updating both as each value
 * is pushed without storing the values.
 */
using System;

namespace Talrelor.IADBs 
{
    /// <summary>
    /// This class is provided for calculating weighted (population) variances and standard
    /// deviations, a generalization of the Welford algorithm.
    /// </summary>
    public class WeightedRunningStats 
    {
        double _sumOfWeights;
        double _m1, _m2;
        
        public WeightedRunningStats() 
        {
            Clear();
        }
 
        void Clear()
        {
            _sumOfWeights = 0;
            _m1 = _m2 = 0;
        }
 
        public void Push(double x, double weight) 
        {
            _sumOfWeights += weight;
            // Skips the update while total weight is zero, which would otherwise divide by zero.
            if (_sumOfWeights != 0) {
                double delta = x - _m1;
                _m1 += delta * weight / _sumOfWeights;
                // Multiplies the deviation from the old mean by the deviation from the new mean,
                // so the mean must be updated first.
                _m2 += delta * weight * (x - _m1);
            }
        }

        public double SumWeight {
            get { return _sumOfWeights; }
        }

        public double Mean {
            get { return _m1; }
        }

        public double Variance
        {
            // Divides by the total weight, not weight minus one; with no weight pushed this is
            // 0/0, giving NaN.
            get { return _m2 / _sumOfWeights; }
        }

        public double StandardDeviation
        {
            get { return Math.Sqrt(Variance); }
        }
    }
}
