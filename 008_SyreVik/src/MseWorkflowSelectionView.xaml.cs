/*
 * Creates its own view model and sets it as DataContext for the XAML bindings, then exposes it so
 * hosts can initialise and read values.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyreVik
{
    public partial class MseWorkflowSelectionView : UserControl
    {
        private readonly MseWorkflowSelectionViewModel viewModel;

        public MseWorkflowSelectionView()
        {
            InitializeComponent();

            viewModel = new MseWorkflowSelectionViewModel();
            DataContext = viewModel;
        }

        public MseWorkflowSelectionViewModel ViewModel { get { return viewModel; } }
    }
}
