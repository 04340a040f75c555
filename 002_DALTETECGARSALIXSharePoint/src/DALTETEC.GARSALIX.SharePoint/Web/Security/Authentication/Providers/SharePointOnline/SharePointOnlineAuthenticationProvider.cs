/*
 * Signs a user in to a SharePoint Online site and returns a token that carries the site's SPOIDCRL
 * cookie. The static GetSharePointOnlineAuthenticationInfo first probes the site with an OPTIONS
 * request and parses its IDCRL header into endpoint, type and policy. An instance built on that
 * info then runs Authenticate in three steps. It posts the user name and password in a WS-Trust
 * issue request to the security token service and takes the binary security token from the answer.
 * It sends that token in an Authorization header to the site's IDCRL endpoint, whose response sets
 * the cookie. Cancellation is checked between these steps.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.SharePointOnline
{
    /// <summary>
    /// Authenticates against SharePoint Online (IDCRL): the user's credentials are exchanged for a service token at the
    /// Microsoft Online security token service, which the site's IDCRL endpoint turns into the SPOIDCRL cookie.
    /// </summary>
    internal sealed class SharePointOnlineAuthenticationProvider : IAuthenticationProvider, IDisposable
    {
        /// <summary>
        /// Method of the probe request, whose answer carries the IDCRL parameters when the site
        /// uses them.
        /// </summary>
        internal const string WEB_REQUEST_METHOD_OPTIONS = "OPTIONS";
        /// <summary>
        /// Sent with value "t" on the probe and on the cookie request to announce that IDCRL
        /// authentication is accepted.
        /// </summary>
        internal const string WEB_REQUEST_HEADER_IDCRL_ACCEPTED = "X-IDCRL_ACCEPTED";
        /// <summary>
        /// Headers read in this order for the IDCRL parameters; WWW-Authenticate is the fallback
        /// when the first is absent or holds no IDCRL value.
        /// </summary>
        internal const string WEB_RESPONSE_HEADER_IDCRL_AUTH_PARAMS = "X-IDCRL_AUTH_PARAMS_V1";
        internal const string WEB_RESPONSE_HEADER_WWW_AUTHENTICATE = "WWW-Authenticate";
        /// <summary>
        /// The token service is called directly by RequestServiceToken rather than through the web
        /// service locator.
        /// </summary>
        internal const string SECURITY_TOKEN_SERVICE_URL = "https://login.microsoftonline.com/extSTS.srf";
        /// <summary>
        /// The presence of this cookie for the site URL is the test that the IDCRL request
        /// succeeded.
        /// </summary>
        internal const string IDCRL_COOKIE_NAME = "SPOIDCRL";

        #region Constructors

        /// <summary>
        /// All three service arguments are required. The cancellation token is kept for the checks
        /// in Authenticate and for the cookie request built by the locator.
        /// </summary>
        public SharePointOnlineAuthenticationProvider(SharePointOnlineAuthenticationInfo authenticationInfo, IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            if (authenticationInfo == null)
            {
                throw new ArgumentNullException("authenticationInfo");
            }

            if (webServiceLocator == null)
            {
                throw new ArgumentNullException("webServiceLocator");
            }

            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            this.AuthenticationInfo = authenticationInfo;
            this.WebServiceLocator = webServiceLocator;
            this.WebServiceContract = webServiceContract;
            this.CancellationToken = cancellationToken;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only an explicit user name and password work here; Windows default credentials are never
        /// offered.
        /// </summary>
        public bool CanUseDefaultCredentials
        {
            get { return false; }
        }

        public bool CanUseNetworkCredentials
        {
            get { return true; }
        }

        public SharePointOnlineAuthenticationInfo AuthenticationInfo { get; private set; }

        private IWebServiceLocator WebServiceLocator { get; set; }

        private IWebServiceContract WebServiceContract { get; set; }

        private CancellationToken CancellationToken { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Asks the site whether it authenticates through IDCRL (SharePoint Online) and returns its IDCRL parameters;
        /// null for any other site.
        /// </summary>
        internal static SharePointOnlineAuthenticationInfo GetSharePointOnlineAuthenticationInfo(IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            SharePointOnlineAuthenticationInfo authenticationInfo = null;
            WebResponse webResponse = null;

            try
            {
                WebRequest webRequest = webServiceLocator.GetWebRequest(webServiceContract, webServiceContract.ServiceUrl, cancellationToken, false, false);
                webRequest.Method = WEB_REQUEST_METHOD_OPTIONS;
                webRequest.Headers[WEB_REQUEST_HEADER_IDCRL_ACCEPTED] = "t";

                try
                {
                    webResponse = webRequest.GetResponse();
                }
                catch (WebException webException)
                {
                    // GetResponse throws WebException for error status codes such as 401. Its
                    // response still carries the headers, so it is parsed the same way; a failure
                    // with no response leaves the result null.
                    webResponse = webException.Response;
                }

                if (webResponse != null)
                {
                    // For example, an IDCRL Type="BPOSIDCRL", EndPoint="/_vti_bin/idcrl.svc/"
                    // value yields an info, while a Basic or NTLM challenge yields null and the
                    // next header is tried.
                    authenticationInfo = ParseAuthenticationInfo(webResponse.Headers[WEB_RESPONSE_HEADER_IDCRL_AUTH_PARAMS]);

                    if (authenticationInfo == null)
                    {
                        authenticationInfo = ParseAuthenticationInfo(webResponse.Headers[WEB_RESPONSE_HEADER_WWW_AUTHENTICATE]);
                    }

                    // A blank ServiceTarget falls back to the host name of the site URL, which
                    // becomes the AppliesTo address of the token request.
                    if (authenticationInfo != null && string.IsNullOrWhiteSpace(authenticationInfo.ServiceTarget))
                    {
                        authenticationInfo.ServiceTarget = new Uri(webServiceContract.ServiceUrl).Host;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller stops, instead of the site being treated
                // as not using IDCRL like every other failure below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged at debug level and reported as null, meaning the
                // site is taken as not using IDCRL.
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.Low);
                authenticationInfo = null;
            }
            finally
            {
                // The response is closed on every path, including the error response taken from a
                // WebException.
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }

            return authenticationInfo;
        }

        /// <summary>
        /// Parses an IDCRL header: IDCRL Type="BPOSIDCRL", EndPoint="/_vti_bin/idcrl.svc/", RootDomain="sharepoint.com", Policy="MBI".
        /// </summary>
        internal static SharePointOnlineAuthenticationInfo ParseAuthenticationInfo(string headerValue)
        {
            // The value must start with IDCRL, ignoring case and leading spaces; anything else,
            // including a null header, gives null.
            if (string.IsNullOrWhiteSpace(headerValue) || !headerValue.TrimStart().StartsWith("IDCRL", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            SharePointOnlineAuthenticationInfo info = new SharePointOnlineAuthenticationInfo();

            // Each name="value" pair is matched. For the sample above, Type gives IdcrlType
            // BPOSIDCRL, EndPoint gives /_vti_bin/idcrl.svc/ and Policy gives MBI, while
            // RootDomain and unknown names are ignored. A repeated name keeps its last value.
            foreach (Match match in Regex.Matches(headerValue, "(\\w+)=\"([^\"]*)\""))
            {
                string name = match.Groups[1].Value;
                string value = match.Groups[2].Value;

                if (name.Equals("Type", StringComparison.OrdinalIgnoreCase))
                {
                    info.IdcrlType = value;
                }
                else if (name.Equals("EndPoint", StringComparison.OrdinalIgnoreCase))
                {
                    info.Endpoint = value;
                }
                else if (name.Equals("Policy", StringComparison.OrdinalIgnoreCase))
                {
                    info.ServicePolicy = value;
                }
            }

            // Without an endpoint the cookie request cannot be built, so such a header counts as
            // not IDCRL.
            if (string.IsNullOrWhiteSpace(info.Endpoint))
            {
                return null;
            }

            return info;
        }

        #endregion

        #region Public Methods

        public IAuthenticationToken Authenticate(NetworkCredential networkCredential)
        {
            // A missing credential or a blank user name returns null without sending any request.
            if (networkCredential == null || string.IsNullOrWhiteSpace(networkCredential.UserName))
            {
                return null;
            }

            this.CancellationToken.ThrowIfCancellationRequested();

            // The sign-in name needs a domain part. User u with domain d becomes u@d, while a name
            // that already contains @, or a blank domain, is used as given.
            string userName = string.IsNullOrWhiteSpace(networkCredential.Domain) || networkCredential.UserName.Contains("@")
                ? networkCredential.UserName
                : networkCredential.UserName + "@" + networkCredential.Domain;

            // A blank token, for instance from an answer without BinarySecurityToken, returns
            // null; an error status from the service throws WebException out of this method
            // instead.
            string serviceToken = this.RequestServiceToken(userName, networkCredential.Password);
            if (string.IsNullOrWhiteSpace(serviceToken))
            {
                return null;
            }

            this.CancellationToken.ThrowIfCancellationRequested();

            // A request that stored no cookies at all, or no SPOIDCRL cookie, gives null here.
            CookieContainer cookieContainer = this.RequestIdcrlCookie(serviceToken);
            if (cookieContainer == null || cookieContainer.Count == 0)
            {
                return null;
            }

            // The token is keyed by the contract's HostId and keeps both the cookie and the
            // credential. It expires eight hours after the current local time, and
            // InvalidationTimeStamp is the current tick count.
            return new AuthenticationToken(this.WebServiceContract.HostId)
            {
                LoginName = userName,
                AuthenticationInfo = this.AuthenticationInfo,
                Cookies = cookieContainer,
                Credentials = networkCredential,
                HasAuthenticationCookie = true,
                Expires = DateTime.Now.AddHours(8),
                InvalidationTimeStamp = DateTime.Now.Ticks,
                IsValid = true
            };
        }

        /// <summary>
        /// Drops the locator and contract; Authenticate and the private request methods read them,
        /// so the provider cannot authenticate afterwards.
        /// </summary>
        public void Dispose()
        {
            this.WebServiceLocator = null;
            this.WebServiceContract = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends a WS-Trust issue request with the user's name and password to the security token service and
        /// returns the binary security token of the answer.
        /// </summary>
        private string RequestServiceToken(string userName, string password)
        {
            // A SOAP 1.2 WS-Trust issue request with the user name token in the security header
            // and the service target as AppliesTo. Each inserted value passes through
            // SecurityElement.Escape, so characters such as < or & in a password keep the XML well
            // formed. A null policy defaults to MBI.
            string envelope =
                "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">" +
                "<s:Header>" +
                "<a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
                "<a:ReplyTo><a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address></a:ReplyTo>" +
                "<a:To s:mustUnderstand=\"1\">" + SECURITY_TOKEN_SERVICE_URL + "</a:To>" +
                "<o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">" +
                "<o:UsernameToken><o:Username>" + SecurityElement.Escape(userName) + "</o:Username><o:Password>" + SecurityElement.Escape(password) + "</o:Password></o:UsernameToken>" +
                "</o:Security>" +
                "</s:Header>" +
                "<s:Body>" +
                "<t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
                "<wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\"><a:EndpointReference><a:Address>" + SecurityElement.Escape(this.AuthenticationInfo.ServiceTarget) + "</a:Address></a:EndpointReference></wsp:AppliesTo>" +
                "<wsp:PolicyReference xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\" URI=\"" + SecurityElement.Escape(this.AuthenticationInfo.ServicePolicy ?? "MBI") + "\"></wsp:PolicyReference>" +
                "<t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType>" +
                "<t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
                "<t:TokenType>urn:oasis:names:tc:SAML:1.0:assertion</t:TokenType>" +
                "</t:RequestSecurityToken>" +
                "</s:Body>" +
                "</s:Envelope>";

            // This request is not built by the locator and uses the system default proxy, so
            // settings the locator puts on site requests do not apply here.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(SECURITY_TOKEN_SERVICE_URL);
            request.Method = "POST";
            request.ContentType = "application/soap+xml; charset=utf-8";
            request.Proxy = WebRequest.DefaultWebProxy;

            byte[] data = Encoding.UTF8.GetBytes(envelope);
            // ContentLength is the UTF-8 byte count, not the string length; the two differ as soon
            // as a name or password holds non-ASCII characters.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            XmlDocument response = new XmlDocument();
            // With no resolver, the answer loads without fetching external DTDs or entities.
            response.XmlResolver = null;
            using (WebResponse webResponse = request.GetResponse())
            using (Stream stream = webResponse.GetResponseStream())
            {
                response.Load(stream);
            }

            // The token is found by local name, so the namespace prefix in the answer does not
            // matter; an answer without the element gives null.
            XmlNode token = response.SelectSingleNode("//*[local-name()='BinarySecurityToken']");
            return token != null ? token.InnerText : null;
        }

        /// <summary>
        /// Presents the service token to the site's IDCRL endpoint, which answers with the SPOIDCRL cookie.
        /// </summary>
        private CookieContainer RequestIdcrlCookie(string serviceToken)
        {
            Uri siteUri = new Uri(this.WebServiceContract.ServiceUrl);
            // An endpoint starting with / resolves against the host root. A site under /sites/a
            // with endpoint /_vti_bin/idcrl.svc/ therefore gives /_vti_bin/idcrl.svc/ on that
            // host, not under the site path.
            Uri endpointUri = new Uri(siteUri, this.AuthenticationInfo.Endpoint);

            CookieContainer cookieContainer = new CookieContainer();

            HttpWebRequest request = (HttpWebRequest)this.WebServiceLocator.GetWebRequest(this.WebServiceContract, endpointUri.AbsoluteUri, this.CancellationToken, false, false);
            request.Method = "GET";
            // Default credentials are switched off so that only the IDCRL header authenticates.
            // The fresh container collects the cookies the answer sets.
            request.UseDefaultCredentials = false;
            request.CookieContainer = cookieContainer;
            // The header value is the IDCRL type, a space and the token, for example BPOSIDCRL
            // followed by the token.
            request.Headers[HttpRequestHeader.Authorization] = this.AuthenticationInfo.IdcrlType + " " + serviceToken;
            request.Headers[WEB_REQUEST_HEADER_IDCRL_ACCEPTED] = "t";

            // The body is not needed, so the response is disposed at once after its cookies reach
            // the container; an error status throws WebException.
            using (WebResponse response = request.GetResponse())
            {
            }

            // The container is returned only when it holds SPOIDCRL for the site URL; other
            // cookies on their own give null.
            foreach (Cookie cookie in cookieContainer.GetCookies(siteUri))
            {
                if (cookie.Name.Equals(IDCRL_COOKIE_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    return cookieContainer;
                }
            }

            return null;
        }

        #endregion
    }
}
