/*
 * Checks and repairs an upload item's name and path against an upload context, in validate and fix
 * pairs; each method returns a bool.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload
{
    public interface IUploadPathUtility
    {
        bool ValidateName(IUploadContext uploadContext, IUploadItem uploadItem);
        bool ValidatePath(IUploadContext uploadContext, IUploadItem uploadItem);
        bool FixName(IUploadContext uploadContext, IUploadItem uploadItem);
        bool FixPath(IUploadContext uploadContext, IUploadItem uploadItem);
    }
}
