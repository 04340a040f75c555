namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Views
{
    using DALTETEC.GARSALIX.Infrastructure.Configuration;
    using DALTETEC.GARSALIX.Infrastructure.Controls;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.ViewModels;
    using System.Windows;
    using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;

    /// <summary>
    /// The dialog that shows a SharePoint list form (FormDialogViewModel.FormInfo) inside the list workspace; it closes
    /// through the view model's CloseCommand when the form page is closed (saved or cancelled).
    /// </summary>
    public partial class FormDialog : WorkspaceDialog
    {
        #region Properties

        public FormDialogViewModel ViewModel
        {
            get;
            private set;
        }
        #endregion Properties

        #region Constructors

        public FormDialog(FormDialogViewModel viewModel, IConfigurationService configurationService)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the view model from the start.
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;

            InitializeComponent();

            // PART_FormBrowser exists only after InitializeComponent, so the handler is attached
            // afterwards.
            this.PART_FormBrowser.PageClosed += new RoutedEventHandler(FormBrowser_PageClosed);

            // Get maximized state from configuration settings.
            var configurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();
            // Stretching both alignments makes the dialog fill the workspace; otherwise the
            // alignment from the XAML applies.
            if (configurationProvider.ListFormsShowMaximized)
            {
                this.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.VerticalAlignment = VerticalAlignment.Stretch;
            }
        }
        #endregion Constructors

        #region Event Methods

        /// <summary>
        /// Closing is delegated to the view model's command. If none is set, closing the page
        /// leaves the dialog open.
        /// </summary>
        private void FormBrowser_PageClosed(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.CloseCommand != null && this.ViewModel.CloseCommand.CanExecute(null))
            {
                this.ViewModel.CloseCommand.Execute(null);
            }
        }
        #endregion Event Methods
    }
}
