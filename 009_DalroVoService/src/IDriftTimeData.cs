using System;
using WcfRawDataReaderService;

namespace DalroVoService
{
    /// <summary>
    /// The peaks of one scan, one set a drift-time bin.
    /// </summary>
    public interface IDriftTimeData
    {
        int NumberOfBins { get; }

        Range<float> MzRange { get; }

        MzIntensityData Measurements(int binIndex);

        IDriftTimeData CalibrateMassValues(Func<float, float> massCalibration);

        MzIntensityData MeasurementsForAllBinsMerged();
    }
}
