/*
 * Code-behind for the reagent editor dialog. It closes with DialogResult true when the view model
 * raises FinishedEditing, and with false on cancel. It also scrolls the grid to the selected
 * reagent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyreVik
{
    /// <summary>
    /// Interaction logic for DigestReagentEditorView.xaml
    /// </summary>
    public partial class DigestReagentEditorView
    {
        public DigestReagentEditorView()
        {
            InitializeComponent();
            // Subscribing here catches a DataContext that is assigned after construction, as
            // DigestReagentEditor does in its object initializer.
            DataContextChanged += EditorViewDataContextChanged;
        }

        private void EditorViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            var viewModel = eventArgs.NewValue as DigestReagentEditorViewModel;
            if (viewModel != null)
            {
                viewModel.FinishedEditing += (s, e) => DialogResult = true;
            }
        }

        private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as DigestReagentEditorViewModel;
            if (viewModel != null && viewModel.SelectedReagent != null)
            {
                ((DataGrid)e.OriginalSource).ScrollIntoView(viewModel.SelectedReagent);
            }
        }

        private void CancelEditing(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
