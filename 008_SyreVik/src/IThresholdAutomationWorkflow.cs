/*
 * Automates threshold choice for a raw folder, given a window finder and a pair selector, and
 * returns success. It can also delete background processing data.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IThresholdAutomationWorkflow
    {
        bool RunAutomatedThresholdWorkflow(
            IDirectoryInfo rawFolder,
            ProcessingParameters parameters,
            IRetentionTimeWindowFinder retentionTimeWindowFinder,
            IThresholdPairSelector tresholdPairSelector);

        void DeleteBackgroundProcessingData();
    }
}
