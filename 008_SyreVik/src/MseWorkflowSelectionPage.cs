using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderClient;

namespace SyreVik
{
    /// <summary>
    /// Asks whether MSe data imported for Ion Accounting gets its background processing.
    /// </summary>
    public class MseWorkflowSelectionPage : UserControl, IWizardPage
    {
        private readonly ImportWizardParameters parameters;
        private readonly MseWorkflowSelectionView view = new MseWorkflowSelectionView();

        public MseWorkflowSelectionPage(ImportWizardParameters parameters)
        {
            this.parameters = parameters;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = view });
            view.ViewModel.PropertyChanged += (sender, e) => RaiseValuesChanged(EventArgs.Empty);
        }

        public UserControl PageControl
        {
            get { return this; }
        }

        public bool CanContinue
        {
            get { return true; }
        }

        public event EventHandler ValuesChanged;

        private void RaiseValuesChanged(EventArgs e)
        {
            ValuesChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only Ion Accounting imports of MSe data are processed in the background.
        /// </summary>
        public bool IsRelevant
        {
            get { return parameters.ImportingProduct == ImportingProduct.ApexQe && parameters.AvailableProcessingOptions.IsMseData; }
        }

        public bool Deactivate(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                parameters.ApexParameters.PerformMseWorkflow = view.ViewModel.GetValues().PerformMseWorkflow;
            }
            return true;
        }

        public void Activate(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                view.ViewModel.SetInitialValues(parameters.ApexParameters, parameters.SelectedFolders.Any(folder => new RawFolder(folder.FullName).ContainsDriftTimeFiles()));
                RaiseValuesChanged(EventArgs.Empty);
            }
        }

        public string Title
        {
            get { return Properties.Resources.MseWorkflowSelectionPageTitle; }
        }

        public string Subtitle
        {
            get { return Properties.Resources.MseWorkflowSelectionPageSubtitle; }
        }
    }
}
