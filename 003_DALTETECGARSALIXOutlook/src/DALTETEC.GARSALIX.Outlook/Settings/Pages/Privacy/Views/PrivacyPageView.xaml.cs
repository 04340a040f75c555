/*
 * Code-behind for the privacy settings page. The injected view model is kept in ViewModel and set
 * as DataContext before InitializeComponent, so the XAML bindings find it as soon as the view is
 * built.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.Views;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.Views
{
	/// <summary>
	/// Interaction logic for PrivacyPageView.xaml
	/// </summary>
	public partial class PrivacyPageView : UserControl
	{
        public PrivacyPageView(PrivacyPageViewModel viewModel)
	    {
			ViewModel = viewModel;
			this.DataContext = ViewModel;
			
			InitializeComponent(); 
        }

		public PrivacyPageViewModel ViewModel { get; private set; }
    }
}
