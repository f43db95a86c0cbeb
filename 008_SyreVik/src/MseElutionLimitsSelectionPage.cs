using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderClient;

namespace SyreVik
{
    /// <summary>
    /// The retention time range the MSe processing works within.
    /// </summary>
    public class MseElutionLimitsSelectionPage : UserControl, IWizardPage
    {
        private readonly ImportWizardParameters parameters;
        private readonly MseElutionLimitsSelectionViewModel viewModel = new MseElutionLimitsSelectionViewModel();

        public MseElutionLimitsSelectionPage(ImportWizardParameters parameters)
        {
            this.parameters = parameters;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new MseElutionLimitsSelectionView { DataContext = viewModel } });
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
                parameters.ApexParameters.ElutionParameters = viewModel.GetValues();
            }
            return true;
        }

        public void Activate(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                viewModel.SetInitialValues(parameters.ApexParameters);
                RaiseValuesChanged(EventArgs.Empty);
            }
        }

        public string Title
        {
            get { return Properties.Resources.MseElutionLimitsSelectionPageTitle; }
        }

        public string Subtitle
        {
            get { return Properties.Resources.MseElutionLimitsSelectionPageSubtitle; }
        }
    }
}
