using System.Windows.Controls;

namespace SyreVik
{
    /// <summary>
    /// The search view the host shows for Ion Accounting; its view model is its data context.
    /// </summary>
    public partial class IonAccountingView : UserControl
    {
        public IonAccountingView()
        {
            InitializeComponent();
        }

        public IonAccountingViewModel ViewModel
        {
            get { return (IonAccountingViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
