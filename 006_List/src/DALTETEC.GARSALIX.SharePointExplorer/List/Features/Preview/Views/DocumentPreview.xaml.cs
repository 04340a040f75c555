/*
 * Preview control that creates its own DocumentPreviewViewModel instead of receiving one. It
 * exposes that view model as ViewModel and sets it as DataContext before the XAML is initialised.
 */
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.Views
{
    /// <summary>
    /// Interaction logic for DocumentPreview.xaml
    /// </summary>
    public partial class DocumentPreview : UserControl
    {
        public DocumentPreview()
        {
            this.ViewModel = new DocumentPreviewViewModel();
                
            this.DataContext = this.ViewModel;

            this.InitializeComponent();
        }

        /// <summary>
        /// Created once per control instance, in the constructor.
        /// </summary>
        public DocumentPreviewViewModel ViewModel { get; private set; }
    }
}
