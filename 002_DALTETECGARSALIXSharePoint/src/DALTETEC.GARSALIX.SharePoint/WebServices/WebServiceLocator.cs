using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web.Services.Protocols;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Management;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;
using DALTETEC.GARSALIX.SharePoint.Web.Utilities.MUI;
using DALTETEC.GARSALIX.SharePoint.WebServices.ServiceLocationManagement;

namespace DALTETEC.GARSALIX.SharePoint.WebServices
{
    /// <summary>
    /// Hands out the SOAP proxies, the HTTP client and plain web requests for a SharePoint web: each one points at
    /// the web of the <see cref="IWebServiceContract"/> and carries the authentication of its host
    /// (token of the <see cref="AuthenticationManager"/>), the proxy and the client certificates.
    /// </summary>
    public class WebServiceLocator : IWebServiceLocator
    {
        /// <summary>
        /// Marks a URL as already naming a service; matched ignoring case.
        /// </summary>
        private const string SERVICES_FOLDER = "/_vti_bin/";

        /// <summary>
        /// The authentication manager of the locator (one token per host); also used by the connection manager and the browser control.
        /// </summary>
        internal IAuthenticationManager authenticationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceLocator"/> class.
        /// </summary>
        /// <param name="configurationService">The configuration service (authentication settings).</param>
        /// <param name="certificateLocator">The locator of the client certificates.</param>
        /// <param name="webProxyLocator">The locator of the web proxy.</param>
        public WebServiceLocator(IConfigurationService configurationService, ICertificateLocator certificateLocator, IWebProxyLocator webProxyLocator)
        {
            if (certificateLocator == null)
            {
                throw new ArgumentNullException("certificateLocator");
            }

            if (webProxyLocator == null)
            {
                throw new ArgumentNullException("webProxyLocator");
            }

            this.CertificateLocator = certificateLocator;
            this.WebProxyLocator = webProxyLocator;
            this.authenticationManager = new Web.Security.Authentication.Management.AuthenticationManager(this, new Web.Security.Authentication.Management.ConfigurationProvider(configurationService));
        }

        /// <summary>Gets the locator of the client certificates.</summary>
        public ICertificateLocator CertificateLocator { get; private set; }

        /// <summary>Gets the locator of the web proxy.</summary>
        public IWebProxyLocator WebProxyLocator { get; private set; }

        #region IWebServiceLocator Members

        /// <summary>
        /// Creates a SOAP proxy for the web of the contract: its URL is the service of that web (e.g. {web}/_vti_bin/Lists.asmx).
        /// </summary>
        public T GetService<T>(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool preAuthenticate = true, bool promptForCredentials = true) where T : new()
        {
            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            // Checked before anything is created or any token is fetched.
            cancellationToken.ThrowIfCancellationRequested();

            T service = new T();

            // Types that are not HttpWebClientProtocol are returned as plain new T(), without URL,
            // credentials or cookies.
            HttpWebClientProtocol protocol = service as HttpWebClientProtocol;
            if (protocol != null)
            {
                protocol.Url = GetServiceUrl(webServiceContract.ServiceUrl, protocol.Url);

                IAuthenticationToken authToken = this.GetAuthenticationToken(webServiceContract, cancellationToken, preAuthenticate, promptForCredentials);

                // The language cookies below go into whatever container is assigned here,
                // including the token's.
                protocol.CookieContainer = (authToken != null && authToken.Cookies != null) ? authToken.Cookies : new CookieContainer();

                // Credentials come from the token first, then from the contract. Default Windows
                // credentials are used only when there is no authentication cookie; with a cookie
                // and no credentials, nothing is set.
                NetworkCredential credentials = this.GetCredentials(webServiceContract, authToken);
                if (credentials != null)
                {
                    protocol.Credentials = credentials;
                }
                else if (authToken == null || !authToken.HasAuthenticationCookie)
                {
                    protocol.UseDefaultCredentials = true;
                }

                // Always true whatever preAuthenticate says; that flag only decides whether a
                // token is fetched.
                protocol.PreAuthenticate = true;
                protocol.Proxy = this.WebProxyLocator.GetWebProxy(protocol.Url);

                X509Certificate[] userCertificates = this.CertificateLocator.GetClientCertificates();
                if (userCertificates != null && userCertificates.Length > 0)
                {
                    protocol.ClientCertificates.AddRange(userCertificates);
                }

                // Runs last so it writes into the final cookie container.
                LanguageSwitcher.Current.SetLanguageCookie(webServiceContract, protocol.CookieContainer);
            }

            return service;
        }

        /// <summary>
        /// Creates the HTTP client for the web of the contract (downloads, uploads, REST calls).
        /// </summary>
        public WebServiceClient GetServiceClient(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool preAuthenticate = true, bool promptForCredentials = true)
        {
            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            cancellationToken.ThrowIfCancellationRequested();

            // With preAuthenticate false no token is fetched, so a fresh container and the
            // contract's or default credentials are used.
            IAuthenticationToken authToken = this.GetAuthenticationToken(webServiceContract, cancellationToken, preAuthenticate, promptForCredentials);

            WebServiceClient client = new WebServiceClient();
            client.CookieContainer = (authToken != null && authToken.Cookies != null) ? authToken.Cookies : new CookieContainer();

            NetworkCredential credentials = this.GetCredentials(webServiceContract, authToken);
            if (credentials != null)
            {
                client.Credentials = credentials;
            }
            else if (authToken == null || !authToken.HasAuthenticationCookie)
            {
                client.UseDefaultCredentials = true;
            }

            client.Proxy = this.WebProxyLocator.GetWebProxy(webServiceContract.ServiceUrl);
            // Never null: an empty array is used when the locator returns none.
            client.UserCertificates = this.CertificateLocator.GetClientCertificates() ?? new X509Certificate[0];
            // Body buffering is kept only without an authentication cookie, so the body can be
            // resent after a credential challenge.
            client.AllowWriteStreamBuffering = (authToken == null || !authToken.HasAuthenticationCookie);

            LanguageSwitcher.Current.SetLanguageCookie(webServiceContract, client.CookieContainer);

            return client;
        }

