/*
 * Code-behind for the recent documents toolbar; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls
{
    public partial class RecentDocumentsToolBar : UserControl
    {
        #region Constructor

        public RecentDocumentsToolBar()
        {
            InitializeComponent();
        }

        #endregion
    }
}
