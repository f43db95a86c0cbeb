using System.Windows;

namespace SyreVik
{
    /// <summary>
    /// The limits of the MGF export; its data context is an MgfExportParametersViewModel, and it
    /// closes with a true result when the export is chosen.
    /// </summary>
    public partial class MgfExportParametersDialog : Window
    {
        public MgfExportParametersDialog()
        {
            InitializeComponent();
        }

        private void Export(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
