/*
 * Wraps one DocumentPreviewItem for binding. The item is fixed at construction through a private
 * setter, and no change notification is raised for it.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.Models;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.ViewModels
{
    public class DocumentPreviewItemViewModel : ViewModel
    {
        public DocumentPreviewItemViewModel(DocumentPreviewItem previewItem)
        {
            this.PreviewItem = previewItem;
        }

        public DocumentPreviewItem PreviewItem { get; private set; }        
    }
}
