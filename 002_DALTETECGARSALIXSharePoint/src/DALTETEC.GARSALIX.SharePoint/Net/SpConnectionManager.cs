/*
 * Builds connections to a SharePoint web in three forms (a client context, a web client and a raw
 * HttpWebRequest), and decides whether a failed connection is worth retrying. Each create method
 * follows the same path. First it optionally gets an authentication token for the web's full URL.
 * Then it picks cookies and credentials from that token, and finally it applies the proxy, client
 * certificates and extra headers. The authentication manager is shared by all three create methods
 * and by TroubleshootConnectionError. On a 401 or 403 error, TroubleshootConnectionError
 * invalidates the cached form digest and the token for that URL.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Net.Globalization;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Management;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePoint.WebServices.ServiceLocationManagement;

namespace DALTETEC.GARSALIX.SharePoint.Net
{
    /// <summary>
    /// Manages connection settings to SharePoint services.
    /// </summary>
    public sealed class SpConnectionManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpConnectionManager"/> class.
        /// </summary>
        /// <param name="webServiceLocator">The web service locator.</param>
        /// <param name="certificateLocator">The certificate locator.</param>
        /// <param name="localizationManager">The localization manager.</param>
        public SpConnectionManager(IWebServiceLocator webServiceLocator, ICertificateLocator certificateLocator, LocalizationManager localizationManager, IWebProxyLocator proxyLocator)
        {
            // The locator is cast to the concrete WebServiceLocator to read its authentication
            // manager, so any other IWebServiceLocator implementation throws InvalidCastException
            // here.
            this.AuthenticationManager = ((WebServiceLocator)webServiceLocator).authenticationManager;
            this.CertificateLocator = certificateLocator;
            this.LocalizationManager = localizationManager; 
            this.ProxyLocator = proxyLocator;
            // ServicePointManager settings are process-wide: they apply to every ServicePoint
            // created afterwards, not only to connections made through this manager. Disabling
            // Nagle sends small writes at once instead of coalescing them.
            ServicePointManager.DefaultConnectionLimit = 10;
            ServicePointManager.UseNagleAlgorithm = false;
        }

        #region Properties

        /// <summary>
        /// Has no access modifier, so it is private. It is set only in the constructor and read by
        /// every create method and by TroubleshootConnectionError.
        /// </summary>
        IAuthenticationManager AuthenticationManager { get; set; }

        /// <summary>
        /// Gets the certificate locator.
        /// </summary>
        /// <value>The certificate locator.</value>
        public ICertificateLocator CertificateLocator { get; private set; }

        /// <summary>
        /// Gets the localization manager.
        /// </summary>
        /// <value>The localization manager.</value>
        public LocalizationManager LocalizationManager { get; private set; }

        /// <summary>
        /// Gets the proxy locator.
        /// </summary>
        /// <value>The proxy locator.</value>
        public IWebProxyLocator ProxyLocator { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the client context.
        /// </summary>
        /// <param name="connectionRequest">The connection request.</param>
        /// <returns>The connected <see cref="SpClientContext"/>.</returns>
        public SpClientContext CreateClientContext(SpConnectionRequest connectionRequest)
        {
            // Fails fast, before any token or network work, if the request or its WebFullUrl is
            // null.
            VerifyConnectionRequest(connectionRequest);

            IAuthenticationToken authToken = null;

            // A token is requested only when PreAuthenticate is set. The contract is keyed on the
            // full web URL string, and the request's cancellation token and prompt flag are passed
            // through unchanged.
            if (connectionRequest.PreAuthenticate)
            {
                authToken = AuthenticationManager.GetAuthenticationToken(new WebServiceContract(connectionRequest.WebFullUrl.ToString()),
                   connectionRequest.CancellationToken, connectionRequest.PromptForCredentials);
            }

            SpClientContext context = new SpClientContext(connectionRequest.WebFullUrl, new SpWebRequestProperties());

            // Credentials are chosen in this order. The token's cookies are used if present,
            // otherwise an empty container. Explicit token credentials come next. If the token has
            // neither credentials nor an authentication cookie, Windows default credentials are
            // used. With no token, the context gets a fresh container plus default credentials.
            if (authToken != null)
            {
                if(authToken.Cookies != null)
                    context.WebRequestProperties.CookieContainer = authToken.Cookies;
                else
                    context.WebRequestProperties.CookieContainer = new CookieContainer();

                if (authToken.Credentials != null)
                {
                    context.Credentials = authToken.Credentials;
                }
                else if (!authToken.HasAuthenticationCookie)
                {
                    context.WebRequestProperties.UseDefaultCredentials = true;
                }
            }
            else
            {
                context.WebRequestProperties.CookieContainer = new CookieContainer();
                context.WebRequestProperties.UseDefaultCredentials = true;
            }

            // Applied after either branch, so pre-authentication, proxy and certificates are set
            // however the credentials were chosen.
            context.WebRequestProperties.PreAuthenticate = true;
            context.WebRequestProperties.Proxy = ProxyLocator.GetWebProxy(connectionRequest.WebFullUrl);
            context.WebRequestProperties.UserCertificates = CertificateLocator.GetClientCertificates();

            // If the localization manager returns null, empty or whitespace, no Accept-Language
            // header is added at all.
            string acceptedLanguages = LocalizationManager.CreateAcceptLanguageHeaderValue(connectionRequest.UserLanguages);

            if (!string.IsNullOrWhiteSpace(acceptedLanguages))
            {
                context.WebRequestProperties.ExtraHeaders.Add("Accept-Language", acceptedLanguages);
            }

            // Added unconditionally, so every context carries this header with the value "f",
            // whichever authentication path was taken.
            context.WebRequestProperties.ExtraHeaders.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");

            return context;
        }

        /// <summary>
        /// Creates the web client.
        /// </summary>
        /// <param name="connectionRequest">The connection request.</param>
        /// <returns>The connected <see cref="SpWebClient"/>.</returns>
        public SpWebClient CreateWebClient(SpConnectionRequest connectionRequest)
        {
            // Same sequence as CreateClientContext, except that the client is built without the
            // web URL and some settings are written to both the client and its request properties.
            VerifyConnectionRequest(connectionRequest);

            IAuthenticationToken authToken = null;

            if (connectionRequest.PreAuthenticate)
            {
                authToken = AuthenticationManager.GetAuthenticationToken(new WebServiceContract(connectionRequest.WebFullUrl.ToString()),
                   connectionRequest.CancellationToken, connectionRequest.PromptForCredentials);
            }

            SpWebClient client = new SpWebClient(new SpWebRequestProperties());

            if (authToken != null)
            {
                if (authToken.Cookies != null)
                    client.WebRequestProperties.CookieContainer = authToken.Cookies;
                else
                    client.WebRequestProperties.CookieContainer = new CookieContainer();

                if (authToken.Credentials != null)
                {
                    client.Credentials = authToken.Credentials;
                }
                else if (!authToken.HasAuthenticationCookie)
                {
                    // Default credentials are set on the WebClient itself and on its request
                    // properties, so both hold the same value.
                    client.UseDefaultCredentials = true;
                    client.WebRequestProperties.UseDefaultCredentials = true;
                }
            }
            else
            {
                client.WebRequestProperties.CookieContainer = new CookieContainer();
                client.WebRequestProperties.UseDefaultCredentials = true;
                client.UseDefaultCredentials = true;
            }

            client.WebRequestProperties.PreAuthenticate = true;
            // The proxy is looked up twice for the same WebFullUrl, once for the WebClient and
            // once for its request properties.
            client.Proxy = ProxyLocator.GetWebProxy(connectionRequest.WebFullUrl);
            client.WebRequestProperties.Proxy = ProxyLocator.GetWebProxy(connectionRequest.WebFullUrl);
            client.WebRequestProperties.UserCertificates = CertificateLocator.GetClientCertificates();

            string acceptedLanguages = LocalizationManager.CreateAcceptLanguageHeaderValue(connectionRequest.UserLanguages);

            if (!string.IsNullOrWhiteSpace(acceptedLanguages))
            {
                client.WebRequestProperties.ExtraHeaders.Add("Accept-Language", acceptedLanguages);
            }

            client.WebRequestProperties.ExtraHeaders.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");

            return client;
        }

        /// <summary>
        /// Creates the web request.
        /// </summary>
        /// <param name="connectionRequest">The connection request.</param>
        /// <param name="webRequestUrl">The web request URL.</param>
        /// <returns>The connected <see cref="HttpWebRequest"/>.</returns>
        public HttpWebRequest CreateWebRequest(SpConnectionRequest connectionRequest, Uri webRequestUrl)
        {
            // Only null is checked here; VerifyConnectionRequest is not called, so WebFullUrl is
            // read below without its own check.
            if (connectionRequest == null)
            {
                throw new ArgumentNullException("connectionRequest");
            }

            // The request targets webRequestUrl, while the token and proxy are resolved for
            // connectionRequest.WebFullUrl. The cast throws InvalidCastException if the URI scheme
            // does not produce an HttpWebRequest.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(webRequestUrl);

            IAuthenticationToken authToken = null;

            if (connectionRequest.PreAuthenticate)
            {
                authToken = AuthenticationManager.GetAuthenticationToken(new WebServiceContract(connectionRequest.WebFullUrl.ToString()),
                   connectionRequest.CancellationToken, connectionRequest.PromptForCredentials);
            }

            if (authToken != null)
            {
                if (authToken.Cookies != null)
                    request.CookieContainer = authToken.Cookies;
                else
                    request.CookieContainer = new CookieContainer();

                if (authToken.Credentials != null)
                {
                    request.Credentials = authToken.Credentials;
                }
                else if (!authToken.HasAuthenticationCookie)
                {
                    request.UseDefaultCredentials = true;
                }
            }
            else
            {
                request.CookieContainer = new CookieContainer();
                request.UseDefaultCredentials = true;
            }

            request.Proxy = ProxyLocator.GetWebProxy(connectionRequest.WebFullUrl);

            // Certificates are added only when the locator returns a non-null, non-empty array.
            X509Certificate[] userCertificates = CertificateLocator.GetClientCertificates();
            if (userCertificates != null && userCertificates.Count() > 0)
            {
                request.ClientCertificates.AddRange(userCertificates);
            }

            // Buffering lets HttpWebRequest resend the body after an authentication challenge or
            // redirect. It is switched off only when the token holds an authentication cookie. For
            // example, no token gives true, a token with a cookie gives false, and a token without
            // one gives true.
            request.AllowWriteStreamBuffering = (authToken == null || !authToken.HasAuthenticationCookie);

            return request;
        }

        /// <summary>
        /// Troubles the shoot connection error. 
        /// </summary>
        /// <param name="webUrl">The web URL.</param>
        /// <param name="error">The error.</param>
        /// <returns>"True" if an error could be resolved, "false" otherwise.</returns>
        public bool TroubleshootConnectionError(string webUrl, Exception error)
        {
            // Starts as no retry. Any error that is not a WebException is logged and returns
            // false.
            bool attempRetry = false;

            // Every error is logged at high priority before it is classified. A null error throws
            // here.
            Logger.Current.Log(error.ToString(), Category.Exception, Priority.High);

            if (error is WebException)
            {
                // The status is found by searching the message text. For example, "(404) Not
                // Found" gives false, while any other WebException message, including one with no
                // status code, gives true.
                if (error.Message.Contains("404"))
                {
                    attempRetry = false;
                }
                else
                {
                    attempRetry = true;

                    // For 401 or 403, the form digest cached for webUrl is cleared, and the token
                    // is invalidated with the current local time in ticks.
                    if (error.Message.Contains("401") || error.Message.Contains("403"))
                    {
                        SpClientContext.InvalidateFormDigest(webUrl);
                        AuthenticationManager.InvalidateAuthenticationToken(new WebServiceContract(webUrl), DateTime.Now.Ticks);
                    }
                }
            }

            return attempRetry;
        }

        #endregion Methods

        /// <summary>
        /// Throws ArgumentNullException for a null request, and ArgumentOutOfRangeException (named
        /// after the request parameter) when WebFullUrl is null.
        /// </summary>
        void VerifyConnectionRequest(SpConnectionRequest connectionRequest)
        {
            if (connectionRequest == null)
            {
                throw new ArgumentNullException("connectionRequest");
            }

            if (connectionRequest.WebFullUrl == null)
            {
                throw new ArgumentOutOfRangeException("connectionRequest");
            }
        }
    }
}
