namespace DALTETEC.GARSALIX.SharePoint.Net
{
    using System;
    using System.Net;

    /// <summary>
    /// <para class="ko">Implements a web client that applies SpWebRequestProperties to its requests.</para>
    /// <para class="en">Implements a web client that applies SpWebRequestProperties to its requests.</para>
    /// </summary>
    public class SpWebClient : WebClient
    {
        #region Contructors and Destructor

        /// <summary>
        /// <para class="ko">Initializes a new instance of the SpWebClient class.</para>
        /// <para class="en">Initializes a new instance of the SpWebClient class.</para>
        /// </summary>
        /// <param name="webRequestProperties">The SPWebRequestProperties for the proxy.</param>
        public SpWebClient(SpWebRequestProperties webRequestProperties)
        {
            // Only the constructor rejects null. The property setter still accepts it, which is
            // why GetWebRequest checks again.
            if (webRequestProperties == null)
            {
                throw new ArgumentNullException("webRequestProperties");
            }
            this.WebRequestProperties = webRequestProperties;
        }

        #endregion

        #region Instance Properties

        /// <summary>
        /// <para class="ko">Gets or sets the SPWebRequestProperties for the current instance.</para>
        /// <para class="en">Gets or sets the SPWebRequestProperties for the current instance.</para>
        /// </summary>
        public SpWebRequestProperties WebRequestProperties { get; set; }
        #endregion

        #region Overridden methods

        /// <summary>
        /// <para class="ko">Called by the framework to customize the http request.</para>
        /// <para class="en">Called by the framework to customize the http request.</para>
        /// </summary>
        /// <param name="address">The target uri of the request.</param>
        /// <returns>The customized WebRequest object.</returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            // The base call builds the request first, so the properties below are applied after
            // WebClient has set up its own headers and credentials.
            var request = base.GetWebRequest(address);
            if (this.WebRequestProperties != null)
            {
                // The cast yields null for requests that are not HTTP, for example file or ftp
                // addresses, and that null is what ApplyTo receives.
                var httpWebRequest = request as HttpWebRequest;
                this.WebRequestProperties.ApplyTo(httpWebRequest);
            }

            // The same request object is returned, so changes made by ApplyTo take effect.
            return request;
        }
        #endregion
    }
}
