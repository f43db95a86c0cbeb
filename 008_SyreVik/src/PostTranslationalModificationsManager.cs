/*
 * Keeps one observable list of post-translational modifications, with the hard-coded defaults
 * first and then the user-defined ones loaded from storage. Update persists the edited user
 * definitions and reconciles the list by name. Cancel reloads the persisted definitions and
 * reconciles the list against them.
 */
using System.Collections.Generic;
using System.Linq;
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public class PostTranslationalModificationsManager : IManageAllPostTranslationalModifications
    {
        public IKnowDefaultPostTranslationalModifications DefaultModifications { get; private set; }
        public IManageUserDefinedPostTranslationalModifications UserDefinedModifications { get; private set; }
        public ExtendedObservableCollection<PostTranslationalModification> Modifications { get; private set; }

        public PostTranslationalModificationsManager(IKnowDefaultPostTranslationalModifications defaultModifications,
                                                     IManageUserDefinedPostTranslationalModifications
                                                         userDefinedModifications)
        {
            DefaultModifications = defaultModifications;
            UserDefinedModifications = userDefinedModifications;
            Modifications = new ExtendedObservableCollection<PostTranslationalModification>(
                LoadAllModifications());
        }

        public void Update(IEnumerable<PostTranslationalModificationViewModel> updated)
        {
            // Ignored hard coded modifications
            updated = updated.Where(x => x.IsEditable).ToList();
            UserDefinedModifications.Save(updated);

            // Additions, updates and removals are grouped inside the DeferChanges scope, which
            // ends when it is disposed. After matching, non-read-only models whose names are
            // absent from the updated list are removed, so a deletion in the editor removes the
            // model here.
            using (Modifications.DeferChanges)
            {
                // Update Mods
                foreach (var viewModel in updated)
                {
                    // Matched by name. SingleOrDefault throws if two modifications in the list
                    // share a name.
                    var matching = Modifications.SingleOrDefault(x => x.Name == viewModel.Name.Value);
                    if (matching == null) // New Modification
                    {
                        Modifications.Add(viewModel.ConvertToModel()); 
                    }
                    else // Pre-existing modifciation
                    {
                        matching.UpdateFrom(viewModel);
                    }
                }

                // Remove deleted modifications
                Modifications.RemoveAll(
                    x => !x.IsReadOnly && updated.SingleOrDefault(u => u.Name.Value == x.Name) == null);
            }
        }

        private IEnumerable<PostTranslationalModification> LoadAllModifications()
        {
            var hardCodedModifications = DefaultModifications.CreateDefaultModifications().ToList();
            var userDefinedModifications =
                UserDefinedModifications.Load().Select(x => x.ConvertToModel()).ToList();

            // Defaults come first, so their order in the list stays ahead of the user-defined
            // entries.
            return hardCodedModifications.Concat(userDefinedModifications);
        }

        public void Cancel()
        {
            using (Modifications.DeferChanges)
            {
                // The reloaded definitions pass through Update, which saves them back unchanged
                // and returns the list to the stored state.
                Update(UserDefinedModifications.Load());
            }
        }
    }
}
