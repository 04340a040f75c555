/*
 * Hosts the versioning dialog, binding its markup to the view model supplied by the caller.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views
{
    /// <summary>
    /// Interaction logic for VersioningDialog.xaml
    /// </summary>
    public partial class VersioningDialog : WorkspaceDialog
    {
        public VersioningDialog(VersioningDialogViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // Set before InitializeComponent so markup bindings find the view model when they are
            // first evaluated.
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        public VersioningDialogViewModel ViewModel { get; private set; }
    }
}
