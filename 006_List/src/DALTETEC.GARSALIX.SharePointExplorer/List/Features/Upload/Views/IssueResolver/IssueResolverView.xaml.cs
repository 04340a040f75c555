/*
 * Hosts the upload issue resolver markup and binds it to the view model passed in, which callers
 * can read back through ViewModel.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.IssueResolver;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.IssueResolver
{
    /// <summary>
    /// Interaction logic for IssueResolverView.xaml
    /// </summary>
    public partial class IssueResolverView : UserControl
    {
        public IssueResolverView(IssueResolverViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // DataContext is set before the markup loads, so the view's bindings find the view
            // model as soon as they are created.
            this.DataContext = this.ViewModel;

            this.InitializeComponent();
        }

        /// <summary>
        /// The same instance that serves as DataContext.
        /// </summary>
        public IssueResolverViewModel ViewModel { get; private set; }
    }
}
