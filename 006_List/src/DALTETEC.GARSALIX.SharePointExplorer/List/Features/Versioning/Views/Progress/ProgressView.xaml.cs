/*
 * Code-behind for the versioning progress view. The injected ProgressViewModel is stored and set
 * as DataContext before InitializeComponent, so the XAML bindings resolve against it from the
 * start.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.Progress;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.Progress
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView(ProgressViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;

            this.InitializeComponent();
        }

        public ProgressViewModel ViewModel { get; private set; }
    }
}
