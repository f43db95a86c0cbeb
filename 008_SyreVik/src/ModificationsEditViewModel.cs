/*
 * Backs the modification editing dialog. It copies the manager's modifications into editable view
 * models, keeps one of them selected, and offers add, remove and save commands that act on that
 * selection. Selecting an item resets its name and mass text from the stored values and hands the
 * name editor the names of all other items. Save passes the whole collection back to the manager
 * and sets a true dialog result. Dialog must be assigned before New or Save runs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public class ModificationsEditViewModel : BindableObject, IModificationsEditViewModel
    {
        private readonly IManageAllPostTranslationalModifications modificationsManager;
        private PostTranslationalModificationViewModel selectedModification;

        public ExtendedObservableCollection<PostTranslationalModificationViewModel> Modifications { get; private set; }

        public ICommand AddCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand RemoveCommand { get; private set; }

        public IDialog Dialog { get; set; }

        public PostTranslationalModificationViewModel SelectedModification
        {
            get { return selectedModification; }
            set
            {
                if (SelectedModification == value)
                    return;
                selectedModification = value;
                if (selectedModification != null)
                {
                    selectedModification.Name.Text = selectedModification.Name.Value;
                    // Recomputed on every selection, so names added or renamed since the last
                    // selection are included; the item's own name is excluded.
                    selectedModification.Name.OtherNames = Modifications.Where(x => x != SelectedModification).Select(other => other.Name.Value).ToList();
                    // Discards any unsaved text left in the mass field from an earlier edit,
                    // showing the stored value again.
                    selectedModification.DeltaMass.ResetText(selectedModification.DeltaMass.Value);
                }
                RaisePropertyChanged(() => SelectedModification);
            }
        }

        public ModificationsEditViewModel(IManageAllPostTranslationalModifications modificationsManager)
        {
            this.modificationsManager = modificationsManager;
            Modifications = new ExtendedObservableCollection<PostTranslationalModificationViewModel>();
            foreach (var viewModel in modificationsManager.Modifications.Select(x => new PostTranslationalModificationViewModel(x)))
                Modifications.Add(viewModel);
            // First throws if the manager has no modifications, so construction needs at least
            // one.
            SelectedModification = Modifications.First();
            AddCommand = new RelayCommand(New);
            // Both predicates read SelectedModification, so enablement follows the current
            // selection; Remove is enabled only for editable items.
            SaveCommand = new RelayCommand(Save, _ => SelectedModification.IsValid);
            RemoveCommand = new RelayCommand(Remove, _ => SelectedModification.IsEditable);
        }

        private void New(object parameter)
        {
            PostTranslationalModificationViewModel viewModel = new PostTranslationalModificationViewModel(CreateUniqueName());
            Modifications.Add(viewModel);
            SelectedModification = viewModel;
            Dialog.ScrollIntoView(viewModel);
        }

        /// <summary>
        /// Numbering starts at 2 because n is pre-incremented. With "New Modification" and "New
        /// Modification (2)" taken, the loop tries (2) and then returns "New Modification (3)".
        /// </summary>
        private string CreateUniqueName()
        {
            int n = 1;
            var existingNames = Modifications.Select(x => x.Name.Value).ToList();
            string name = "New Modification";
            if (!existingNames.Contains(name))
                return name;
            do
                name = string.Format(CultureInfo.InvariantCulture, "New Modification ({0})", ++n);
            while (existingNames.Contains(name));

            return name;
        }

        private void Remove(object parameter)
        {
            var index = Modifications.IndexOf(SelectedModification);
            Modifications.Remove(SelectedModification);
            // Keeps the selection at the same position, or moves it to the new last item. Removing
            // index 4 of 5 selects index 3 of the remaining 4.
            index = Math.Min(index, Modifications.Count - 1);
            SelectedModification = Modifications[index];
        }

        private void Save(object parameter)
        {
            // Hands over every item, edited or not, plus added ones; items removed in the dialog
            // are absent.
            modificationsManager.Update(Modifications);
            Dialog.DialogResult = true;
        }
    }
}
