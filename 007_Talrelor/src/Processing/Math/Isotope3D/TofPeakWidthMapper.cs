using Talrelor.Processing.Math.Models;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Peak width of a time-of-flight mass spectrum: at a resolution R the FWHM of a peak at m/z
    /// is m/z / R.
    /// </summary>
    internal class TofPeakWidthMapper : IPeakWidthMapper
    {
        private double _resolution = 1;

        public void SetResolution(double resolution)
        {
            _resolution = resolution;
        }

        public double GetFWHMIndices(double absoluteIndex)
        {
            return GetFWHM(absoluteIndex);
        }

        public double GetFWHM(double value)
        {
            return value / _resolution;
        }
    }
}
