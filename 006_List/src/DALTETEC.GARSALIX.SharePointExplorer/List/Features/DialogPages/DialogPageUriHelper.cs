/*
 * Static helpers that turn a Uri into strings and parts for dialog pages, almost all of them built
 * on ConvertToString, which gives null for a null uri. Some answer yes or no questions: whether a
 * uri is empty, whether it is a web address, and whether it carries the #// marker. Others take
 * pieces apart: the page file name comes from the url with its query stripped, and the parameter
 * collection comes from the query read after the #// marker is removed. BuildUrl goes the other
 * way, joining a base url and a parameter collection.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;

    public static class DialogPageUriHelper
    {
        #region Public Static Methods

        /// <summary>
        /// Uses Uri.ToString, the canonical unescaped form, not OriginalString; the optional
        /// lowering uses the current culture.
        /// </summary>
        public static string ConvertToString(Uri uri, bool convertToLower = false)
        {
            if (uri != null)
            {
                var url = uri.ToString();
                if (convertToLower)
                {
                    return url.ToLower();
                }
                return url;
            }
            return null;
        }

        public static bool IsNullOrEmpty(Uri uri)
        {
            // Return true if uri has no string.
            var url = ConvertToString(uri);
            return string.IsNullOrWhiteSpace(url);
        }

        public static bool IsWeb(Uri uri)
        {
            // Return true if uri starts with http.
            var url = ConvertToString(uri);
            // The prefix test ignores case, so http, HTTPS and any scheme starting with those four
            // letters all return true.
            return !string.IsNullOrWhiteSpace(url) && url.StartsWith("http", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsMDS(Uri uri)
        {
            // Return true if uri contains #//
            var url = ConvertToString(uri, true);
            // The lowered string is searched, but #// contains no letters, so lowering does not
            // change the match.
            return !string.IsNullOrWhiteSpace(url) && url.Contains("#//");
        }

        public static string GetPageName(Uri uri)
        {
            // Remove /sitepages/[home.aspx|Pages/DefaultWeb.aspx]?QueryString.
            var url = GetUrlWithoutQuery(uri);
            if (url != null && url.Contains("/"))
            {
                var fileName = url.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).Last();
                if (fileName.Contains("."))
                {
                    return fileName;
                }
            }
            return null;
        }

        public static string GetUrlWithoutQuery(Uri uri)
        {
            var url = ConvertToString(uri);
            if (url != null && url.Contains("?"))
            {
                // Everything from the first ? on is dropped: a/b?x=1?y=2 gives a/b.
                return url.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries).First();
            }
            return url;
        }

        public static string GetQueryWithoutUrl(Uri uri)
        {
            // Remove ?Url=[URL DOESN'T MATTER]
            Uri u = uri;
            if (u.OriginalString.Contains("#//"))
            {
                u = new Uri(u.OriginalString.Replace("#//", string.Empty));
            }
            return u.Query;
        }

        public static NameValueCollection GetUrlParameters(Uri uri)
        {
            // Get parameters from uri.
            NameValueCollection newParameters = null;
            string query = GetQueryWithoutUrl(uri);
            if (query != null)
            {
                // ParseQueryString skips a leading ?, so ?x=1&y=2 yields x=1 and y=2.
                newParameters = HttpUtility.ParseQueryString(query);
            }

            // Return empty parameters if null.
            if (newParameters == null)
            {
                newParameters = new NameValueCollection();
            }
            return newParameters;
        }

        public static string BuildUrl(string url, NameValueCollection parameters)
        {
            // Append parameters.
            var u = url;
            if (parameters != null && parameters.Count > 0)
            {
                // A ? is always added, so a url that already holds a query gets a second one. The
                // query text comes from the collection's ToString, which encodes pairs only for
                // collections made by ParseQueryString; a plain NameValueCollection prints its
                // type name. A null or empty collection leaves the url unchanged.
                u = u + "?" + parameters.ToString();
            }

            // Return result url.
            return u;
        }
        #endregion Public Static Methods
    }
}
