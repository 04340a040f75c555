using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser
{
    /// <summary>
    /// Encapsulates authentication information of an authenticated site collection.
    /// </summary>
    [Serializable]
    public sealed class BrowserAuthenticationResponse
    {
        public string ServiceUrl { get; set; }
        public string UserLoginName { get; set; }
        public Guid WebId { get; set; }
        /// <summary>
        /// The class is marked Serializable, so every property type must stay serializable for
        /// serialization of an instance to succeed.
        /// </summary>
        public CookieContainer CookieContainer { get; set; }
    }
}
