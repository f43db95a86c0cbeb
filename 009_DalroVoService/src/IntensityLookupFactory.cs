/*
 * Builds an intensity lookup for whatever scan the finder returns for a retention time, so each
 * Create call reads and copies that scan's merged measurements again.
 */
namespace DalroVoService
{
    public class IntensityLookupFactory : IIntensityLookupFactory
    {
        readonly IFindScanByRetentionTime scanFinder;

        public IntensityLookupFactory(IFindScanByRetentionTime scanFinder)
        {
            this.scanFinder = scanFinder;
        }

        public ILookupIntensities Create(double scanRetentionTime)
        {
            return new IntensityLookup(this.scanFinder.ScanByRetentionTime(scanRetentionTime));
        }
    }
}
