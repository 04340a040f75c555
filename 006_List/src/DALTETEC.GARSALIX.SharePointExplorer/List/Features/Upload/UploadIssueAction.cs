/*
 * Responses to an upload issue, from renaming or truncating to merging, replacing or skipping.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public enum UploadIssueAction
    {
        None,
        Rename,
        Truncate,
        Merge,
        Replace,
        Skip,
    }
}
