using System;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Claims
{
    /// <summary>
    /// Represents claims-based authentication information.
    /// </summary>
    public sealed class ClaimsAuthenticationInfo : IAuthenticationInfo
    {
        /// <summary>
        /// Gets or sets identity provider login url for Single Sign On (SSO).
        /// </summary>
        public string LoginUrl { get; set; }

        /// <summary>
        /// Gets or sets identity provider login return url for Single Sign On (SSO).
        /// </summary>
        public string ReturnUrl { get; set; }

        /// <summary>
        /// Gets the Service/Access/Authentication provider name.
        /// </summary>
        public string Name { get { return "ClaimsAuthenticationInfo"; } }

        /// <summary>
        /// Initializes a new instance of the ClaimsAuthenticationInfo class.
        /// </summary>
        public ClaimsAuthenticationInfo() : base() { }
    }
}
