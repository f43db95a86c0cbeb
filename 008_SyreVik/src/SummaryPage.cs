/*
 * Shows the final, read-only summary page of an import wizard, built from the
 * ImportWizardParameters object passed in at construction. Each call to Activate rebuilds the
 * summary label from those parameters and then raises ValuesChanged. The summary covers the run
 * count, lock mass calibration and dead-time correction, plus processing parameters for ApexQe MSe
 * imports that run the MSe workflow. The page always reports itself relevant, allows continuing
 * and allows leaving, so it never blocks navigation. The text shows the parameters as they were at
 * the last activation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik.Properties;
using WcfRawDataReaderClient;

namespace SyreVik
{
    /// <summary>
    ///     Last page of the DalroVo wizard merely displays a summary of all the
    ///     options the user has selected.
    /// </summary>
    public class SummaryPage : UserControl, IWizardPage
    {
        #region Fields

        /// <summary>
        /// Only read here, never written. Changes made to it elsewhere show up only at the next
        /// Activate.
        /// </summary>
        private readonly ImportWizardParameters parameters;

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose checks it for null before disposing
        /// it.
        /// </summary>
        private IContainer components;

        private Label _introLabel;

        private Panel _summaryPanel;

        /// <summary>
        /// Its Text is replaced wholesale by UpdateSummaryText. Until the first activation it shows
        /// the designer placeholder "{Summary}".
        /// </summary>
        private Label _summaryLabel;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        ///     Constructor for <see cref="SummaryPage" />.
        /// </summary>
        /// <param name="parameters">Import parameters that influence the display text</param>
        public SummaryPage(ImportWizardParameters parameters)
        {
            // Must run first so the labels exist. The parameters are only stored here, so a null
            // argument would fail later, in Activate.
            InitializeComponent();
            this.parameters = parameters;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Disposes of resources.
        /// </summary>
        /// <param name="disposing">True to dispose of managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, other managed objects must not be touched, so only the base
            // class is disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Implementation of IWizardPage

        /// <summary>
        ///     Gets the UserControl that will be displayed during the processing step.
        /// </summary>
        public UserControl PageControl
        {
            // The page is its own display control.
            get { return this; }
        }

        /// <summary>
        ///     Gets whether navigation is allowed from this page to the next page in the wizard.  This should
        ///     be true if all of the required controls on the page have been filled out.
        /// </summary>
        public bool CanContinue
        {
            // Nothing on this page needs filling in, so continuing is always allowed.
            get { return true; }

        }

        /// <summary>
        ///     Raised when either <see cref="IWizardPage.CanContinue" /> or <see cref="IWizardPage.IsRelevant" />
        ///     changes.
        /// </summary>
        public event EventHandler ValuesChanged;

        private void RaiseValuesChanged(EventArgs e)
        {
            // Copying to a local first means a handler removed between the null check and the call
            // cannot cause a NullReferenceException.
            EventHandler handler = ValuesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        ///     Gets whether the page is relevant to ProteomicsWizardHost.  If relevance changes during wizard
        ///     execution, the host will raise the ValuesChanged event to cause the wizard to be recreated.
        /// </summary>
        public bool IsRelevant
        {
            get { return true; }
        }

        /// <summary>
        ///     Performs any necessary actions when navigating away from the page.
        /// </summary>
        /// <param name="direction">Direction of navigation taking place</param>
        /// <returns>True to allow navigation to one of the other pages.</returns>
        public bool Deactivate(WizardDirection direction)
        {
            // Leaving is allowed in either direction, with no checks.
            return true;
        }

        /// <summary>
        ///     Performs any necessary actions when navigating to the page.
        /// </summary>
        /// <param name="direction">Direction of navigation taking place</param>
        public void Activate(WizardDirection direction)
        {
            // The text is rebuilt before the event is raised, so handlers see the page already
            // updated.
            UpdateSummaryText();
            RaiseValuesChanged(EventArgs.Empty);
        }

        private void UpdateSummaryText()
        {
            // The first line pluralises by count. For example, 1 folder gives "1 run selected for
            // import.", while 3 gives "3 runs", and 0 also gives "0 runs".
            var textBuilder = new StringBuilder();
            
            // Count() enumerates the sequence and throws ArgumentNullException if SelectedFolders
            // is null.
            int numSelectedFolders = parameters.SelectedFolders.Count();
            textBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "{0} {1} selected for import.", 
                                                 numSelectedFolders, numSelectedFolders == 1 ? "run" : "runs"));
            textBuilder.AppendLine();

            AppendLockMassSummary(textBuilder);

            // This separator is appended even when AppendDeadTimeSummary writes nothing, which
            // leaves a blank line in that case.
            textBuilder.AppendLine();
            AppendDeadTimeSummary(textBuilder);

            // Short-circuit evaluation means ApexParameters is read only for ApexQe imports of MSe
            // data.
            if (parameters.ImportingProduct == ImportingProduct.ApexQe &&
                    parameters.AvailableProcessingOptions.IsMseData && parameters.ApexParameters.PerformMseWorkflow)
            {
                textBuilder.AppendLine();
                AppendApexParametersSummary(textBuilder);
            }

            
            _summaryLabel.Text = textBuilder.ToString();
        }

        private void AppendLockMassSummary(StringBuilder summaryBuilder)
        {
            summaryBuilder.Append("Lock mass calibration: ");
            // When no run can be corrected, the user's UseLockMassCalibration choice is not shown.
            // A reason line is shown instead.
            if (parameters.AvailableProcessingOptions.CanFolderBeLockMassCorrected == Coverage.None)
            {
                // The reason depends on coverage. If no run has the function, the message says so.
                // If every run was already corrected, it says that. Any mix gets the combined
                // message.
                if (parameters.AvailableProcessingOptions.FolderHasLockMassFunction == Coverage.None)
                {
                    summaryBuilder.AppendLine("Runs do not contain lock mass calibration data.");
                }
                else if (parameters.AvailableProcessingOptions.FoldersHaveHadLockMassCalibrationApplied == Coverage.All)
                {
                    summaryBuilder.AppendLine("Real-time lock mass correction has been performed.");
                }
                else
                {
                    summaryBuilder.AppendLine("Runs do not contain lock mass calibration data, or have been real-time lock mass corrected.");
                }
            }
            else if (parameters.UseLockMassCalibration)
            {
                summaryBuilder.AppendLine("Yes");
                // F4 fixes four decimals using the current culture's separator. For example,
                // 500.25 prints as "500.2500".
                summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Lock mass m/z: {0:F4}", parameters.LockMassValue));
            }
            else
            {
                summaryBuilder.AppendLine("No");
            }
        }

        private void AppendApexParametersSummary(StringBuilder summaryBuilder)
        {
            summaryBuilder.Append("Processing parameters: ");
            // Non-custom parameters collapse to the single line "default values" after the
            // heading.
            if (parameters.CustomApexParameters)
            {
                summaryBuilder.AppendLine();
                // The mode is compared with ApexThresholdMode.Manual below, so it is formatted as
                // that enum's member name.
                summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Threshold mode: {0}",
                    parameters.ApexParameters.ThresholdParameters.ThresholdMode));

                // Manual mode lists the numeric thresholds. Any other mode lists the FASTA and
                // digest settings instead. In both branches, null entries are skipped.
                if (parameters.ApexParameters.ThresholdParameters.ThresholdMode == ApexThresholdMode.Manual)
                {
                    if (parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold != null)
                    {
                        summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Low energy threshold: {0}",
                                                                parameters.ApexParameters.ThresholdParameters.
                                                                    LowEnergyThreshold.Value));
                    }
                    if (parameters.ApexParameters.ThresholdParameters.ElevatedEnergyThreshold != null)
                    {
                        summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Elevated energy threshold: {0}",
                                                                parameters.ApexParameters.ThresholdParameters.
                                                                    ElevatedEnergyThreshold.Value));
                    }
                }
                else
                {
                    // Empty or whitespace-only paths are omitted.
                    if (!string.IsNullOrWhiteSpace(parameters.ApexParameters.ThresholdParameters.FastaFile))
                    {
                        summaryBuilder.AppendLine("    FASTA file: " + parameters.ApexParameters.ThresholdParameters.FastaFile);
                    }

                    if (parameters.ApexParameters.ThresholdParameters.FastaParsingRules != null)
                    {
                        summaryBuilder.AppendLine("    FASTA parsing rules: " + parameters.ApexParameters.ThresholdParameters.FastaParsingRules.Description);
                    }

                    if (parameters.ApexParameters.ThresholdParameters.DigestReagent != null)
                    {
                        summaryBuilder.AppendLine("    Digest reagent: " + parameters.ApexParameters.ThresholdParameters.DigestReagent.Name);
                    }
                }

                

                // The elution bounds are printed in both threshold modes. Each bound is
                // independent and omitted when null.
                if (parameters.ApexParameters.ElutionParameters.ElutionStart != null)
                {
                    summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Elution start: {0} min",
                                                          parameters.ApexParameters.ElutionParameters.ElutionStart.Value));
                }
                if (parameters.ApexParameters.ElutionParameters.ElutionEnd != null)
                {
                    summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Elution end: {0} min",
                                                          parameters.ApexParameters.ElutionParameters.ElutionEnd.Value));
                }
            }
            else
            {
                summaryBuilder.AppendLine("default values");
            }
        }

        private void AppendDeadTimeSummary(StringBuilder summaryBuilder)
        {
            // When no run can be dead-time corrected, the whole section, heading included, is left
            // out.
            if (parameters.AvailableProcessingOptions.CanFoldersBeDeadTimeCorrected == Coverage.None)
            {
                return;
            }

            summaryBuilder.Append("Dead-time correction: ");
            if (parameters.ApplyDeadTimeCorrection)
            {
                summaryBuilder.AppendLine("Yes");
                // Each constant is listed only when its coverage is not None, meaning some or all
                // runs lack that value. Values use F4, so 1.2 prints as "1.2000".
                if (parameters.AvailableProcessingOptions.AreFoldersMissingLteff != Coverage.None)
                {
                    summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Lteff: {0:F4}", parameters.Lteff));
                }
                if (parameters.AvailableProcessingOptions.AreFoldersMissingVeff != Coverage.None)
                {
                    summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Veff: {0:F4}", parameters.Veff));
                }
                if (parameters.AvailableProcessingOptions.AreFoldersMissingResolution != Coverage.None)
                {
                    summaryBuilder.AppendLine(string.Format(CultureInfo.CurrentCulture, "    Resolution: {0:F4}", parameters.Resolution));
                }
            }
            else
            {
                summaryBuilder.AppendLine("No");
            }
        }

        /// <summary>
        ///     Gets the wizard page title.
        /// </summary>
        public string Title
        {
            // The title comes from the project resources, not from a literal string.
            get { return Resources.SummaryPageTitle; }
        }

        /// <summary>
        ///     Gets the wizard page subtitle.
        /// </summary>
        public string Subtitle
        {
            get { return Resources.SummaryPageSubtitle; }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// This is designer layout. The intro label is docked at the top at 23 px high. The panel
        /// fills the rest with an 11 px left padding, and the summary label fills the panel.
        /// </summary>
        private void InitializeComponent()
        {
            _introLabel = new Label();
            _summaryPanel = new Panel();
            _summaryLabel = new Label();
            _summaryPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _introLabel
            // 
            _introLabel.Dock = DockStyle.Top;
            _introLabel.Location = new Point(0, 0);
            _introLabel.Name = "_introLabel";
            _introLabel.Size = new Size(462, 23);
            _introLabel.TabIndex = 0;
            _introLabel.Text = "Your runs are ready to be imported. Please review the options below.";
            // 
            // _summaryPanel
            // 
            _summaryPanel.Controls.Add(_summaryLabel);
            _summaryPanel.Dock = DockStyle.Fill;
            _summaryPanel.Location = new Point(0, 23);
            _summaryPanel.Name = "_summaryPanel";
            _summaryPanel.Padding = new Padding(11, 0, 0, 0);
            _summaryPanel.Size = new Size(462, 251);
            _summaryPanel.TabIndex = 1;
            // 
            // _summaryLabel
            // 
            _summaryLabel.Dock = DockStyle.Fill;
            _summaryLabel.Location = new Point(11, 0);
            _summaryLabel.Name = "_summaryLabel";
            _summaryLabel.Size = new Size(451, 251);
            _summaryLabel.TabIndex = 2;
            _summaryLabel.Text = "{Summary}";
            // 
            // SummaryPage
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            Controls.Add(_summaryPanel);
            Controls.Add(_introLabel);
            Name = "SummaryPage";
            Size = new Size(462, 274);
            _summaryPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
