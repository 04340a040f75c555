namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native
{
    /// <summary>
    /// How long a credential is kept (wincred.h CRED_PERSIST_*).
    /// </summary>
    public enum CRED_PERSIST : uint
    {
        SESSION = 1,
        LOCAL_MACHINE = 2,
        ENTERPRISE = 3
    }
}
