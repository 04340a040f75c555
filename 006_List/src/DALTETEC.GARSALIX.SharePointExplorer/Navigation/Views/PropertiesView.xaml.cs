/*
 * Properties view that takes a PropertiesViewModel from the caller. It sets that view model as
 * DataContext before InitializeComponent, so the XAML binds to it from the start.
 */
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// Interaction logic for PropertiesView.xaml
    /// </summary>
    public partial class PropertiesView : UserControl
    {
        public PropertiesView(PropertiesViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;
            
            this.InitializeComponent();
        }

        /// <summary>
        /// Assigned only by the constructor, to the same instance as DataContext.
        /// </summary>
        public PropertiesViewModel ViewModel { get; private set; }
    }
}
