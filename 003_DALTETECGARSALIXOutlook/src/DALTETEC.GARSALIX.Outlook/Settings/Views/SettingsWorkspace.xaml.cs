/*
 * Code-behind for the settings window, derived from the infrastructure Window. The
 * container-preferred constructor sets the injected view model as DataContext before
 * InitializeComponent, so the XAML binds to it.
 */
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Outlook.Settings.ViewModels;

namespace DALTETEC.GARSALIX.Outlook.Settings.Views
{
	/// <summary>
	/// Interaction logic for SettingsWorkspace.xaml
	/// </summary>
	public partial class SettingsWorkspace : Infrastructure.Controls.Window
    {
        [PreferredConstructor]
        public SettingsWorkspace(SettingsWorkspaceViewModel viewModel)
        {
			ViewModel = viewModel;
			DataContext = ViewModel;
			
			InitializeComponent(); 
        }

		public SettingsWorkspaceViewModel ViewModel { get; private set; }
    }
}
