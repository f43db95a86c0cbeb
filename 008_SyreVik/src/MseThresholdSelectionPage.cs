using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Nonlinear.RawDataReader.Interfaces;
using Nonlinear.Rothbury.Core;
using WcfRawDataReaderClient;

namespace SyreVik
{
    /// <summary>
    /// The Apex3D thresholds of the MSe processing: found automatically from a FASTA file, or
    /// entered.
    /// </summary>
    public class MseThresholdSelectionPage : UserControl, IWizardPage
    {
        private readonly ImportWizardParameters parameters;
        private readonly MseThresholdSelectionViewModel viewModel;

        public MseThresholdSelectionPage(ImportWizardParameters parameters)
        {
            this.parameters = parameters;
            viewModel = new MseThresholdSelectionViewModel(new DiskFileInfoFactory(), new SynchronizationContextScheduler(SynchronizationContext.Current), new FeatureSwitches());
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new MseThresholdSelectionView { DataContext = viewModel } });
            viewModel.PropertyChanged += (sender, e) => RaiseValuesChanged(EventArgs.Empty);
        }

        public UserControl PageControl
        {
            get { return this; }
        }

        public bool CanContinue
        {
            get { return viewModel.IsValid; }
        }

        public event EventHandler ValuesChanged;

        private void RaiseValuesChanged(EventArgs e)
        {
            ValuesChanged?.Invoke(this, e);
        }

        public bool IsRelevant
        {
            get
            {
                return parameters.ImportingProduct == ImportingProduct.ApexQe && parameters.AvailableProcessingOptions.IsMseData &&
                       parameters.ApexParameters.PerformMseWorkflow;
            }
        }

        public bool Deactivate(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                parameters.ApexParameters.ThresholdParameters = viewModel.GetValues();
            }
            return true;
        }

        public void Activate(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                viewModel.SetInitialValues(parameters.ApexParameters, parameters.SelectedFolders.Any(folder => new RawFolder(folder.FullName).ContainsDriftTimeFiles()));
                RaiseValuesChanged(EventArgs.Empty);
            }
        }

        public string Title
        {
            get { return Properties.Resources.MseThresholdSelectionPageTitle; }
        }

        public string Subtitle
        {
            get { return Properties.Resources.MseThresholdSelectionPageSubtitle; }
        }
    }
}
