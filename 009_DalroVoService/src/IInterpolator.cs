/*
 * Declares one query: the intensity at a given m/z value.
 */
namespace DalroVoService
{
    public interface IInterpolator
    {
        double Intensity(double mz);
    }
}
