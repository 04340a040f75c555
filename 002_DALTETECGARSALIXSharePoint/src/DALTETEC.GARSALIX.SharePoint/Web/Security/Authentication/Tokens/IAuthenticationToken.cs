/*
 * Contract for the per-host token the authentication manager caches. Every property is settable
 * because the manager marks tokens invalid, restamps them, and copies a new login's cookies,
 * credentials and expiry into an existing token.
 */
using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens
{
    internal interface IAuthenticationToken
    {

        #region Properties

        string HostId { get; set; }
        string LoginName { get; set; }
        NetworkCredential Credentials { get; set; }
        CookieContainer Cookies { get; set; }
        bool HasAuthenticationCookie { get; set; }
        DateTime Expires { get; set; }
        bool IsValid { get; set; }
        long InvalidationTimeStamp { get; set; }
        IAuthenticationInfo AuthenticationInfo { get; set; }

        #endregion
    }
}
