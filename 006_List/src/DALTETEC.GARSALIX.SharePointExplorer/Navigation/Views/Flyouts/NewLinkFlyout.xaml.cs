using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views.Flyouts
{
    /// <summary>
    /// Interaction logic for NewLinkFlyout.xaml
    /// </summary>
    public partial class NewLinkFlyout : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NewLinkFlyout"/> class. 
        /// </summary>
        public NewLinkFlyout(RenameLinkFlyoutViewModel viewModel)
        {
            ViewModel = viewModel;
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the view model from the start.
            this.DataContext = ViewModel;
            InitializeComponent();
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Gets the view model.
        /// </summary>
        public RenameLinkFlyoutViewModel ViewModel { get; private set; }
        #endregion
    }
}
