/*
 * Code-behind for the delete dialog: it keeps the injected view model and assigns it as
 * DataContext before InitializeComponent, so the bindings in the markup resolve against it from
 * the moment the components load.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Views
{
    using DALTETEC.GARSALIX.Infrastructure.Controls;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.ViewModels;

    public partial class DeleteDialog : WorkspaceDialog
    {
        #region Properties

        public DeleteDialogViewModel ViewModel
        {
            get;
            private set;
        }
        #endregion Properties

        #region Constructors

        public DeleteDialog(DeleteDialogViewModel viewModel)
        {
            // Init properties.
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;

            // Init components.
            InitializeComponent();
        }
        #endregion Constructors
    }
}
