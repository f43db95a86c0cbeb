/*
 * Declares one lookup: a retention time in minutes gives a spectrum.
 */
namespace DalroVoService
{
    public interface IFindScanByRetentionTime
    {
        IDataAccessSpectrum ScanByRetentionTime(double retentionTimeInMinutes);
    }
}
