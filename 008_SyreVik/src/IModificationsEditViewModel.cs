/*
 * Backs a modification editing dialog: an observable list with a selected item, add, save and
 * remove commands, and a settable IDialog.
 */
using System.Windows.Input;
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public interface IModificationsEditViewModel
    {
        ExtendedObservableCollection<PostTranslationalModificationViewModel> Modifications { get; }
        ICommand AddCommand { get; }
        ICommand SaveCommand { get; }
        ICommand RemoveCommand { get; }

        IDialog Dialog { get; set; }

        PostTranslationalModificationViewModel SelectedModification { get; set; }
    }
}
