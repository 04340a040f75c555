/*
 * Hosts the appearance settings page, binding it to the view model the container passes in.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance.ViewModels;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance.Views
{
	/// <summary>
	/// Interaction logic for AppearancePageView.xaml
	/// </summary>
	public partial class AppearancePageView : UserControl
	{
		#region " Constructors "

		/// <summary>
		/// Construct a AppearancePageView object.
		/// </summary>
		[PreferredConstructor]
		public AppearancePageView(AppearancePageViewModel viewModel)
		{
			// model
			ViewModel = viewModel;
			// The DataContext is set before InitializeComponent, so XAML bindings resolve against
			// the view model as the tree is built.
			DataContext = ViewModel;
			InitializeComponent();
		}

		#endregion

		#region " Properties "

		public AppearancePageViewModel ViewModel { get; private set; }

		#endregion
	}
}
