/*
 * Code-behind for the list views flyout; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Flyouts
{
    /// <summary>
    /// Interaction logic for ListViewsFlyout.xaml
    /// </summary>
    public partial class ListViewsFlyout : UserControl
    {
        public ListViewsFlyout()
        {
            InitializeComponent();
        }
    }
}
