/*
 * Edits a reagent library, given a callback that shows popup windows.
 */
using System;
using System.Windows;

namespace SyreVik
{
    public interface IDigestReagentEditor
    {
        void EditDigestReagents(IDigestReagentLibrary library, Action<Window> showPopupDialogWithCorrectParent);
    }
}
