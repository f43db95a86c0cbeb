/*
 * Exposes scan experiment info text with its dead-time folder parameters.
 */
namespace SyreVik
{
    public interface IDeadTimeInstrumentScanInformation
    {
        string ExperimentInfoText { get; }
        DeadTimeCorrectionFolderParameters FolderParameters { get; }
    }
}
