/*
 * Declares a factory giving an m/z intensity lookup for a scan retention time.
 */
namespace DalroVoService
{
    public interface IIntensityLookupFactory
    {
        ILookupIntensities Create(double scanRetentionTime);
    }
}
