/*
 * Creates the everlasting progress window for a given view model and keeps it off the taskbar.
 */
using System.Windows;

namespace SyreVik
{
    public class EverlastingProgressViewFactory : IEverlastingProgressViewFactory
    {
        public Window Create(Extensions.SharedComponents.IEverlastingProgressViewModel viewModel)
        {
            return new Extensions.SharedFiles.EverlastingProgressView(viewModel) { ShowInTaskbar = false };
        }
    }
}
