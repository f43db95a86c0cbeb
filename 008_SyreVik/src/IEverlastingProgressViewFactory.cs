/*
 * Builds a Window for a progress view model from Extensions.SharedComponents, which is aliased
 * here.
 */
using System.Windows;
using IEverlastingProgressViewModel = Extensions.SharedComponents.IEverlastingProgressViewModel;

namespace SyreVik
{
    public interface IEverlastingProgressViewFactory
    {
        Window Create(IEverlastingProgressViewModel viewModel);
    }
}
