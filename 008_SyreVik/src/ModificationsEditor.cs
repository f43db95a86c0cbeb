/*
 * Creates a new modifications edit window on each call. Each window gets its own view model over
 * the single modifications manager passed in at construction.
 */
using System.Windows;

namespace SyreVik
{
    public class ModificationsEditor : IModificationsEditor
    {
        public ModificationsEditor(PostTranslationalModificationsManager modifications)
        {
            this.modifications = modifications;
        }

        public Window CreateDialog()
        {
            return new ModificationsEditView(new ModificationsEditViewModel(modifications));
        }

        private readonly PostTranslationalModificationsManager modifications;
    }
}
