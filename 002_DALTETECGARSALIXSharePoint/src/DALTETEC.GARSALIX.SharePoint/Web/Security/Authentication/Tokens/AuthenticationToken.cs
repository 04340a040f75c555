/*
 * Plain mutable holder for one host's authentication state: credentials, cookies, expiry, validity
 * and an invalidation stamp. The authentication manager caches it and refreshes it in place.
 */
using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens
{
    internal class AuthenticationToken : IAuthenticationToken
    {

        /// <summary>
        /// New tokens start valid with an InvalidationTimeStamp of 0. Any positive invalidation
        /// timestamp can therefore invalidate them until they are restamped.
        /// </summary>
        public AuthenticationToken(string hostId)
        {
            this.HostId = hostId;
            this.IsValid = true;
        }

        #region Properties

        public string HostId { get; set;}
        public string LoginName { get; set; }
        public NetworkCredential Credentials { get; set; }
        public CookieContainer Cookies { get; set; }
        public bool HasAuthenticationCookie { get; set; }
        public DateTime Expires { get; set; }
        public bool IsValid { get; set; }
        public long InvalidationTimeStamp { get; set; }
        public IAuthenticationInfo AuthenticationInfo { get; set; }

        #endregion
    }
}
