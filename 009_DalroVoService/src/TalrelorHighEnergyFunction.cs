/*
 * Reads a function's scans exactly as TalrelorMSFunction does and marks each one as elevated
 * energy. The two constructors differ only in polarity: one resolves it from the parser by
 * function number, the other takes it directly.
 */
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;

namespace DalroVoService
{
    public class TalrelorHighEnergyFunction : TalrelorMSFunction
    {
        internal TalrelorHighEnergyFunction(IDataAccessFunction functionInfo, ILockMassCorrection lockMassCorrection, IDeadTimeInstrumentScanInformation instrumentInformation, IPolarityParser polarity)
            : base(functionInfo, lockMassCorrection, instrumentInformation, polarity)
        {
        }

        internal TalrelorHighEnergyFunction(IDataAccessFunction functionInfo, ILockMassCorrection lockMassCorrection,
            IDeadTimeInstrumentScanInformation instrumentInformation, Polarity polarity)
			: base(functionInfo, lockMassCorrection, instrumentInformation, polarity)
        {
        }

        public override BinnedScanData CurrentScan(int scanNumber)
        {
            var scanData = base.CurrentScan(scanNumber);
            // Set after the base builds the scan, so whatever level the base assigned is replaced.
            scanData.EnergyLevel = EnergyLevel.Elevated;
            return scanData;
        }
    }
}
