/*
 * Window that hosts the modification editor. It hands itself to its view model as the dialog, so
 * the model can scroll the list and set the dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyreVik
{
    public partial class ModificationsEditView : Window, IDialog
    {
        public ModificationsEditView(IModificationsEditViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.Dialog = this;
            InitializeComponent();
        }

        public IModificationsEditViewModel ViewModel { get; private set; }

        public void ScrollIntoView(object item)
        {
            modifications.ScrollIntoView(item);
        }
    }
}
