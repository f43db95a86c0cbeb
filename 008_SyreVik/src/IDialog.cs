/*
 * Dialog abstraction with a nullable result, like WPF Window, and item scrolling.
 */
namespace SyreVik
{
    public interface IDialog
    {
        bool? DialogResult { get; set; }

        void ScrollIntoView(object item);
    }
}
