/*
 * Dialog view that takes its SelectContentTypeDialogViewModel from the caller. It makes that view
 * model the DataContext before InitializeComponent, so the XAML bindings resolve against it from
 * the start.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Views
{
	/// <summary>
	/// Interaction logic for SelectContentTypeDialog.xaml
	/// </summary>
	public partial class SelectContentTypeDialog : DALTETEC.GARSALIX.Infrastructure.Controls.WorkspaceDialog
	{
		public SelectContentTypeDialog(SelectContentTypeDialogViewModel viewModel)
		{
			this.ViewModel = viewModel;
			this.DataContext = this.ViewModel;
			this.InitializeComponent();
		}

		/// <summary>
		/// Assigned only in the constructor, to the same instance that is given to DataContext.
		/// </summary>
		public SelectContentTypeDialogViewModel ViewModel { get; private set; }
	}
}
