using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// Interaction logic for SitesView.xaml
    /// </summary>
    public partial class SitesView : UserControl
    {
        public SitesView()
        {
            // No DataContext is set here, so it uses whatever it inherits.
            this.InitializeComponent();
        }
    }
}
