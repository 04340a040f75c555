using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.ViewModels
{
    /// <summary>
    /// The view model of the document preview view (DocumentPreview builds it with no arguments; its markup binds no member).
    /// </summary>
    public class DocumentPreviewViewModel : ViewModel
    {
    }
}
