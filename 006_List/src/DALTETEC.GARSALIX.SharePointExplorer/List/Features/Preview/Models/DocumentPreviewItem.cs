namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview.Models
{
    /// <summary>
    /// A document shown in the document preview (DocumentPreviewItemViewModel holds it; no caller reads a member of it).
    /// </summary>
    public class DocumentPreviewItem
    {
    }
}
