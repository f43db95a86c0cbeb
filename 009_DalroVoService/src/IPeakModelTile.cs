using System.Collections.Generic;
using WcfRawDataReaderService;

namespace DalroVoService
{
    /// <summary>
    /// A run of peak scans, indexed by trace.
    /// </summary>
    public interface IPeakModelTile
    {
        int StartTraceIndex { get; }

        int EndTraceIndex { get; }

        PeakModelScan LastTrace { get; }

        IEnumerable<PeakModel> Spectrum(int traceIndex);

        int PeakCount();
    }
}
