/*
 * Kinds of upload issue: bad name or path, existing folder or file, mail permission.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public enum UploadIssueType
    {
        None,
        InvalidName,
        InvalidPath,
        FolderExists,
        FileExists,
        MailPermission
    }
}
