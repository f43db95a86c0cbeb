/*
 * A function whose scans are skipped: CurrentScan always returns null, so callers get no scan data
 * from it, whatever scan number they ask for.
 */
using Nonlinear.Atlanta;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;

namespace DalroVoService
{
    public class TalrelorIgnoredFunction : TalrelorFunction
    {
        internal TalrelorIgnoredFunction(IDataAccessFunction functionInfo, IDeadTimeInstrumentScanInformation instrumentInformation)
			: base(functionInfo, instrumentInformation)
        {
        }

        public override BinnedScanData CurrentScan(int scanNumber)
        {
            return null;
        }
    }
}
