/*
 * Hosts the upload reporter markup and makes the passed view model both its DataContext and its
 * ViewModel property.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Reporter;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Reporter
{
    /// <summary>
    /// Interaction logic for ReporterView.xaml
    /// </summary>
    public partial class ReporterView : UserControl
    {
        public ReporterView(ReporterViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // The DataContext is assigned first so that bindings created during
            // InitializeComponent already see the view model.
            this.DataContext = this.ViewModel;

            this.InitializeComponent();
        }

        public ReporterViewModel ViewModel { get; private set; }
    }
}
