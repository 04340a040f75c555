/*
 * Names the Win32 result codes that the CredUI calls return, so a returned integer can be cast and
 * compared by name instead of as a raw number.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    /// <summary>
    /// Results of the CredUI functions (winerror.h codes).
    /// </summary>
    public enum CREDUI_ERRORS
    {
        NO_ERROR = 0,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INSUFFICIENT_BUFFER = 122,
        ERROR_INVALID_FLAGS = 1004,
        ERROR_NOT_FOUND = 1168,
        ERROR_CANCELLED = 1223,
        ERROR_NO_SUCH_LOGON_SESSION = 1312,
        ERROR_INVALID_ACCOUNT_NAME = 1315
    }
}