        /// <summary>
        /// Creates a plain HTTP request for a URL of the web of the contract.
        /// </summary>
        public WebRequest GetWebRequest(IWebServiceContract webServiceContract, string url, CancellationToken cancellationToken, bool preAuthenticate = true, bool promptForCredentials = true)
        {
            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Only HTTP(S) URLs work here: other schemes do not create an HttpWebRequest, and the
            // cast throws.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            IAuthenticationToken authToken = this.GetAuthenticationToken(webServiceContract, cancellationToken, preAuthenticate, promptForCredentials);

            request.CookieContainer = (authToken != null && authToken.Cookies != null) ? authToken.Cookies : new CookieContainer();

            NetworkCredential credentials = this.GetCredentials(webServiceContract, authToken);
            if (credentials != null)
            {
                request.Credentials = credentials;
            }
            else if (authToken == null || !authToken.HasAuthenticationCookie)
            {
                request.UseDefaultCredentials = true;
            }

            request.PreAuthenticate = true;
            request.Proxy = this.WebProxyLocator.GetWebProxy(url);

            X509Certificate[] userCertificates = this.CertificateLocator.GetClientCertificates();
            if (userCertificates != null && userCertificates.Length > 0)
            {
                request.ClientCertificates.AddRange(userCertificates);
            }

            // Sent on every request. Unlike the other factories, no language cookie or header is
            // set here.
            request.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
            request.AllowWriteStreamBuffering = (authToken == null || !authToken.HasAuthenticationCookie);

            return request;
        }

        /// <summary>
        /// Decides whether a failed call is worth retrying: not for a missing resource (404), a cancellation or a
        /// SOAP fault; yes for other transport errors, after dropping the token of the host when access was refused (401/403).
        /// </summary>
        public bool TryHandleServiceException(IWebServiceContract webServiceContract, Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            // Logged before any decision, so failures that are not retried are recorded too.
            Logger.Current.Log(exception.ToString(), Category.Exception, Priority.High);

            if (exception is OperationCanceledException || exception is SoapException)
            {
                return false;
            }

            WebException webException = exception as WebException;
            if (webException == null)
            {
                return false;
            }

            HttpStatusCode? statusCode = null;
            HttpWebResponse response = webException.Response as HttpWebResponse;
            if (response != null)
            {
                statusCode = response.StatusCode;
            }

            // Without a response, the status is read from the message text, e.g. "(404) Not
            // Found".
            if (statusCode == HttpStatusCode.NotFound || webException.Message.Contains("404"))
            {
                return false;
            }

            // The token of the host is dropped, passing the current time in ticks, and the call is
            // still reported as retryable.
            if (statusCode == HttpStatusCode.Unauthorized || statusCode == HttpStatusCode.Forbidden
                || webException.Message.Contains("401") || webException.Message.Contains("403"))
            {
                if (webServiceContract != null)
                {
                    this.authenticationManager.InvalidateAuthenticationToken(webServiceContract, DateTime.Now.Ticks);
                }
            }

            // Any other WebException, e.g. a timeout or connection failure, counts as retryable.
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The URL of a service of a web: {web}/_vti_bin/{service file}, the file taken from the proxy's default URL.
        /// A contract URL that already names a service is kept.
        /// </summary>
        internal static string GetServiceUrl(string webUrl, string defaultServiceUrl)
        {
            // For a blank web URL, the proxy's default URL is used unchanged.
            if (string.IsNullOrWhiteSpace(webUrl))
            {
                return defaultServiceUrl;
            }

            if (webUrl.IndexOf(SERVICES_FOLDER, StringComparison.OrdinalIgnoreCase) > -1)
            {
                return webUrl;
            }

            string serviceFile = defaultServiceUrl;
            if (!string.IsNullOrEmpty(serviceFile))
            {
                int index = serviceFile.IndexOf(SERVICES_FOLDER, StringComparison.OrdinalIgnoreCase);
                serviceFile = index > -1 ? serviceFile.Substring(index + SERVICES_FOLDER.Length) : serviceFile.Substring(serviceFile.LastIndexOf('/') + 1);
            }

            return webUrl.TrimEnd('/') + SERVICES_FOLDER + serviceFile;
        }

        private IAuthenticationToken GetAuthenticationToken(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool preAuthenticate, bool promptForCredentials)
        {
            // With preAuthenticate false no token is fetched, so no prompt can appear.
            if (!preAuthenticate)
            {
                return null;
            }

            return this.authenticationManager.GetAuthenticationToken(webServiceContract, cancellationToken, promptForCredentials);
        }

        private NetworkCredential GetCredentials(IWebServiceContract webServiceContract, IAuthenticationToken authToken)
        {
            // Token credentials win over the contract's. The contract must not be null here.
            if (authToken != null && authToken.Credentials != null)
            {
                return authToken.Credentials;
            }

            if (webServiceContract.Credentials != null)
            {
                return webServiceContract.Credentials.GetNetworkCredential();
            }

            return null;
        }

        #endregion
    }
}
