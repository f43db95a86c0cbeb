namespace Talrelor.Utilities
{
    /// <summary>Interface class defining methods and properties that can be 
    /// expected by classes that need to report messages, errors or status.</summary>
    public interface IStatusReporter
    {
        /// <summary>Get and set the title of this object; may sometimes be used by a consumer.</summary>
        string Title { get; set; }

        /// <summary>Report an error to the consumer, with additional possible graphical consequence.</summary>
        /// <param name="error">The error message.</param>
        void ReportError(string error);

        /// <summary>Report progress to the consumer, including percentage and overall progress.</summary>
        /// <param name="message">The message.</param>
        /// <param name="stepPercentComplete">[Mandatory] Percent complete including modulo this task.</param>
        /// <param name="overallPercentComplete">[Optional] Percent complete including modulo the entire program.</param>
        void ReportProgress(string message, float stepPercentComplete, float overallPercentComplete);

        /// <summary>Report progress to the consumer.</summary>
        /// <remarks>Default implementation for the optional overallPercentComplete argument.</remarks>
        /// <param name="message">The message.</param>
        /// <param name="stepPercentComplete">Percent complete including modulo this task.</param>
        void ReportProgress(string message, float stepPercentComplete);

        /// <summary>Report progress to the consumer.</summary>
        /// <remarks>Default message and overallPercentComplete argument.</remarks>
        /// <param name="percentComplete">Percent complete including modulo this task.</param>
        void ReportProgress(float percentComplete);

        /// <summary>For debugging.</summary>
        /// <param name="description">The message.</param>
        void ReportDescription(string description);

        /// <summary>Output a message just to the log and not to the output window.</summary>
        /// <param name="message">The message.</param>
        void LogMessage(string message);

        /// <summary>For the output messages window.</summary>
        /// <param name="message">The message.</param>
        void LogOutputMessage(string message);

        /// <summary>For the output messages window.</summary>
        /// <param name="message">The message.</param>
        void OutputMessage(string message);
    }
}
