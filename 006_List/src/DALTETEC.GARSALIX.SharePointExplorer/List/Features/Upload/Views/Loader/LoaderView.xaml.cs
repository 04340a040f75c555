/*
 * Loader screen of the upload dialog, bound to the LoaderViewModel it is constructed with.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Loader;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Loader
{
    /// <summary>
    /// Interaction logic for LoaderView.xaml
    /// </summary>
    public partial class LoaderView : UserControl
    {
        public LoaderView(LoaderViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // Set before InitializeComponent, so bindings created from the XAML resolve against
            // the view model from the start.
            this.DataContext = this.ViewModel;

            InitializeComponent();
        }

        public LoaderViewModel ViewModel { get; private set; }
    }
}
