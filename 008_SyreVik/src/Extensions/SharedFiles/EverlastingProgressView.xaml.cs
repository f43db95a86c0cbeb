using System.Windows;
using Extensions.SharedComponents;

namespace Extensions.SharedFiles
{
    /// <summary>
    /// A window that shows the message of a task with no known end and lets it be cancelled.
    /// </summary>
    public partial class EverlastingProgressView : Window
    {
        public EverlastingProgressView(IEverlastingProgressViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
