/*
 * Copies the cookies a CookieContainer holds for a URL into the WinINet cookie store, with one
 * InternetSetCookie call per cookie.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.SharePoint.Web.Utilities
{
    internal class CookieWriter
    {
	    private const Int32 INTERNET_COOKIE_HTTPONLY = 0x00002000;

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);
        [DllImport("wininet.dll")]
        public static extern InternetCookieState InternetSetCookieEx(string lpszURL, string lpszCookieName, string lpszCookieData, UInt32 dwFlags, Int32 dwReserved);

        public static void SetCookies(CookieContainer container, string url)
        {
            // new Uri throws UriFormatException for a malformed url. GetCookies returns only the
            // cookies whose domain and path match that URI.
            CookieCollection cookieCollection = container.GetCookies(new Uri(url));

            foreach(Cookie cookie in cookieCollection)
            {
                // The boolean result is not read, so a cookie that WinINet rejects does not stop
                // the loop.
                InternetSetCookie(url, null, cookie.ToString());
            }
        }
    }
}
