/*
 * Property bag for four SharePoint Online authentication settings behind IAuthenticationInfo; Name
 * always returns the fixed text "SharePointOnlineAuthenticationInfo".
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.SharePointOnline
{
    internal sealed class SharePointOnlineAuthenticationInfo : IAuthenticationInfo
    {
        public SharePointOnlineAuthenticationInfo()
        {
        }

        public string IdcrlType { get; set; }
        public string ServicePolicy { get; set; }
        public string ServiceTarget { get; set; }
        public string Endpoint { get; set; }

        public string Name
        {
            get { return "SharePointOnlineAuthenticationInfo"; }
        }
    }
}
