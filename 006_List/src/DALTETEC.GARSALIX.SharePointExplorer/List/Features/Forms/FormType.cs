/*
 * Form kinds; UploadCheckIn is a separate value from CheckIn.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms
{
    public enum FormType
    {
        New,
        NewFolder,
        Edit,
        View,
        CheckIn,
        UploadCheckIn
    }
}
