/*
 * Accumulates a weighted mean and variance in one pass; Variance divides the squared-deviation sum
 * by the total weight.
 */
using System;

namespace Talrelor.IADBs
{
    public class WeightedRunningStats
    {
        double _sumOfWeights;
        double _m1, _m2;

        public WeightedRunningStats()
        {
            Clear();
        }

        public void Clear()
        {
            _sumOfWeights = _m1 = _m2 = 0f;
        }

        public void Push(double x, double weight)
        {
            _sumOfWeights += weight;
            // If the running weight total is zero, only that total changes. Example: Push(2,1)
            // gives mean 2 and _m2 0; then Push(4,1) gives mean 3 and _m2 2, so Variance is 1.
            if (_sumOfWeights != 0)
            {
                double delta = (x - _m1) * weight;
                _m1 = _m1 + (delta / _sumOfWeights);
                _m2 = _m2 + (delta * (x - _m1));
            }
        }

        public double SumWeight
        {
            get { return _sumOfWeights; }
        }

        public double Mean
        {
            get { return _m1; }
        }

        public double Variance
        {
            get { return _m2 / _sumOfWeights; }
        }

        public double StandardDeviation
        {
            get { return Math.Sqrt(Variance); }
        }
    }
}
