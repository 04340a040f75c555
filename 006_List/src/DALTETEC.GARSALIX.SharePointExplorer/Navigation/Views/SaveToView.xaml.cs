/*
 * Code-behind of the save-to dialog. The view model comes in through the constructor and is set as
 * the data context before the XAML loads, so the bindings resolve against it from the start.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// Interaction logic for SaveToView.xaml
    /// </summary>
    public partial class SaveToView : UserControl
    {
        public SaveToView(SaveToViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;
            this.InitializeComponent();
        }

        public SaveToViewModel ViewModel { get; private set; }
    }
}
