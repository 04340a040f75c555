/*
 * How far a properties editor update reaches: none, all items or the next one.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public enum PropertiesEditorUpdateAction
    {
        None,
        All,
        Next
    }
}
