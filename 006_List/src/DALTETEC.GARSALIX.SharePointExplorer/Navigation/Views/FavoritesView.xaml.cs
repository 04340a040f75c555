/*
 * Code-behind of the favorites view; it only loads its XAML and sets no data context of its own.
 */
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// Interaction logic for FavoritesView.xaml
    /// </summary>
    public partial class FavoritesView : UserControl
    {
        public FavoritesView()
        {
            this.InitializeComponent();
        }
    }
}
