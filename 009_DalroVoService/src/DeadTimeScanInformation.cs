/*
 * Immutable holder that pairs an experiment info text with folder parameters and supplies both
 * through IDeadTimeInstrumentScanInformation, which DeadTimeCorrectionFunctionParameters reads.
 */
using SyreVik;

namespace DalroVoService
{
    public class DeadTimeScanInformation : IDeadTimeInstrumentScanInformation
    {
        public string ExperimentInfoText { get; private set; }
        public DeadTimeCorrectionFolderParameters FolderParameters { get; private set; }

        public DeadTimeScanInformation(string experimentInfoText, DeadTimeCorrectionFolderParameters folderParameters)
        {
            ExperimentInfoText = experimentInfoText;
            FolderParameters = folderParameters;
        }
    }
}
