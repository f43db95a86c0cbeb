namespace Talrelor.Processing.Math.Isotope3D
{
    using System;
    using System.Threading;
    using Talrelor.Utilities;

    /// <summary>
    /// This class simplifies the common code pattern of reporting status using the IStatusReporter interface.
    /// It provides common patterns that can be done using only the loopCount, totalCount, and pctToReport,
    /// typical tasks used all over the place in this project when reporting status of some algorithm.
    /// </summary>
    public class StatusReporterAdapter
    {
        /// <summary>
        /// A null reporter is not checked here. Every forwarding call would then throw.
        /// </summary>
        private readonly IStatusReporter _reporter;
        private int _iterationCount;

        // Don't divide by zero, so this is initialized to 1
        private int _totalReportCount = 1;
        private int _moduloReportCount = 1;

        /// <summary>
        /// Initializes a new instance of the StatusReporterAdapter class.
        /// </summary>
        /// <param name="reporter">The status reporter to encapsulate.</param>
        public StatusReporterAdapter(IStatusReporter reporter)
        {
            _reporter = reporter;
        }

        /// <summary>
        /// Initializes a new instance of the StatusReporterAdapter class.
        /// </summary>
        /// <param name="title">The title of the job to be reported on the status bar.</param>
        /// <param name="reporter">The status reporter to encapsulate.</param>
        public StatusReporterAdapter(string title, IStatusReporter reporter)
        {
            _reporter = reporter;
        }

        #region IStatusReporter Members
        /// <summary>Reports an error</summary>
        /// <param name="error">The error message</param>
        public void ReportError(string error)
        {
            _reporter.ReportError(error);
        }

        /// <summary>Reports the progress of the operation</summary>
        /// <param name="message">The message</param>
        /// <param name="stepPercentComplete">The percentage complete for the
        /// current step in the operation</param>
        /// <param name="overallPercentComplete">The total percentage complete of the
        /// entire operation.</param>
        public void ReportProgress(
            string message,
            float stepPercentComplete,
            float overallPercentComplete)
        {
            _reporter.ReportProgress(message, stepPercentComplete, overallPercentComplete);
        }

        /// <summary>Reports the progress of the step in the operation</summary>
        /// <param name="message">The message</param>
        /// <param name="stepPercentComplete">The percentage complete for the
        /// current step in the operation</param>
        public void ReportProgress(string message, float stepPercentComplete)
        {
            _reporter.ReportProgress(message, stepPercentComplete);
        }

        /// <summary>Reports the progress of the step in the operation</summary>
        /// <param name="percentComplete">The percentage complete for the
        /// current step in the operation</param>
        public void ReportProgress(float percentComplete)
        {
            _reporter.ReportProgress(percentComplete);
        }

        /// <summary>Reports the description of the operation</summary>
        /// <param name="message">The message (ususually a Title) </param>
        public void ReportDescription(string message)
        {
            _reporter.ReportDescription(message);
        }

        /// <summary>
        /// Log a text message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void LogMessage(string message)
        {
            _reporter.LogMessage(message);
        }

        /// <summary>
        /// Log a message of the output.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void LogOutputMessage(string message)
        {
            _reporter.LogOutputMessage(message);
        }

        /// <summary>
        /// Output a text message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public void OutputMessage(string message)
        {
            _reporter.OutputMessage(message);
        }

        #endregion
        #region IProgressReporter Members

        /// <summary>
        /// Note:  Sets up an variable in order to break this statusreporter into iterations
        /// for parallel processing.
        /// </summary>
        /// <param name="reportOnPctTotal">Reports progress between 0-100%</param>
        /// <param name="total">The total number of iterations (e.g. length of IENumerable) to do.</param>
        public void SetupProgressIteration(float reportOnPctTotal, int total)
        {
            // Validate the input.
            if ((reportOnPctTotal <= 0) || (reportOnPctTotal > 100))
            {
                throw new ArgumentOutOfRangeException("reportOnPctTotal", reportOnPctTotal, "must be greater than 0% and not greater than 100%");
            }

            if (total < 1)
            {
                total = 1;
            }

            // A total below 1 is raised to 1, which makes any call to IncrementProgress report
            // 100%.
            this._totalReportCount = total;
            this._iterationCount = 0;
            // The report step is this share of the iterations. For example, 5% of 200 gives a
            // report every 10 increments. Rounding to zero is raised to 1 so the modulo below
            // never divides by zero.
            this._moduloReportCount = (int)Math.Round((reportOnPctTotal * total) / 100);
            if (this._moduloReportCount == 0)
            {
                this._moduloReportCount++;
            }

            this._reporter.ReportProgress(0);
        }

        /// <summary>
        /// Note: This function helps the statusReporter accomplish its job of iterativeing through
        /// and returning a status of how much work has completed out of the total iterations.
        /// Call this function even if the for loop has completed.  Calling from all loops
        /// will help ensure accurate progress is being reported.
        /// </summary>
        public void IncrementProgress()
        {
            // Add atomic update for parallelism.
            var localCount = Interlocked.Increment(ref _iterationCount);

            if ((localCount % this._moduloReportCount) == 0)
            {
                // This reads the shared field again rather than localCount, so a parallel
                // increment may already be included. Clamping keeps the reported value between 0
                // and 100 even past the total.
                var overall = (this._iterationCount * 100f / this._totalReportCount);
                if (overall < 0)
                {
                    overall = 0;
                }
                else if (overall > 100)
                {
                    overall = 100;
                }

                this.ReportProgress(overall);
            }
        }
        #endregion
    }
}
