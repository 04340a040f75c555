/*
 * Code-behind of the preview pane: it builds the XAML content and always returns true for
 * KeepAlive, the lifetime flag of ICompositeContentLifetime.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls
{
    /// <summary>
    /// Interaction logic for PreviewPane.xaml
    /// </summary>
    public partial class PreviewPane : UserControl, ICompositeContentLifetime
    {
        public PreviewPane()
        {
            this.InitializeComponent();
        }

        #region ICompositeContentLifetime Members

        public bool KeepAlive
        {
            get { return true; }
        }

        #endregion
    }
}
