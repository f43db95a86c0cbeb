using System.Windows;

namespace SyreVik
{
    /// <summary>
    /// The Apex3D thresholds and elution limits of a redo of the background processing; its data
    /// context is a ChangeApex3DParametersViewModel, and it closes with a true result once both
    /// are valid and accepted.
    /// </summary>
    public partial class ChangeApex3DParametersView : Window
    {
        public ChangeApex3DParametersView()
        {
            InitializeComponent();
        }

        private void Accept(object sender, RoutedEventArgs e)
        {
            var viewModel = (ChangeApex3DParametersViewModel)DataContext;
            if (viewModel.MseThresholdSelectionViewModel.IsValid && viewModel.MseElutionLimitsSelectionViewModel.IsValid)
            {
                DialogResult = true;
            }
        }
    }
}
