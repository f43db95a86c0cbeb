using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    /// <summary>
    /// A gaussian unit fragment that when positioned at a retention time
    /// sweeps values into the overall retention time bin
    /// </summary>
    class Sweep
    {
        /// <summary>
        /// The unit gaussian shape
        /// </summary>
        float[] _unitGaussian;

        /// <summary>
        /// The summed output result after adding fragments
        /// </summary>
        float[] _rettSum;

        /// <summary>
        /// The number of point for interpolation
        /// </summary>
        int _retTLen;
        
        /// <summary>
        /// The minimum retention time
        /// </summary>
        float _minRetT;
        
        /// <summary>
        /// The resolution of the points
        /// </summary>
        float _resolution;
        
        /// <summary>
        /// Half length of the gaussian fragment shape
        /// </summary>
        int _halfLen;
        
        /// <summary>
        /// The threshold filter applied to the sweep results
        /// </summary>
        float _threshold;
        
        /// <summary>
        /// Create the sweep initial object
        /// </summary>
        /// <param name="resolution">the resolution per point</param>
        /// <param name="fwhm">the full width at half maximum</param>
        /// <param name="minRT">the minimum retention time</param>
        /// <param name="maxRT">the maximum retention time</param>
        /// <param name="threshold">the threshold</param>
        public Sweep( float resolution, float fwhm, float minRT, float maxRT,
            float threshold )
        {
            // The shape covers one FWHM on each side; with fwhm 0.2 and resolution 0.05 that is 4
            // points each side, 9 in total.
            _halfLen = (int) Math.Ceiling( fwhm / resolution );
            _minRetT = minRT;
            _resolution = resolution;
            _threshold = threshold;

            _unitGaussian = new float[2 * _halfLen + 1];
            for( int i = 0; i < _unitGaussian.Length; i ++ )
            {
                float x = (i-_halfLen) * resolution;
                // The scale makes sigma fwhm/5, so at x = fwhm the weight is e^(-12.5), close to
                // zero; the peak value at x = 0 is 1.
                float num = 5.0f * x / fwhm;
                _unitGaussian[i] = (float)Math.Pow( Math.E, -0.5 * num * num );
            }

            // _halfLen is a point count but is added to a time span here; the array length is that
            // sum divided by resolution, rounded up.
            float range = maxRT - minRT + _halfLen;
            _retTLen = (int) Math.Ceiling( range / resolution );
            _rettSum = new float[_retTLen];
        }

        /// <summary>
        /// Empty the result values
        /// </summary>
        public void Clear()
        {
            _rettSum = new float[_retTLen];
        }
        
        /// <summary>
        /// Convert the retention time to an interpolation index
        /// </summary>
        /// <param name="rt">the retention time</param>
        /// <returns>the index</returns>
        int RtToIndex( float rt )
        {
            // Adding 0.5 before the cast rounds to the nearest point for times at or above
            // _minRetT; below it the cast truncates toward zero.
            return (int) ((rt - _minRetT)/_resolution + 0.5);
        }
        
        /// <summary>
        /// Convert from an index back to a retention time in minutes
        /// </summary>
        /// <param name="index">the index</param>
        /// <returns>retention time</returns>
        float IndexToRT( int index )
        {
            return index*_resolution + _minRetT;
        }
        
        /// <summary>
        /// Add a fragment to the result set
        /// </summary>
        /// <param name="retT">the retention time</param>
        public void AddFragment( float retT )
        {
            int offset = RtToIndex( retT );
            // The shape is centred on the point nearest retT; parts that fall before index 0 or
            // past the end are dropped, not folded back.
            int i = offset - _halfLen;
            for( int j = 0; j < _unitGaussian.Length && i < _rettSum.Length; i++, j++ )
            {
                if( i < 0 ) continue;
                _rettSum[i] += _unitGaussian[j];
            }
        }
        
        /// <summary>
        /// Returns the retention time with the highest summed score, or null
        /// when that score is below the threshold.
        /// </summary>
        /// <returns>the best retention time</returns>
        public float? GetBestRT()
        {
            // With all sums zero best stays -1; a threshold of 0 or below then yields _minRetT
            // minus one resolution step.
            int best = -1;
            float score = 0;
            for( int i = 0; i < _rettSum.Length; i ++ )
            {
                // Strict comparison keeps the earliest index when two points tie for the highest
                // sum.
                if( _rettSum[i] > score )
                {
                    best = i;
                    score = _rettSum[i];
                }
            }
            // now determine if it meet the threshold
            float? value = null;
            if( score >= _threshold ) value = IndexToRT( best );
            return value;
        }
        
        /// <summary>
        /// Get the intesnity at a particular retention time
        /// </summary>
        /// <param name="retT">the retention time</param>
        /// <returns>the summed intensity at the nearest point</returns>
        public float GetIntensity( float retT )
        {
            int index = RtToIndex( retT );
            // Times outside the covered range read the first or last point and do not throw.
            if( index < 0 ) index = 0;
            if( index >= _rettSum.Count() ) index = _rettSum.Count() - 1;
            return _rettSum[index];
        }
        
        /// <summary>
        /// Return the starting retention times where the score last went 
        /// over the threshold and then abruptly dropped
        /// </summary>
        public IEnumerable<float> GetOverThresholdRTs()
        {
            /* Get a list of retention times where the score went over the
             * threshold and then immediately dropped.
             */
            for( int i = 1; i < _rettSum.Length-1; i ++ )
            {
                // A point counts as a local peak when it rises over its left neighbour and is not
                // below its right one; on a flat top only the first point is returned. The first
                // and last points are never tested, and the threshold here is strict, unlike the
                // one in GetBestRT.
                if(_rettSum[i-1] < _rettSum[i] && _rettSum[i] >= _rettSum[i+1] 
                    && _rettSum[i] > _threshold )
                        yield return i*_resolution + _minRetT;
            }
        }
    }
}
