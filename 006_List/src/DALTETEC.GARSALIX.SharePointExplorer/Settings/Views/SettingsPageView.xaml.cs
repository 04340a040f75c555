/*
 * Code-behind of the explorer's Outlook settings page. It takes its view model in the constructor
 * and sets it as the data context before InitializeComponent, so bindings see it at once.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.Settings.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings.Views
{
    /// <summary>
    /// The explorer's page in the Outlook settings window.
    /// </summary>
    public partial class SettingsPageView : UserControl
    {
        public SettingsPageView(SettingsPageViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;
            this.InitializeComponent();
        }

        public SettingsPageViewModel ViewModel { get; private set; }
    }
}
