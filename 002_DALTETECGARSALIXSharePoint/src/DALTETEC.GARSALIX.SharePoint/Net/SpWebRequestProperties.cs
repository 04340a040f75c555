namespace DALTETEC.GARSALIX.SharePoint.Net
{
    using System.Collections.Generic;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// The connection settings of a SharePoint request (cookies, credentials, proxy, client certificates, extra headers),
    /// applied to every HTTP request of a <see cref="SpClientContext"/> or <see cref="SpWebClient"/>.
    /// </summary>
    public class SpWebRequestProperties
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpWebRequestProperties"/> class.
        /// </summary>
        public SpWebRequestProperties()
        {
            this.ExtraHeaders = new Dictionary<string, string>();
        }

        /// <summary>Gets or sets the cookies sent and received (authentication cookies).</summary>
        public CookieContainer CookieContainer { get; set; }

        /// <summary>Gets or sets a value indicating whether the Windows credentials of the user are sent when the request carries no other credentials.</summary>
        public bool UseDefaultCredentials { get; set; }

        /// <summary>Gets or sets a value indicating whether the authorization header is sent with the first request.</summary>
        public bool PreAuthenticate { get; set; }

        /// <summary>Gets or sets the proxy.</summary>
        public IWebProxy Proxy { get; set; }

        /// <summary>Gets or sets the client certificates.</summary>
        public X509Certificate[] UserCertificates { get; set; }

        /// <summary>Gets the headers added to each request.</summary>
        public IDictionary<string, string> ExtraHeaders { get; private set; }

        /// <summary>
        /// Applies the settings to a request.
        /// </summary>
        /// <param name="request">The request to set up.</param>
        public void ApplyTo(HttpWebRequest request)
        {
            if (request == null)
            {
                return;
            }

            if (this.CookieContainer != null)
            {
                request.CookieContainer = this.CookieContainer;
            }

            if (this.UseDefaultCredentials && request.Credentials == null)
            {
                request.UseDefaultCredentials = true;
            }

            request.PreAuthenticate = this.PreAuthenticate;

            if (this.Proxy != null)
            {
                request.Proxy = this.Proxy;
            }

            if (this.UserCertificates != null && this.UserCertificates.Length > 0)
            {
                request.ClientCertificates.AddRange(this.UserCertificates);
            }

            foreach (KeyValuePair<string, string> header in this.ExtraHeaders)
            {
                request.Headers[header.Key] = header.Value;
            }
        }
    }
}
