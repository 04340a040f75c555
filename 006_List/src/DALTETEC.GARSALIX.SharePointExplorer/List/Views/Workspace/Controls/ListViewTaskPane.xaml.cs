/*
 * Code-behind for a task pane user control in the list workspace; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls
{
    /// <summary>
    /// Interaction logic for ListViewTaskPane.xaml
    /// </summary>
    public partial class ListViewTaskPane : UserControl
    {
        public ListViewTaskPane()
        {
            InitializeComponent();
        }
    }
}
