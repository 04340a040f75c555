using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Outlook.TaskPane.ViewModels;

namespace DALTETEC.GARSALIX.Outlook.TaskPane.Views
{
	/// <summary>
	/// Interaction logic for TaskPaneView.xaml
	/// </summary>
	public partial class TaskPaneView : BorderlessUserControl
	{
		#region " Constructors "

		/// <summary>
		/// Construct a TaskPaneView object.
		/// </summary>
		public TaskPaneView()
		{
		}

		/// <summary>
		/// Construct a TaskPaneView object.
		/// </summary>
		[PreferredConstructor]
		public TaskPaneView(TaskPaneViewModel viewModel)
		{
			// model
			ViewModel = viewModel;
			DataContext = ViewModel;
			InitializeComponent();
			// This runs after InitializeComponent and brings in the application resources,
			// including the icons and strings merged at composition. That makes them resolvable
			// from inside this control.
			Resources.MergedDictionaries.Add(Application.Current.Resources);
		}

		#endregion

		#region " Properties "

		public TaskPaneViewModel ViewModel { get; private set; }

		#endregion
	}
}
