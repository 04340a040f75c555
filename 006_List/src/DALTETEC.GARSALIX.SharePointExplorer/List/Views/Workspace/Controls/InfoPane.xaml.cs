/*
 * Code-behind for the workspace info pane; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls
{
    public partial class InfoPane : UserControl
    {
        #region Constructor

        public InfoPane()
        {
            InitializeComponent();
        }

        #endregion
   }
}
