/*
 * Maps a position on the mobility axis to a peak width (FWHM) by linear interpolation, from
 * fwhmStart at index 0 to fwhmEnd at axisLength.
 */
using System;

namespace Talrelor.Processing.Math.Isotope3D
{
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

            // For example, start 2, end 6 and length 100 give 0.04 per index.
            _fwhmPerIndex = (_fwhmEnd - _fwhmStart) / axisLength;
        }

        public float GetFWHMIndices(float fIndex)
        {
          // The index is clamped to [0, axisLength], so index 150 in the example above returns 6.
          if (fIndex < 0)
          {
            fIndex = 0;
          }

          if (fIndex > _axisLength)
          {
            fIndex = _axisLength;
          }
          return _fwhmStart + fIndex * _fwhmPerIndex;
        }
    }
}
