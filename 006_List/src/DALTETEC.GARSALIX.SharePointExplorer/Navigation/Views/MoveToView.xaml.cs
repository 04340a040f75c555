/*
 * Code-behind for the move-to view, which receives its view model through its constructor.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    public partial class MoveToView : UserControl
    {
        public MoveToView(MoveToViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // Set before InitializeComponent, so bindings in the markup find the view model as
            // soon as they are created.
            this.DataContext = viewModel;

            this.InitializeComponent();
        }

        public MoveToViewModel ViewModel
        {
            get;
            private set;
        }
    }
}
