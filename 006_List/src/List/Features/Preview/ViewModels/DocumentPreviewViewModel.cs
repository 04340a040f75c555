using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.ViewModels
{
    /// <summary>
    /// The view model of the document preview view (the preview itself is not implemented by the explorer yet).
    /// </summary>
    public class DocumentPreviewViewModel : ViewModel
    {
    }
}
