/*
 * Holds the settings for signing in through a token service: the realm, the service URL and the
 * SharePoint site URL. The two URL getters add a trailing slash on read, and SharePointSiteRootUrl
 * reduces the stored site URL to its scheme and authority.
 */
using System;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Adfs
{
    internal sealed class AdfsAuthenticationInfo : IAuthenticationInfo
    {
        private string stsUrl;
        private string sharePointSiteUrl;

        public string RealmUrn { get; set; }

        public string StsUrl
        {
            get
            {
                // Null stays null, and a value without a trailing slash gains one on read; the
                // stored value is not changed.
                if (stsUrl != null)
                {
                    if (!stsUrl.EndsWith("/")) return stsUrl + "/";
                    else return stsUrl;
                }
                else return stsUrl;
            }
            set
            {
                stsUrl = value;
            }
        }
        public string SharePointSiteUrl
        {
            get
            {
                if (sharePointSiteUrl != null)
                {
                    if (!sharePointSiteUrl.EndsWith("/")) return sharePointSiteUrl + "/";
                    else return sharePointSiteUrl;
                }
                else return sharePointSiteUrl;
            }
            set
            {
                sharePointSiteUrl = value;
            }
        }

        public string SharePointSiteRootUrl
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(sharePointSiteUrl))
                {
                    var uri = new Uri(sharePointSiteUrl, UriKind.RelativeOrAbsolute);
                    return string.Format("{0}://{1}/", uri.Scheme, uri.Authority);
                }
                else return null;
            }
        }

        public string Name
        {
            get
            {
                return "AdfsAuthenticationInfo";
            }
        }
    }
}
