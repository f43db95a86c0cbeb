/*
 * Receives a settable Title along with errors, descriptions, progress and log or output text.
 */
namespace Talrelor.Utilities
{
    public interface IStatusReporter
    {
        string Title { get; set; }

        void ReportError(string error);

        /// <summary>
        /// Progress can be sent with a message and both step and overall percentages, with a
        /// message and a step percentage only, or as a bare percentage.
        /// </summary>
        void ReportProgress(string message, float stepPercentComplete, float overallPercentComplete);

        void ReportProgress(string message, float stepPercentComplete);

        void ReportProgress(float percentComplete);

        void ReportDescription(string description);

        void LogMessage(string message);

        void LogOutputMessage(string message);

        void OutputMessage(string message);
    }
}
