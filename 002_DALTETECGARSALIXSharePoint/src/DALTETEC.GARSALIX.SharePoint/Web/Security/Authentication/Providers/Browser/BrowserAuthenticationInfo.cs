namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser
{
    /// <summary>
    /// Carries the login and return URLs needed for browser-based authentication.
    /// </summary>
    public sealed class BrowserAuthenticationInfo : IAuthenticationInfo
    {
        /// <summary>
        /// URL of the SharePoint site's loginform
        /// </summary>
        public string LoginUrl
        {
            get;
            set;
        }

        /// <summary>
        /// URL to which the browser will be redirected after a successful authentication
        /// </summary>
        public string ReturnUrl
        {
            get;
            set;
        }

        public string Name
        {
            // Fixed identifier for this info type. It is the same for every instance.
            get { return "BrowserAuthenticationInfo"; }
        }
    }
}
