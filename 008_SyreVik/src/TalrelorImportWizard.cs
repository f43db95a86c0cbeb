/*
 * Builds the import wizard as a fixed sequence of seven pages, all sharing one
 * ImportWizardParameters instance. Finishing runs the base finish step first and then saves the
 * settings.
 */
using WcfRawDataReaderClient;

namespace SyreVik
{
    public class TalrelorImportWizard : ImportWizard
    {
        public TalrelorImportWizard(ImportWizardParameters parameters)
        {
            _parameters = parameters;
            AddPage(new SelectSampleFoldersPage(_parameters));
            AddPage(new LockMassCalibrationPage(_parameters));
            AddPage(new DeadTimeCorrectionPage(_parameters));
            AddPage(new MseWorkflowSelectionPage(_parameters));
            AddPage(new MseThresholdSelectionPage(_parameters));
            AddPage(new MseElutionLimitsSelectionPage(_parameters));
            AddPage(new SummaryPage(_parameters));
        }
        /// <summary>
        /// Settings are saved only on finish, not when the wizard is cancelled.
        /// </summary>
        protected override void OnFinish()
        {
            base.OnFinish();
            _parameters.SaveSettings();
        }
        private readonly ImportWizardParameters _parameters;
    }
}
