/*
 * Carries the result of a credential prompt: the native credential, the prompt's error code, the
 * target and host, the user name and whether saving was chosen.
 */
using DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement.Native;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement
{
    public class PromptForCredentialsResult
    {
        public CREDENTIAL Credential { get; set; }
        public CREDUI_ERRORS Error { get; set; }
        public string TargetName { get; set; }
        public string Host { get; set; }
        public string UserName { get; set; }
        public bool Save { get; set; }
    }
}
