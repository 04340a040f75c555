/*
 * Hosts the new-link view: the constructor stores the given NewLinkViewModel, makes it the binding
 * source, then loads the XAML content.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// Interaction logic for NewLinkView.xaml
    /// </summary>
    public partial class NewLinkView : UserControl
    {
        public NewLinkViewModel ViewModel { get; private set; }

        public NewLinkView(NewLinkViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already see the view model.
            this.DataContext = this.ViewModel;
            InitializeComponent();
        }
    }
}
