/*
 * Hosts the issue resolver screen, taking its view model from the caller and making it the binding
 * source for the markup.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.IssueResolver;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.IssueResolver
{
    /// <summary>
    /// Interaction logic for IssueResolverView.xaml
    /// </summary>
    public partial class IssueResolverView : UserControl
    {
        public IssueResolverView(IssueResolverViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // DataContext is assigned before InitializeComponent, so bindings declared in the
            // markup resolve against the view model as soon as the controls are created.
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        public IssueResolverViewModel ViewModel { get; private set; }           
    }
}
