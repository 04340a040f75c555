/*
 * Code-behind for the new document flyout; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Flyouts
{
    /// <summary>
    /// Interaction logic for ListNewDocumentFlyout.xaml
    /// </summary>
    public partial class ListNewDocumentFlyout : UserControl
    {
        public ListNewDocumentFlyout()
        {
            InitializeComponent();
        }
    }
}
