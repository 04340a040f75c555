namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Adfs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Threading;
    using System.Web;
    using Infrastructure;
    using Infrastructure.Composition;
    using Infrastructure.Configuration;
    using Microsoft.IdentityModel.Protocols.WSTrust;
    using SharePoint.Net;
    using Tokens;
    using Helpers;
    using DALTETEC.GARSALIX.SharePoint.Web.Utilities;

    /// <summary>
    /// Implements a <see cref="IAuthenticationProvider"/>
    /// that retrieves an STS SAML token via ADFS by using the credentials that
    /// are passed by a caller or the default credentials, using WS-Trust (February 2005),
    /// and exchanges it for a FedAuth cookie.
    /// </summary>
    internal sealed class AdfsAuthenticationProvider : IAuthenticationProvider, IDisposable
    {
        #region Internal Fields

        /// <summary>
        /// Shared by every instance and filled only once, by EnsureConfiguration. Authenticate
        /// enumerates both lists, so CanAuthenticate must have loaded them first.
        /// </summary>
        internal static List<string> realms;
        internal static List<string> servers;

        #endregion


        #region Private Fields

        /// <summary>
        /// Replaced for every server/realm pair in Authenticate. The private helpers read it
        /// instead of taking it as an argument, so they only work inside that loop.
        /// </summary>
        private AdfsAuthenticationInfo authenticationInfo;

        private IWebServiceLocator webServiceLocator;

        private IWebServiceContract webServiceContract;

        private CancellationToken cancellationToken;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="webServiceLocator">A <see cref="IWebServiceLocator"/> for locating the actual web service URL for this authentication provider.</param>
        /// <param name="webServiceContract">A <see cref="IWebServiceContract"/> for communicating with the web service.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for interrupting requests.</param>
        /// <exception cref="System.ArgumentNullException">
        /// If webServiceLocator is a null reference (Nothing in Visual Basic),
        /// if webServiceContract is a null reference (Nothing in Visual Basic)
        /// </exception>
        public AdfsAuthenticationProvider(IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            if (webServiceLocator == null) {
                throw new ArgumentNullException("webServiceLocator");
            }
            if (webServiceContract == null) {
                throw new ArgumentNullException("webServiceContract");
            }

            this.webServiceLocator = webServiceLocator;
            this.webServiceContract = webServiceContract;
            this.cancellationToken = cancellationToken;
        }

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Checks if the <see cref="AdfsAuthenticationProvider"/> can be used for authentication.
        /// </summary>
        /// <param name="webServiceContract">A <see cref="IWebServiceContract"/> for communicating with the web service.</param>
        /// <returns>true if authentication by using the AdfsAuthenticationProvider authentication provider is possible; otherwise, false</returns>
        internal static bool CanAuthenticate(IWebServiceContract webServiceContract)
        {
            // Returns true only when at least one server and one realm are configured. Any
            // exception while loading configuration reports false instead of propagating.
            var result = false;
            try {
                EnsureConfiguration();

                if ((servers != null) && (servers.Count > 0) && 
                    (realms != null) && (realms.Count > 0)) {
                    result = true;
                }
            } catch {
                result = false;
            }
            return result;
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Ensures the whole configuration was properly loaded.
        /// </summary>
        private static void EnsureConfiguration()
        {
            // The configuration was not initialized yet
            if ((realms == null) || (servers == null)) {
                // Loads only while either list is still null. After both are set, later
                // configuration changes are not picked up. If the service or provider is null,
                // both lists stay null.
                var configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
                if (configurationService != null) {
                    var configurationProvider = configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.SharePoint.ConfigurationProvider>();
                    if (configurationProvider != null) {
                        realms = ParseConfigurationValue(configurationProvider.WebSecurityAuthenticationProvidersAdfsRealms);
                        servers = ParseConfigurationValue(configurationProvider.WebSecurityAuthenticationProvidersAdfsServers);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the by a delimiter separated configuration value into a list of strings.
        /// </summary>
        /// <param name="configurationValue">Configuration value separated by a ';'.</param>
        /// <returns>List of strings</returns>
        private static List<string> ParseConfigurationValue(string configurationValue)
        {
            // Never returns null. Null or whitespace input yields an empty list. Entries are
            // trimmed and blanks dropped, so "a; ;b;" gives ["a", "b"].
            var result = new List<string>();
            if (!string.IsNullOrWhiteSpace(configurationValue)) {
                var temp = configurationValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in temp) {
                    var trimmed = item.Trim();
                    if (!string.IsNullOrWhiteSpace(trimmed)) {
                        result.Add(trimmed);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the SAML token.
        /// </summary>
        /// <param name="networkCredential">The network credential for accessing the STS.</param>
        /// <returns>SAML token.</returns>
        private string GetSamlToken(NetworkCredential networkCredential)
        {
            var endpoints = new
            {
                SPTrust = string.Format("{0}_trust/", authenticationInfo.SharePointSiteRootUrl),
                SPAuthenticate = string.Format("{0}_layouts/15/Authenticate.aspx", authenticationInfo.SharePointSiteRootUrl)
            };

            var wctx = authenticationInfo.SharePointSiteUrl;

            // The STS token must exist before the POST because it becomes the wresult field.
            // Exceptions propagate to TryAuthenticate, which logs them and returns null.
            var samlToken = GetStsResponse(networkCredential);

            // Login to SharePoint
            var httpRequest = WebRequest.Create(endpoints.SPAuthenticate) as HttpWebRequest;
            if (httpRequest != null) {
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                // Without a CookieContainer, HttpWebResponse.Cookies is not populated and the
                // FedAuth cookie could not be read.
                httpRequest.CookieContainer = new CookieContainer();
                // The cookie-setting response is read directly instead of following its redirect.
                httpRequest.AllowAutoRedirect = false;
                var stream = httpRequest.GetRequestStream();
                // This is a WS-Federation sign-in form post. Both values are URL-encoded because
                // the token is raw XML.
                string hybridToken = string.Format("wa=wsignin1.0&wctx={0}&wresult={1}",
                    HttpUtility.UrlEncode(wctx),
                    HttpUtility.UrlEncode(samlToken));
                var data = Encoding.UTF8.GetBytes(hybridToken);
                stream.Write(data, 0, data.Length);
                stream.Close();

                var response = httpRequest.GetResponse() as HttpWebResponse;
                if (response != null) {
                    try {
                        // Check if cookies are available
                        if ((response.Cookies != null) && (response.Cookies.Count > 0)) {
                            // Get FedAuth cookie
                            foreach (Cookie cookie in response.Cookies.Cast<Cookie>().Where(cookie => cookie.Name == CookieHelper.FedAuthCookieName)) {
                                // The first FedAuth cookie wins. The finally block still closes
                                // the response.
                                return cookie.Value;
                            }
                        }
                    } finally {
                        response.Close();
                    }
                }
            }
            // An empty string means no FedAuth cookie; TryAuthenticate treats that as failure.
            return string.Empty;
        }

        /// <summary>
        /// Gets the STS response.
        /// </summary>
        /// <param name="networkCredential">The network credential for accessing the STS.</param>
        /// <returns>SAML token.</returns>
        private string GetStsResponse(NetworkCredential networkCredential)
        {
            // StsUrl always ends with '/', so this forms
            // ".../adfs/services/trust/2005/windowstransport", the Windows-transport WS-Trust
            // February 2005 endpoint.
            var endpoints = new
            {
                ADFSTrust = string.Format("{0}adfs/services/trust/2005/windowstransport", authenticationInfo.StsUrl)
            };

            // SAML Token request
            var rst = new RequestSecurityToken {
                RequestType = "http://schemas.xmlsoap.org/ws/2005/02/trust/Issue",
                AppliesTo = new EndpointAddress(authenticationInfo.RealmUrn),
                KeyType = "http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey"
            };

            var action = "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue";

            // Transport security with Windows client credentials matches the windowstransport
            // endpoint. Message security and security-context sessions are switched off.
            var binding = new WSHttpBinding {
                Security = {
                    Mode = SecurityMode.Transport,
                    Message = {
                        ClientCredentialType = MessageCredentialType.None,
                        EstablishSecurityContext = false
                    }
                }
            };
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;

            var endpoint1 = new EndpointAddress(authenticationInfo.StsUrl);
            var endpoint2 = new EndpointAddress(endpoints.ADFSTrust);

            var client = new WSTrustFeb2005ContractClient(binding, endpoint2);
            // NTLM is allowed alongside Kerberos, and the STS may impersonate the caller.
            client.ClientCredentials.Windows.AllowNtlm = true;
            client.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            // A null credential falls back to the current process identity's default network
            // credentials.
            if (networkCredential != null) {
                client.ClientCredentials.Windows.ClientCredential = networkCredential;
            } else {
                client.ClientCredentials.Windows.ClientCredential = CredentialCache.DefaultNetworkCredentials;
            }

            // Get response
            Message response = null;
            try {
                // EndIssue is called right away, so this blocks until the STS answers. The
                // cancellation token is not observed during the call.
                var result = client.BeginIssue(
                    Message.CreateMessage(
                        MessageVersion.Default,
                        action,
                        new RequestBodyWriter(new WSTrustFeb2005RequestSerializer(), rst)
                    )
                    , null, null);
                
                response = client.EndIssue(result);
            } finally {
                // The channel is closed whether or not Issue threw.
                client.Close();
            }

            // Check if we got the response
            if (response == null) {
                return null;
            }

            // Return token
            return response.GetReaderAtBodyContents().ReadOuterXml();
        }

        /// <summary>
        /// Tries to authenticate with NTLM
        /// </summary>
        /// <param name="networkCredential">A <see cref="NetworkCredential"/> containing the credentials for authentication, or <c>null</c>.</param>
        /// <returns>The successfully authenticated authentication token, or <c>null</c> if the authentication failed.</returns>
        private IAuthenticationToken TryAuthenticate(NetworkCredential networkCredential)
        {
            // Any exception is logged at Debug level and yields null, which makes Authenticate try
            // the next server/realm pair.
            IAuthenticationToken token = null;

            try {
                var expirationTime = DateTime.MinValue;

                string cookieValue = null;

                if (cookieValue == null) {

                    // Retrieve a new token
                    cookieValue = GetSamlToken(networkCredential).Trim();

                    // The expiry is a fixed 24 hours from local time, not the issued token's
                    // lifetime.
                    expirationTime = DateTime.Now.AddHours(24);
                }

                // Check if we got a SAML token
                if (!string.IsNullOrWhiteSpace(cookieValue)) {
                    // Create FedAuth cookie
                    var fedAuthCookie = new Cookie(CookieHelper.FedAuthCookieName, cookieValue) {
                        Expires = expirationTime,
                        Path = "/",
                        Secure = true,
                        HttpOnly = true,
                        Domain = new Uri(webServiceContract.ServiceUrl).Host
                    };

                    // Create cookie container
                    var cookieContainer = new CookieContainer();
                    cookieContainer.Add(fedAuthCookie);

                    // Create SP connection
                    var spConnectionManager = ServiceLocator.Current.GetInstance<SpConnectionManager>();
                    var spConnectionRequest = new SpConnectionRequest(webServiceContract.ServiceUrl, null, default(CancellationToken), false, false);

                    // Get the ID of the current web and login name of current user
                    var webId = Guid.Empty;
                    string loginName = null;

                    // Create client context
                    using (var clientContext = spConnectionManager.CreateClientContext(spConnectionRequest)) {
                        clientContext.WebRequestProperties.CookieContainer = cookieContainer;
                        GetWebIdAndLoginName(clientContext, out webId, out loginName);
                    }

                    // Create token
                    token = new AuthenticationToken(webServiceContract.HostId) {
                        LoginName = loginName,
                        AuthenticationInfo = authenticationInfo,
                        Cookies = cookieContainer,
                        HasAuthenticationCookie = true,
                        Credentials = networkCredential,
                        Expires = expirationTime,
                        InvalidationTimeStamp = DateTime.Now.Ticks,
                        IsValid = true
                    };
                }
            } catch (Exception ex) {
                Infrastructure.Logging.Logger.Current.Log(ex.ToString(), Infrastructure.Logging.Category.Debug, Infrastructure.Logging.Priority.High);
            }

            return token;
        }

        /// <summary>
        /// Gets the web id and login name.
        /// </summary>
        /// <param name="clientContext"> The client context.</param>
        /// <param name="webId"> The web id.</param>
        /// <param name="loginName"> The login name.</param>
        private void GetWebIdAndLoginName(Microsoft.SharePoint.Client.ClientContext clientContext, out Guid webId, out string loginName)
        {
            // A single ExecuteQuery loads both the web id and the login name. Server errors
            // surface as exceptions to the caller.
            Require.Argument(clientContext, "clientContext");

            webId = Guid.Empty;
            loginName = null;

            // Load current web and current user
            var web = clientContext.Web;
            var currentUser = web.CurrentUser;

            // Load required properties
            clientContext.Load(web, w => w.Id);
            clientContext.Load(currentUser, u => u.LoginName);
            clientContext.ExecuteQuery();

            // Get property values
            webId = web.Id;
            loginName = currentUser.LoginName;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Tries to authenticate
        /// </summary>
        /// <param name="networkCredential">A <see cref="NetworkCredential"/> containing the credentials for authentication, or <c>null</c>.</param>
        /// <returns>The successfully authenticated authentication token, or <c>null</c> if the authentication failed.</returns>
        public IAuthenticationToken Authenticate(NetworkCredential networkCredential)
        {
            IAuthenticationToken result = null;

            // Tries every server × realm pair in configuration order and stops at the first token.
            // For example, 2 servers and 3 realms give at most 6 attempts. Cancellation is checked
            // before each attempt and throws out of this method. The servers and realms lists must
            // already be loaded.
            foreach (var server in servers) {
                cancellationToken.ThrowIfCancellationRequested();
                if (result != null) {
                    break;
                }

                foreach (var realm in realms) {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (result != null) {
                        break;
                    }
                    
                    // A fresh instance per attempt, so the returned token keeps the info of the
                    // pair that succeeded.
                    authenticationInfo = new AdfsAuthenticationInfo();
                    authenticationInfo.RealmUrn = realm;
                    authenticationInfo.SharePointSiteUrl = webServiceContract.ServiceUrl;
                    // Url of the ADFS server
                    authenticationInfo.StsUrl = server;

                    result = TryAuthenticate(networkCredential);
                }
            }
            
            return result;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only instance references are dropped. The static realm and server lists stay loaded for
        /// other instances.
        /// </summary>
        public void Dispose()
        {
            authenticationInfo = null;
            webServiceContract = null;
            webServiceLocator = null;
        }

        #endregion

        public bool CanUseDefaultCredentials
        {
            get { return true; }
        }

        public bool CanUseNetworkCredentials
        {
            get { return true; }
        }
    }
}
