using System;
using System.IO;
using System.Threading;

using Talrelor.Processing.Math.Isotope3D;

namespace Talrelor.Utilities
{
    /// <summary>
    /// Wraps an IStatusReporter and presents it as an IStatusReporter
    /// </summary>
    public class StatusReporterAdapter : IStatusReporter
    {
        /// <summary>
        /// Every IStatusReporter call is forwarded to the wrapped reporter. The only state kept
        /// here is the iteration counter used by IncrementProgress.
        /// </summary>
        private readonly IStatusReporter _reporter;

        private int _iterationCount;
        /// <summary>
        /// Defaults of 1 mean that IncrementProgress called before SetupProgressIteration reports
        /// on every call, and any count of 1 or more shows 100%.
        /// </summary>
        private int _totalReportCount = 1;
        private int _moduloReportCount = 1;

        /// <summary>
        /// Initialize wrapper around another <c>IStatusReporter</c>
        /// </summary>
        /// <param name="reporter">The <c>IStatusReporter</c> to wrap</param>
        public StatusReporterAdapter(IStatusReporter reporter)
        {
            this._reporter = reporter;
        }

        /// <summary>
        /// Initialize wrapper around another <c>IStatusReporter</c>
        /// </summary>
        /// <param name="title">Title for this reporter instance</param>
        /// <param name="reporter">The <c>IStatusReporter</c> to wrap</param>
        public StatusReporterAdapter(string title, IStatusReporter reporter)
        {
            this._reporter = reporter;
            // This sets the title on the wrapped instance itself, so other holders of that
            // reporter see it too. A null reporter throws here.
            this._reporter.Title = title;
        }

        /// <summary>
        /// Initialize a wrapped <c>ConsoleStatusReporter</c>
        /// </summary>
        public StatusReporterAdapter(string title, string logFilename, TextWriter stdOut, TextWriter stdErr)
        {
            this._reporter = new ConsoleStatusReporter(title, logFilename, stdOut, stdErr);
        }
        /// <summary>
        /// Initialize a wrapped <c>ConsoleStatusReporter</c>
        /// </summary>
        public StatusReporterAdapter(string title, StreamWriter logFile, TextWriter stdOut, TextWriter stdErr)
        {
            this._reporter = new ConsoleStatusReporter(title, logFile, stdOut, stdErr);
        }

        #region IStatusReporter Members

        /// <summary>
        /// Title to show on status screen
        /// </summary>
        public string Title
        {
            get
            {
                return _reporter.Title;
            }
            set
            {
                _reporter.Title = value;
            }
        }

        /// <summary>
        /// Print a standard-error style message
        /// </summary>
        /// <param name="error">the error to display</param>
        public void ReportError(string error)
        {
            _reporter.ReportError(error);
        }

        /// <summary>
        /// Status reporting interface
        /// </summary>
        /// <param name="message">short description of current operation</param>
        /// <param name="stepPercentComplete">percent of current operation completed</param>
        /// <param name="overallPercentComplete">overall percentage of steps completed</param>
        public void ReportProgress(string message, float stepPercentComplete, float overallPercentComplete)
        {
            _reporter.ReportProgress(message, stepPercentComplete, overallPercentComplete);
        }

        /// <summary>
        /// Status reporting interface
        /// </summary>
        /// <param name="message">short description of current operation</param>
        /// <param name="stepPercentComplete">percent of current operation completed</param>
        public void ReportProgress(string message, float stepPercentComplete)
        {
            _reporter.ReportProgress(message, stepPercentComplete);
        }

        /// <summary>
        /// Status reporting interface
        /// </summary>
        /// <param name="percentComplete">overall percentage of steps completed</param>
        public void ReportProgress(float percentComplete)
        {
            _reporter.ReportProgress(percentComplete);
        }

        /// <summary>
        /// Status reporting interface
        /// </summary>
        /// <param name="description">Description of work being done on current step</param>
        public void ReportDescription(string description)
        {
            _reporter.ReportDescription(description);
        }

