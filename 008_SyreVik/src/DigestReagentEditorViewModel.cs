/*
 * Backs the reagent editor. It loads the library's reagents into an observable list of per-reagent
 * view models, tracks the selected one, and offers add, remove and save commands. Selecting a
 * reagent reloads its edit text from its values and gives its name validator the other reagents'
 * names. Saving writes every reagent back to the library and then raises FinishedEditing, which
 * the view uses to close.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public class DigestReagentEditorViewModel : BindableObject
    {
        private readonly IDigestReagentLibrary library;
        private readonly ObservableCollection<DigestReagentViewModel> digestReagents = new ObservableCollection<DigestReagentViewModel>();
        private DigestReagentViewModel selectedReagent;

        public DigestReagentEditorViewModel(IDigestReagentLibrary library)
        {
            this.library = library;
            digestReagents.AddRange(library.LoadDigestReagents().Select(reagent => new DigestReagentViewModel(reagent)));
            // Starts with the first reagent selected, or with none when the library returns no
            // reagents.
            SelectedReagent = digestReagents.FirstOrDefault();
        }

        public ObservableCollection<DigestReagentViewModel> DigestReagents
        {
            get
            {
                return digestReagents;
            }
        }

        public DigestReagentViewModel SelectedReagent
        {
            get
            {
                return selectedReagent;
            }
            set
            {
                if (selectedReagent != value)
                {
                    selectedReagent = value;
                    if (selectedReagent != null)
                    {
                        selectedReagent.Name.Text = selectedReagent.Name.Value;
                        // ToList copies the other names when the reagent is selected. The copy is
                        // not refreshed when reagents are later added or renamed; it changes only
                        // when this reagent is selected again.
                        selectedReagent.Name.OtherNames = DigestReagents.Where(reagent => reagent != selectedReagent)
                                                                        .Select(reagent => reagent.Name.Value)
                                                                        .ToList();
                        selectedReagent.CleavingRules.Text = selectedReagent.CleavingRules.Value;
                    }

                    RaisePropertyChanged(() => SelectedReagent);
                }
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    AddNewReagent();
                });
            }
        }

        private void AddNewReagent()
        {
            string reagentName = Properties.Resources.NewReagentName;
            var baseIndex = 1;
            // If the default name is taken, the loop tries "name (2)", then "name (3)" and so on.
            // baseIndex is incremented before use, so "(1)" is never produced.
            while (DigestReagents.Any(r => r.Name.Value == reagentName))
            {
                reagentName = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", Properties.Resources.NewReagentName, baseIndex += 1);
            }

            var newReagent = new DigestReagentViewModel(new DigestReagent(reagentName, string.Empty, readOnly: false));
            DigestReagents.Add(newReagent);
            SelectedReagent = newReagent;
        }

        public ICommand RemoveCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    DeleteSelectedReagent();
                }, param => CanDeleteSelectedReagent);
            }
        }

        /// <summary>
        /// Read-only reagents can't be removed. Both the command's CanExecute and
        /// DeleteSelectedReagent check this.
        /// </summary>
        private bool CanDeleteSelectedReagent
        {
            get
            {
                return SelectedReagent != null && !SelectedReagent.IsReadOnly;
            }
        }

        private void DeleteSelectedReagent()
        {
            if (!CanDeleteSelectedReagent)
            {
                return;
            }

            var index = digestReagents.IndexOf(SelectedReagent);
            digestReagents.RemoveAt(index);
            // The item that moved into the removed index is selected. For example, removing index
            // 2 of three items selects the new index 1, and removing the only item clears the
            // selection.
            if (index < digestReagents.Count)
            {
                SelectedReagent = digestReagents.ElementAt(index);
            }
            else if (digestReagents.Count > 0)
            {
                SelectedReagent = digestReagents.ElementAt(index - 1);
            }
            else
            {
                SelectedReagent = null;
            }
        }

        public ICommand SaveAndCloseCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    SaveDigestReagents();
                }, param => CanSaveDigestReagents);
            }
        }

        private void SaveDigestReagents()
        {
            // Saves every reagent, read-only ones included, converted back into models by ToModel.
            library.SaveDigestReagents(digestReagents.Select(reagent => reagent.ToModel()));
            // Raised only after saving, so the view closes the dialog with a true result.
            FinishedEditing.Raise(this);
        }

        private bool CanSaveDigestReagents
        {
            get
            {
                // Only the selected reagent's fields are checked, and saving is allowed when
                // nothing is selected.
                return SelectedReagent == null || (SelectedReagent.Name.IsValid && SelectedReagent.CleavingRules.IsValid);
            }
        }

        public event EventHandler FinishedEditing;
    }
}
