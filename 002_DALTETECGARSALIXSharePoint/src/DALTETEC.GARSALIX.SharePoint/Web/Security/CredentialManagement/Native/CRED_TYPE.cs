namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    /// <summary>
    /// Type of a credential (wincred.h CRED_TYPE_*).
    /// </summary>
    public enum CRED_TYPE : uint
    {
        GENERIC = 1,
        DOMAIN_PASSWORD = 2,
        DOMAIN_CERTIFICATE = 3,
        DOMAIN_VISIBLE_PASSWORD = 4
    }
}
