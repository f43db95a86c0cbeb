using System.Windows.Controls;

namespace SyreVik
{
    /// <summary>
    /// The Apex3D threshold choices; its DataContext is a MseThresholdSelectionViewModel.
    /// </summary>
    public partial class MseThresholdSelectionView : UserControl
    {
        public MseThresholdSelectionView()
        {
            InitializeComponent();
        }
    }
}
