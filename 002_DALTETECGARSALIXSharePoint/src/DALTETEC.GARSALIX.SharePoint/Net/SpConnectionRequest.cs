/*
 * Carries the settings for opening a connection to a SharePoint web: the absolute web URL,
 * preferred languages, a cancellation token, and flags for pre-authentication and credential
 * prompting.
 */
namespace DALTETEC.GARSALIX.SharePoint.Net
{
    using DALTETEC.GARSALIX.SharePoint.Client;
    using System;
    using System.Collections.Generic;

    public class SpConnectionRequest
    {
        /// <summary>
        /// Optional arguments default to null languages, a token that is never cancelled, and both
        /// flags true.
        /// </summary>
        public SpConnectionRequest(Uri webFullUrl, IEnumerable<System.Globalization.CultureInfo> userLanguages = default(IEnumerable<System.Globalization.CultureInfo>), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken), bool preAuthenticate = true, bool promptForCredentials = true)
        {
            WebFullUrl = webFullUrl;
            UserLanguages = userLanguages;
            CancellationToken = cancellationToken;
            PreAuthenticate = preAuthenticate;
            PromptForCredentials = promptForCredentials;
        }

        /// <summary>
        /// The string must be an absolute URI. A relative or malformed string makes the Uri
        /// constructor throw before any property is set.
        /// </summary>
        public SpConnectionRequest(string webFullUrl, IEnumerable<System.Globalization.CultureInfo> userLanguages = default(IEnumerable<System.Globalization.CultureInfo>), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken), bool preAuthenticate = true, bool promptForCredentials = true)
            : this(new Uri(webFullUrl, UriKind.Absolute), userLanguages, cancellationToken, preAuthenticate,promptForCredentials)
        {
        }

        public bool PreAuthenticate { get; set; }

        public bool PromptForCredentials { get; set; }

        public IEnumerable<System.Globalization.CultureInfo> UserLanguages { get; set; }

        public Uri WebFullUrl { get; set; }

        public System.Threading.CancellationToken CancellationToken { get; set; }
    }
}
