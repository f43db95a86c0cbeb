/*
 * Maps a fractional axis index to a peak width by linear interpolation, from fwhmStart at index 0
 * to fwhmEnd at axisLength.
 */
using System;
namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    ///  mapping index of output spectrum vector to mobility mass axis
    /// </summary>
    public class MobilityPeakWidthMapper
    {
        private float _fwhmStart;
        private float _fwhmEnd;
        private float _fwhmPerIndex;
        private int _axisLength;

        public MobilityPeakWidthMapper(float fwhmStart, float fwhmEnd, int axisLength)
        {
            _fwhmStart = fwhmStart;
            _fwhmEnd = fwhmEnd;
            _axisLength = axisLength;
            _fwhmPerIndex = (_fwhmEnd - _fwhmStart) / axisLength;
        }

        /// <summary>
        /// Indices are clamped to the range 0 to axisLength. For example, with start 1, end 3 and
        /// length 100, index 50 gives 2.0 and index 150 gives 3.0.
        /// </summary>
        public float GetFWHMIndices(float fIndex)
        {
            if (fIndex < 0) fIndex = 0;
            if (fIndex > _axisLength) fIndex = _axisLength;

            return _fwhmStart + fIndex * _fwhmPerIndex;
        }
    }
}
