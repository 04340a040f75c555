using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Shell
{
    /// <summary>
    /// The explorer's pages (sites, favorites, settings, help) in one page host.
    /// </summary>
    public partial class ShellView : UserControl
    {
        public ShellView()
        {
            // No DataContext is set here, so it uses whatever it inherits.
            this.InitializeComponent();
        }
    }
}
