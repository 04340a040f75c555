namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser
{
    using System;

    /// <summary>
    /// Request class used for the browser authentication method of the browser authentication provider.
    /// </summary>
    [Serializable]
    public sealed class BrowserAuthenticationRequest
    {
        /// <summary>
        /// The SharePoint site login URL is the URL to which the user is redirected to
        /// so they can log in to the SharePoint site. This URL is usually something like
        /// http://sharepoint.domain.local/_layouts/login.aspx
        /// </summary>
        public string LoginUrl { get; set; }

        /// <summary>
        /// The SharePoint site return URL is the URL that the user is redirected to after a successful
        /// login at the SharePoint site. This URL is usually the same as the web service URL.
        /// </summary>
        public string ReturnUrl { get; set; }

        /// <summary>
        /// The web service URL is the URL of the web service that has to be accessed.
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the response is validated.
        /// </summary>
        public bool ValidateResponse { get; set; }
    }
}
