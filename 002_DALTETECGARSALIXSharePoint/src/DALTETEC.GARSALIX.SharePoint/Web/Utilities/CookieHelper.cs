/*
 * Builds cookie containers for a site root and checks whether they hold a FedAuth or SPOIDCRL
 * cookie. GetAuthenticationCookieContainer chains the steps: GetCookieContainer fetches the raw
 * cookie string for the root URL and parses it, and HasAuthenticationCookies then looks for an
 * authentication cookie name. All URLs are reduced to the host root first, so one cookie set
 * serves every path on a site.
 */
using System;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint.Web.Utilities
{
    public static class CookieHelper
    {
        public static readonly string FedAuthCookieName = "FedAuth";
        public static readonly string RtfaCookieName = "rtfA";
        public static readonly string SpoidcrlCookieName = "SPOIDCRL";

        public static bool HasAuthenticationCookies(CookieContainer cookieContainer, string url)
        {
            // Empty or null URLs return false before GetUri runs; a malformed URL still makes the
            // Uri constructor throw.
            bool hasAuthCookies = cookieContainer != null && !String.IsNullOrEmpty(url) && HasAuthenticationCookies(cookieContainer, GetUri(url));
            return hasAuthCookies;
        }

        public static bool HasAuthenticationCookies(CookieContainer cookieContainer, Uri url)
        {
            bool hasAuthCookies = false;
            if ((cookieContainer != null) && (url != null))
            {
                CookieCollection cookieCollection = cookieContainer.GetCookies(url);
                if (cookieCollection != null)
                {
                    // Any exception while enumerating is swallowed and the result stays false.
                    try
                    {
                        string cookieName;
                        foreach (Cookie cookie in cookieCollection)
                        {
                            cookieName = cookie.Name;
                            if (!string.IsNullOrWhiteSpace(cookieName))
                            {
                                // Names compare case-insensitively, so "fedauth" counts too.
                                if (cookieName.Equals(FedAuthCookieName, StringComparison.OrdinalIgnoreCase) || 
                                    cookieName.Equals(SpoidcrlCookieName, StringComparison.OrdinalIgnoreCase))
                                {
                                    hasAuthCookies = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    { 
                    }
                }
            }
            
            return hasAuthCookies;
        }

        public static CookieContainer GetCookieContainer(string url)
        {
            Uri uri = GetUri(url);
            string cookieValue = CookieReader.GetCookie(uri.ToString());
            if (!String.IsNullOrWhiteSpace(cookieValue))
            {
                // SetCookies expects comma-separated cookies, so "a=1; b=2" becomes "a=1,b=2".
                cookieValue = cookieValue.Replace("; ", ",").Replace(";", ",");
                CookieContainer cookieContainer = new CookieContainer();
                cookieContainer.SetCookies(uri, cookieValue);
                return cookieContainer;
            }
            
            // Null means no cookie text was found for the root URL.
            return null;
        }

        public static CookieContainer GetAuthenticationCookieContainer(string url)
        {
            CookieContainer cookieContainer = GetCookieContainer(url);
            // The container is returned only if it holds an authentication cookie, else null.
            if (HasAuthenticationCookies(cookieContainer, url))
            {
                return cookieContainer;
            }
            
            return null;
        }

        private static Uri GetUri(string url)
        {
            Uri uri = new Uri(url);
            uri = new Uri(uri, "/");
            return uri;
        }
    }
}
