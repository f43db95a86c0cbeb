using DtCorrectWrap.UnsafeStructures;

namespace DtCorrectWrap
{
    public class DeadTimeCorrection : IDeadTimeCorrection
    {
        private float _scanTime;
        private float _pushFreq;
        private float _lteff;
        private float _veff;
        private float _resolution;
        private float _NPmultiplier;

        public DeadTimeCorrection(double scanTime, double pushFreq, double lteff, double veff, double resolution)
        {
            // Each setting is narrowed to float, so precision beyond single precision is lost.
            this._scanTime = (float)scanTime;
            this._pushFreq = (float)pushFreq;
            this._lteff = (float)lteff;
            this._veff = (float)veff;
            this._resolution = (float)resolution;
        }
    }

}
