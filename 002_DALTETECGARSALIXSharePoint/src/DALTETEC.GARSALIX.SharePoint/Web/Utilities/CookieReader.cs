/*
 * Reads every cookie WinINet holds for a URL, HttpOnly ones included. It returns them as a single
 * string, or null on failure.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.SharePoint.Web.Utilities
{
    internal class CookieReader
    {
	    /// <summary>
	    /// Passing this flag lets InternetGetCookieEx also return HttpOnly cookies, which are left
	    /// out otherwise.
	    /// </summary>
	    private const Int32 INTERNET_COOKIE_HTTPONLY = 0x00002000;


        [DllImport("wininet.dll", SetLastError = true)]
        static extern bool InternetGetCookieEx(
            string url,
            string cookieName,
            StringBuilder cookieData,
            ref int size,
            Int32 flags,
            IntPtr pReserved);

        public static string GetCookie(string url)
        {
            // A 512-character buffer is tried first. If the call fails, WinINet writes the needed
            // size back into size, and a second call uses a buffer of that size.
            int size = 512;
            StringBuilder sb = new StringBuilder(size);

            if (!InternetGetCookieEx(url, null, sb, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
            {
                // A negative size after failure returns null with no second attempt.
                if (size < 0)
                {
                    return null;
                }

                sb = new StringBuilder(size);

                // If the resized call also fails, the result is null.
                if (!InternetGetCookieEx(url, null, sb, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
                {
                    return null;
                }
            }

            return sb.ToString();
        }
    }
}
