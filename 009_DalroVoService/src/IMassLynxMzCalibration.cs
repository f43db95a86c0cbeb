/*
 * Declares one mapping from an uncalibrated m/z value to its calibrated value.
 */
namespace DalroVoService
{
    public interface IMassLynxMzCalibration
    {
        double Calibrate(double uncalibratedMz);
    }
}
