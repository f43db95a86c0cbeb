using System.Windows;
using DtCorrectWrap.UnsafeStructures;
namespace DtCorrectWrap
{
    public class CCSCalibrationFitterWrapper
    {
        /// <summary>
        /// Holds no state, so construction has nothing to set up.
        /// </summary>
        public CCSCalibrationFitterWrapper()
        {
        }
    }
}
