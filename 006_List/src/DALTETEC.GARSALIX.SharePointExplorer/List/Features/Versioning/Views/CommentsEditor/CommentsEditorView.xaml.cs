/*
 * Hosts the check-in comments editor markup, bound to the CommentsEditorViewModel it is
 * constructed with.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.CommentsEditor;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.CommentsEditor
{
    /// <summary>
    /// Interaction logic for CommentsEditorView.xaml
    /// </summary>
    public partial class CommentsEditorView : UserControl
    {
        public CommentsEditorView(CommentsEditorViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // Assigned before InitializeComponent, so the bindings in the markup resolve against
            // this view model from the moment they are created.
            this.DataContext = this.ViewModel;

            this.InitializeComponent();
        }

        public CommentsEditorViewModel ViewModel { get; private set; }
    }
}
