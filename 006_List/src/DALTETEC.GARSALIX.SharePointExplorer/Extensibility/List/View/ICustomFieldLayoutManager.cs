namespace DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View
{
    /// <summary>
    /// The column layout manager a custom field template provider hands out with a cell template.
    /// </summary>
    public interface ICustomFieldLayoutManager : SharePointExplorer.List.IListFieldLayoutManager
    {
    }
}
