/*
 * Code-behind of the new-group dialog. It takes its view model through the constructor and makes
 * it the data context before InitializeComponent, so the XAML bindings find it as they are
 * created.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// Interaction logic for NewGroupView.xaml
    /// </summary>
    public partial class NewGroupView : UserControl
    {
        public NewGroupView(NewGroupViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;
            this.InitializeComponent();
        }

        public NewGroupViewModel ViewModel { get; private set; }
    }
}
