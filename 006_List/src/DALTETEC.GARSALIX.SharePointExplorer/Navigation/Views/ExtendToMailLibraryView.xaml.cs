using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// Interaction logic for ExtendToMailLibraryView.xaml
    /// </summary>
    public partial class ExtendToMailLibraryView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendToMailLibraryView" /> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public ExtendToMailLibraryView(ExtendToMailLibraryViewModel viewModel)
        {
            // ViewModel and DataContext are set before InitializeComponent, so the bindings
            // created from the XAML resolve against the view model immediately.
            ViewModel = viewModel;
            DataContext = ViewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public ExtendToMailLibraryViewModel ViewModel
        {
            get;
            private set;
        }
    }
}
