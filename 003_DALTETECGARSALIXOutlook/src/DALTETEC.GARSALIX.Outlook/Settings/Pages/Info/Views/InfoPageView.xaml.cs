/*
 * Code-behind for the info settings page. The container-preferred constructor takes the view model
 * and sets it as DataContext before InitializeComponent, so the XAML bindings resolve against it.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.ViewModels;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.Views
{
	/// <summary>
	/// Interaction logic for InfoPageView.xaml
	/// </summary>
	public partial class InfoPageView : UserControl
    {
        [PreferredConstructor]
        public InfoPageView(InfoPageViewModel viewModel)
        {
			ViewModel = viewModel;
			this.DataContext = ViewModel;
			
			InitializeComponent();
        }

		public InfoPageViewModel ViewModel { get; private set; }
    }
}
