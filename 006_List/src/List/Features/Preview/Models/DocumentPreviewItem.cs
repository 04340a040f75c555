namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.Models
{
    /// <summary>
    /// A document shown in the document preview (the preview itself is not implemented by the explorer yet).
    /// </summary>
    public class DocumentPreviewItem
    {
    }
}
