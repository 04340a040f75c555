/*
 * Mail permission choice: none, allow or deny.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public enum UploadMailPermissions
    {
        None,
        Allow,
        Deny
    }
}