        /// <summary>
        /// Status reporting interface
        /// </summary>
        /// <param name="format">Formating string for the items</param>
        /// <param name="items">Items as expressed by format</param>
        public void ReportDescription(string format, params object[] items)
        {
            // Formatting happens here, so the wrapped reporter gets a finished string and a bad
            // format throws from this call.
            _reporter.ReportDescription(String.Format(format, items));
        }
        /// <summary>
        /// Additional reporting interface
        /// </summary>
        /// <param name="message">Message to add to log file</param>
        public void LogMessage(string message)
        {
            _reporter.LogMessage(message);
        }
        /// <summary>
        /// Additional reporting interface
        /// </summary>
        /// <param name="format">Formating string for the items</param>
        /// <param name="items">Items as expressed by format</param>
        public void LogMessage(string format, params object[]items)
        {
            LogMessage(String.Format(format, items));
        }

        /// <summary>
        /// Log a output message
        /// </summary>
        /// <param name="message">the message to send to log and output file</param>
        public void LogOutputMessage(string message)
        {
            _reporter.LogOutputMessage(message);
        }
        /// <summary>
        /// Log a output message
        /// </summary>
        /// <param name="format">Formating string for the items</param>
        /// <param name="items">Items as expressed by format</param>
        public void LogOutputMessage(string format, params object[] items)
        {
            _reporter.LogOutputMessage(String.Format(format, items));
        }

        /// <summary>
        /// Output a message not sent to the log file
        /// </summary>
        /// <param name="message">message to send to output file</param>
        public void OutputMessage(string message)
        {
            _reporter.OutputMessage(message);
        }
        /// <summary>
        /// Output a message not sent to the log file
        /// </summary>
        /// <param name="format">Formating string for the items</param>
        /// <param name="items">Items as expressed by format</param>
        public void OutputMessage(string format, params object[] items)
        {
            _reporter.OutputMessage(String.Format(format, items));
        }

        #endregion

        /// <summary>
        /// Initialize the parameters for IncrementProgress
        /// </summary>
        /// <param name="reportOnPctTotal">Percentage of total iterations to do Reprot</param>
        /// <param name="total"></param>
        public void SetupProgressIteration(Single reportOnPctTotal, int total)
        {
            // The valid range is more than 0 and at most 100 percent.
            if ((reportOnPctTotal <= 0.0) || (reportOnPctTotal > 100.0))
                throw new ArgumentOutOfRangeException("reportOnPctTotal", reportOnPctTotal, "must be greater than 0% and not greater than 100%");

            // Total is kept at 1 or more, so the percentage division never divides by zero.
            if (total < 1)
                total = 1;

            _totalReportCount = total;
            _iterationCount = 0;
            // For example, total 250 at 10% gives a step of 25, so reports land at 10%, 20% ...
            // 100%. Math.Round rounds halves to even, so total 5 at 10% gives round(0.5) = 0.
            _moduloReportCount = (int)Math.Round((_totalReportCount * reportOnPctTotal) / 100);
            // A zero step would make the modulo in IncrementProgress divide by zero, so it becomes
            // 1.
            if (_moduloReportCount == 0)
                ++_moduloReportCount;

            // This resets the display to 0% for the new run.
            _reporter.ReportProgress(0.0F);
        }

        public void IncrementProgress()
        {
            // Interlocked allows calls from several threads. The returned value decides whether
            // this call reports.
            int iteration = Interlocked.Increment(ref _iterationCount);
            if (iteration % _moduloReportCount == 0)
            {
                // This reads the shared counter again, which other threads may have moved past
                // iteration. The clamp keeps the value within 0..100 when calls run past total.
                float pctComplete = ((float)_iterationCount * 100) / _totalReportCount;
                if (pctComplete < 0.0F)
                    pctComplete = 0.0F;
                else if (pctComplete > 100.0F)
                    pctComplete = 100.0F;
                this.ReportProgress(pctComplete);
            }
        }
    }
}
