/*
 * Hosts the upload properties editor markup with the given view model as its DataContext, also
 * exposed through ViewModel for code that holds the view.
 */
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.PropertiesEditor;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.PropertiesEditor
{
    /// <summary>
    /// Interaction logic for PropertiesEditorView.xaml
    /// </summary>
    public partial class PropertiesEditorView : UserControl
    {
        public PropertiesEditorView(PropertiesEditorViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // Setting the DataContext ahead of InitializeComponent means the bindings built from
            // the markup resolve against this view model from the start.
            this.DataContext = this.ViewModel;

            this.InitializeComponent();
        }

        public PropertiesEditorViewModel ViewModel { get; private set; }
    }
}
