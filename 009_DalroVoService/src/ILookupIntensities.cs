/*
 * Declares one query giving the intensity at any requested m/z value.
 */
namespace DalroVoService
{
    public interface ILookupIntensities
    {
        double Intensity(double mz);
    }
}
