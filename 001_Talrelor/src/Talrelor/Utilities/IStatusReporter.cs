/*
 * Defines how long-running work reports its title, errors, progress percentages, descriptions and
 * log or output messages.
 */
using System;

namespace Talrelor.Utilities
{
    public interface IStatusReporter
    {
        string Title { get; set; }
        void ReportError(String error);
        /// <summary>
        /// Step and overall completion are reported as separate percentages.
        /// </summary>
        void ReportProgress(String message, float stepPercentComplete, float overallPercentComplete);
        void ReportProgress(String message, float stepPercentComplete);
        void ReportProgress(float percentComplete);
        void ReportDescription(String description);
        void LogMessage(String message);
        void LogOutputMessage(String message);
        void OutputMessage(String message);
    }
}
