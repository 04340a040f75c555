/*
 * Code-behind for the uploader view. It takes its view model through the constructor, keeps it in
 * a read-only property and makes it the data context.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Uploader;
using DALTETEC.GARSALIX.Infrastructure.IO;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Uploader
{
    /// <summary>
    /// Interaction logic for UploaderView.xaml
    /// </summary>
    public partial class UploaderView : UserControl
    {
        public UploaderView(UploaderViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // The data context is set before InitializeComponent, so bindings in the XAML find the
            // view model as soon as they are created.
            this.DataContext = this.ViewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public UploaderViewModel ViewModel { get; private set; }
    }
}
