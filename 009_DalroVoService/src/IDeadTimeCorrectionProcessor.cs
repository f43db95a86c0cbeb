using System;
using WcfRawDataReaderService;

namespace DalroVoService
{
    /// <summary>
    /// Post-processes the peaks that the client detected in one scan.
    /// </summary>
    public interface IDeadTimeCorrectionProcessor
    {
        RemoteSideProcessedMSScan ProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas, float[] higherAreas, TimeSpan retentionTime);

        RemoteSideProcessedMsmsScan ProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber, double precursorMZ);
    }
}
