/*
 * Maps a position on the mobility axis to an expected peak width, interpolating linearly from
 * fwhmStart at index 0 to fwhmEnd at axisLength and clamping the index to that range. Example:
 * start 2, end 6 and length 200 give 4 at index 100.
 */
namespace Talrelor.Processing.Math.Isotope3D
{
    internal class MobilityPeakWidthMapper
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

        public float GetFWHMIndices(float fIndex)
        {
            if (fIndex < 0)
                fIndex = 0;
            if (fIndex > _axisLength)
                fIndex = _axisLength;
            return _fwhmStart + fIndex * _fwhmPerIndex;
        }
    }
}
