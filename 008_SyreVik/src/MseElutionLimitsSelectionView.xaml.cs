using System.Windows.Controls;

namespace SyreVik
{
    /// <summary>
    /// The elution limits Apex3D processes within; its DataContext is a
    /// MseElutionLimitsSelectionViewModel.
    /// </summary>
    public partial class MseElutionLimitsSelectionView : UserControl
    {
        public MseElutionLimitsSelectionView()
        {
            InitializeComponent();
        }
    }
}
