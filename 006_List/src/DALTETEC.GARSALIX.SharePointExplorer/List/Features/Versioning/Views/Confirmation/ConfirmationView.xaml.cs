/*
 * Hosts the versioning confirmation markup, with the given view model as both its DataContext and
 * its ViewModel.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.Confirmation;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.Confirmation
{
    /// <summary>
    /// Interaction logic for ConfirmationView.xaml
    /// </summary>
    public partial class ConfirmationView : UserControl
    {
        public ConfirmationView(ConfirmationViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // The DataContext must be set before the markup loads so that its bindings find the
            // view model immediately.
            this.DataContext = this.ViewModel;

            this.InitializeComponent();
        }

        public ConfirmationViewModel ViewModel { get; private set; }
    }
}
