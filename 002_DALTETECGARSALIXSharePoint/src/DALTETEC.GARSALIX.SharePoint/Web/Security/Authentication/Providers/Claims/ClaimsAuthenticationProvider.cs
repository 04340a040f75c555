/*
 * Authenticates to a SharePoint site that signals forms-based login through response headers, by
 * showing a login window and reusing the cookies it collects. GetClaimsAuthenticationInfo probes
 * the service URL with an OPTIONS request, and ParseClaimsAuthenticationInfo copies the login and
 * return URLs from two headers into the info object the constructor requires. Authenticate shows
 * the window on the UI dispatcher and waits under a lock until it closes. It then runs one
 * client-context query with the window's cookies to fetch the login name. A token is returned only
 * when at least one cookie was obtained; otherwise UnauthorizedAccessException is thrown.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Claims.Controls;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePoint.Net;
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using System.Net;
using System.Threading;
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Claims
{
    internal sealed class ClaimsAuthenticationProvider : IAuthenticationProvider
    {
        #region --- Constants ------------------------------------------------------------------------------------------------

            /// <summary>
            /// Verb used for the probe request, and the two header names whose values
            /// ParseClaimsAuthenticationInfo copies into ReturnUrl and LoginUrl.
            /// </summary>
            internal const string WEB_REQUEST_METHOD_OPTIONS = "OPTIONS";
            internal const string WEB_RESPONSE_HEADER_AUTH_RETURN_URL = "X-FORMS_BASED_AUTH_RETURN_URL";
            internal const string WEB_RESPONSE_HEADER_AUTH_REQUIRED = "X-FORMS_BASED_AUTH_REQUIRED";
        #endregion --- Constants ---

        #region --- Fields ---------------------------------------------------------------------------------------------------

        private IWebServiceLocator webServiceLocator;
        private IWebServiceContract webServiceContract;
        private CancellationToken cancellationToken;
        private ClaimsAuthenticationInfo claimsAuthenticationInfo;

        #endregion --- Fields ---

        /// <summary>
        /// Makes concurrent Authenticate calls enter the window-showing block one at a time. It is
        /// also the monitor the wait loop blocks on.
        /// </summary>
        private readonly object syncLocker = new object();

        #region --- Constructor/Destructors ----------------------------------------------------------------------------------

        /// <summary>
        /// All three reference arguments are required. claimsAuthenticationInfo is passed to every
        /// LoginWindow and stored on every token this instance issues.
        /// </summary>
        public ClaimsAuthenticationProvider(ClaimsAuthenticationInfo claimsAuthenticationInfo, IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            if (claimsAuthenticationInfo == null)
            {
                throw new ArgumentNullException("claimsAuthenticationInfo");
            }
            if (webServiceLocator == null)
            {
                throw new ArgumentNullException("webServiceLocator");
            }
            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            this.claimsAuthenticationInfo = claimsAuthenticationInfo;
            this.webServiceLocator = webServiceLocator;
            this.webServiceContract = webServiceContract;
            this.cancellationToken = cancellationToken;
        }

        #endregion --- Constructor/Destructors ------------------------------------------------------------------------;

        #region --- Support Methods ------------------------------------------------------------------------------------------

        /// <summary>
        /// Returns null when there is no response, when parsing throws, or when either header is
        /// missing or blank. An error status such as 401 raises WebException, but its Response is
        /// parsed just like a success. Exceptions of other types from GetResponse propagate. The
        /// response is closed in every case where one was obtained.
        /// </summary>
        internal static ClaimsAuthenticationInfo GetClaimsAuthenticationInfo(IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            ClaimsAuthenticationInfo claimsAuthenticationInfo = null;
            WebRequest request = webServiceLocator.GetWebRequest(webServiceContract, webServiceContract.ServiceUrl, cancellationToken);
            request.Method = ClaimsAuthenticationProvider.WEB_REQUEST_METHOD_OPTIONS;

            WebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response;
            }

            try
            {
                if (response != null)
                {
                    claimsAuthenticationInfo = ParseClaimsAuthenticationInfo(response);
                }                                        
            }
            catch
            {
                claimsAuthenticationInfo = null;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return claimsAuthenticationInfo;
        }

        /// <summary>
        /// Both headers must be present and non-blank. For example, a reply with LoginUrl set but
        /// no ReturnUrl header yields null. Any exception while reading the headers also yields
        /// null.
        /// </summary>
        internal static ClaimsAuthenticationInfo ParseClaimsAuthenticationInfo(WebResponse webResponse)
        {
            ClaimsAuthenticationInfo result = null;

            try
            {
                ClaimsAuthenticationInfo info = new ClaimsAuthenticationInfo();

                if (webResponse.Headers[WEB_RESPONSE_HEADER_AUTH_REQUIRED] != null)
                {
                    info.LoginUrl = webResponse.Headers[WEB_RESPONSE_HEADER_AUTH_REQUIRED];
                }
                if (webResponse.Headers[WEB_RESPONSE_HEADER_AUTH_RETURN_URL] != null)
                {
                    info.ReturnUrl = webResponse.Headers[WEB_RESPONSE_HEADER_AUTH_RETURN_URL];
                }

                if (!string.IsNullOrWhiteSpace(info.LoginUrl) && !string.IsNullOrWhiteSpace(info.ReturnUrl))
                {
                    result = info;
                }
            }
            catch
            {
                result = null;
            }

            return result;
        }

        #endregion --- Support Methods ---

        #region --- IAuthenticationProvider methods --------------------------------------------------------------------------

        /// <summary>
        /// Both are false because authentication comes only from cookies gathered by the login
        /// window, not from default or supplied network credentials.
        /// </summary>
        public bool CanUseDefaultCredentials
        {
            get
            {
                return false;
            }
        }

        public bool CanUseNetworkCredentials
        {
            get
            {
                return false;
            }
        }       

        /// <summary>
        /// Shows the login window, waits for it to close, then checks the cookies it gathered with
        /// a server query. It throws UnauthorizedAccessException when no cookie was obtained, and
        /// lets any exception from the query propagate.
        /// </summary>
        public IAuthenticationToken Authenticate(NetworkCredential networkCredential)
        {
            AuthenticationToken result = null;
            CookieContainer cookieContainer = null;
                       
            lock(syncLocker)
            {
                LoginWindow loginWindow = null;

                // On the dispatcher thread, ShowDialog blocks until the window closes. From any
                // other thread, the window is created and shown modeless on the dispatcher, and
                // this thread polls below.
                if (DispatcherHelper.CurrentDispatcher.CheckAccess())
                {
                    loginWindow = new LoginWindow(claimsAuthenticationInfo, webServiceContract);
                    loginWindow.ShowDialog();
                }
                else
                {
                    // Invoke is synchronous, so loginWindow is assigned before the polling loop
                    // reads it.
                    DispatcherHelper.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        loginWindow = new LoginWindow(claimsAuthenticationInfo, webServiceContract);
                        loginWindow.Show();
                    }));
                }

                // Monitor.Wait requires the lock, which is held inside this block. Each call
                // blocks for at most 200 ms unless pulsed, then IsClosed is checked again. After
                // ShowDialog the window is already closed, so the loop does not run.
                int timoutInterval = 200;
                while (loginWindow != null && !loginWindow.IsClosed)
                {
                    System.Threading.Monitor.Wait(syncLocker, timoutInterval);
                }

                if (loginWindow != null)
                {
                    // Taken even if the user closed the window without signing in. Its null or
                    // empty state is tested after the query.
                    cookieContainer = loginWindow.CookieContainer;
                }
            }

            SpConnectionManager cxManager = ServiceLocator.Current.GetInstance<SpConnectionManager>();
            SpConnectionRequest cxRequest = new SpConnectionRequest(this.webServiceContract.ServiceUrl, null, default(CancellationToken), false, false);

            Guid webId = Guid.Empty;
            string loginName = null;

            // Runs outside the lock, so this server call does not hold up other callers waiting to
            // show their own window.
            using (SpClientContext clientContext = cxManager.CreateClientContext(cxRequest))
            {
                clientContext.WebRequestProperties.CookieContainer = cookieContainer;
                this.GetWebIdAndLoginName(clientContext, out webId, out loginName);
            }

            // At least one cookie is the only success test. For example, if the window yields an
            // empty container, Count is 0 and the call throws.
            if (cookieContainer != null && cookieContainer.Count > 0)
            {
                // The token reuses this provider's claims info and expires one day from local
                // time.
                result = new AuthenticationToken(webServiceContract.HostId)
                {
                    LoginName = loginName,
                    AuthenticationInfo = this.claimsAuthenticationInfo,
                    Cookies = cookieContainer,
                    HasAuthenticationCookie = true,
                    Expires = DateTime.Now.AddDays(1),
                };
            }
            else
            {
                throw new System.UnauthorizedAccessException();
            }

            return result;
        }

        public void Dispose()
        {
        }

        #endregion --- IAuthenticationProvider methods ------------------------------------------------------------------;

        #region --- Private supporting methods -------------------------------------------------------------------------------

        /// <summary>
        /// Queues loads of only Web.Id and CurrentUser.LoginName and sends them in one
        /// ExecuteQuery; the login name becomes the token's LoginName.
        /// </summary>
        private void GetWebIdAndLoginName(ClientContext clientContext, out Guid webId, out string loginName)
        {
            webId = Guid.Empty;
            loginName = null;

            Microsoft.SharePoint.Client.Web web = clientContext.Web;
            User user = web.CurrentUser;
            clientContext.Load<Microsoft.SharePoint.Client.Web>(web, w => w.Id);
            clientContext.Load<User>(user, u => u.LoginName);
            clientContext.ExecuteQuery();

            webId = web.Id;
            loginName = user.LoginName;
        }

        #endregion --- Private supporting methods ---
    }
}
