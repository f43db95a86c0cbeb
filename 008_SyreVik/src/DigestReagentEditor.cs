/*
 * Builds the reagent editor window around a view model for the given library, and lets the
 * caller's callback show it with a suitable parent.
 */
using System.Windows;

namespace SyreVik
{
    internal class DigestReagentEditor : IDigestReagentEditor
    {
        public void EditDigestReagents(IDigestReagentLibrary library, System.Action<Window> showPopupDialogWithCorrectParent)
        {
            var window = new DigestReagentEditorView { DataContext = new DigestReagentEditorViewModel(library) };

            showPopupDialogWithCorrectParent(window);
        }
    }
}
