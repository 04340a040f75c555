namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Basic
{
    /// <summary>
    /// Authentication information of a token obtained with Windows, basic or forms credentials.
    /// </summary>
    internal sealed class BasicAuthenticationInfo : IAuthenticationInfo
    {
        /// <summary>
        /// A constant name carried by every token this basic provider issues.
        /// </summary>
        public string Name
        {
            get { return "BasicAuthenticationInfo"; }
        }
    }
}
