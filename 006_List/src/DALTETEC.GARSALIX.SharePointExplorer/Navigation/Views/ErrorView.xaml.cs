using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// The navigation dialog that tells an operation failed.
    /// </summary>
    public partial class ErrorView : UserControl
    {
        public ErrorView()
        {
            // No DataContext is set here, so it uses whatever it inherits.
            this.InitializeComponent();
        }
    }
}
