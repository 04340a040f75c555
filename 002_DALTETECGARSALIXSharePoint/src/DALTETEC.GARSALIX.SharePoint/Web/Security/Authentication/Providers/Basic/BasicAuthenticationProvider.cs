/*
 * Authenticates against a SharePoint site by opening a client context and asking the server for
 * the current web's id and the user's login name. A successful round trip yields a token, and any
 * failure yields null. Authenticate seeds a token with the given credential and an empty cookie
 * container, then ValidateAuthenticationToken picks one of three ways to connect: forms login when
 * the credential has no domain, the credential itself when it has one, and no credential on the
 * context when none is given. Only the forms way keeps the context's cookies and marks the token
 * as cookie-based.
 */
using System;
using System.Net;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Net;
using DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement;
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Basic
{
    internal sealed class BasicAuthenticationProvider : IAuthenticationProvider
    {
        #region --- Fields ---------------------------------------------------------------------------------------------------

        private IWebServiceLocator webServiceLocator;
        /// <summary>
        /// Supplies HostId for each token and ServiceUrl for each connection request. Dispose sets
        /// it to null, so Authenticate is not usable after disposal.
        /// </summary>
        private IWebServiceContract webServiceContract;
        private CancellationToken cancellationToken;

        #endregion --- Fields ---

        #region --- Constructor/Destructors ----------------------------------------------------------------------------------

        /// <summary>
        /// Both service arguments are required and rejected with ArgumentNullException when null.
        /// The cancellation token may be the default value.
        /// </summary>
        public BasicAuthenticationProvider(IWebServiceLocator webServiceLocator, IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            if (webServiceLocator == null)
            {
                throw new ArgumentNullException("webServiceLocator");
            }
            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            this.webServiceLocator = webServiceLocator;
            this.webServiceContract = webServiceContract;
            this.cancellationToken = cancellationToken;
        }

        #endregion --- Constructor/Destructors ------------------------------------------------------------------------;

        #region --- IAuthenticationProvider methods --------------------------------------------------------------------------

        /// <summary>
        /// Returns true because ValidateAuthenticationToken handles both a null credential and a
        /// supplied one.
        /// </summary>
        public bool CanUseDefaultCredentials
        {
            get 
            {
                return true;
            }
        }

        public bool CanUseNetworkCredentials
        {
            get 
            { 
                return true;
            }
        }

        /// <summary>
        /// Returns the token only after a live server query succeeds, and returns null instead of
        /// throwing when it fails. A null networkCredential is allowed and leads to the branch that
        /// sets no credentials on the context.
        /// </summary>
        public IAuthenticationToken Authenticate(NetworkCredential networkCredential)
        {
            IAuthenticationToken result = null;

            AuthenticationToken authenticationToken = new AuthenticationToken(this.webServiceContract.HostId);
            authenticationToken.AuthenticationInfo = new BasicAuthenticationInfo();
            authenticationToken.Credentials = networkCredential;
            // Placeholder container. The forms branch replaces it with the context's container, so
            // the token then carries the cookies gathered during login.
            authenticationToken.Cookies = new CookieContainer();            
            authenticationToken.HasAuthenticationCookie = false;

            if (this.ValidateAuthenticationToken(authenticationToken))
            {
                result = authenticationToken;
            }

            return result;
        }

        public void Dispose()
        {
            this.webServiceLocator = null;
            this.webServiceContract = null;
        }

        #endregion --- IAuthenticationProvider methods ------------------------------------------------------------------;

        #region --- Private supporting methods -------------------------------------------------------------------------------

        /// <summary>
        /// Catches every exception, logs its full text in the debug category, and turns it into
        /// false, so callers see only a missing token and not the cause.
        /// </summary>
        private bool ValidateAuthenticationToken(Web.Security.Authentication.Tokens.IAuthenticationToken authenticationToken)
        {
            bool result = false;

            try
            {                                
                SpConnectionManager cxManager = ServiceLocator.Current.GetInstance<SpConnectionManager>();
                // The request is built once and reused by whichever of the three branches runs.
                SpConnectionRequest cxRequest = new SpConnectionRequest(this.webServiceContract.ServiceUrl, null, default(CancellationToken), false, false);

                Guid webId = Guid.Empty;
                string loginName = null;
                
                if (authenticationToken.Credentials != null)
                {
                    // A blank or whitespace domain selects forms login. For example, UserName
                    // "user1" with Domain "" goes here, while Domain "CORP" goes to the else
                    // branch.
                    if (string.IsNullOrWhiteSpace(authenticationToken.Credentials.Domain))
                    {
                        using (SpClientContext clientContext = cxManager.CreateClientContext(cxRequest))
                        {
                            clientContext.AuthenticationMode = Microsoft.SharePoint.Client.ClientAuthenticationMode.FormsAuthentication;
                            clientContext.FormsAuthenticationLoginInfo = new FormsAuthenticationLoginInfo(authenticationToken.Credentials.UserName, authenticationToken.Credentials.Password);

                            // The query runs with the forms login info set above. An error in it
                            // jumps to the catch block before any token field is changed.
                            this.GetWebIdAndLoginName(clientContext, out webId, out loginName);

                            // Read after the query, so the token holds the cookies the context
                            // collected while logging in and running the request.
                            authenticationToken.Cookies = clientContext.WebRequestProperties.CookieContainer;
                            authenticationToken.LoginName = loginName;
                            // Fixed lifetime of one day from local time; for example, a token
                            // validated at 09:00 expires at 09:00 the next day.
                            authenticationToken.Expires = DateTime.Now.AddDays(1);
                            authenticationToken.HasAuthenticationCookie = true;
                            result = true;
                        }
                    }
                    else
                    {
                        using (SpClientContext clientContext = cxManager.CreateClientContext(cxRequest))
                        {
                            // The credential object is handed to the context as it is, and no
                            // cookies are copied, so the token keeps its empty placeholder
                            // container.
                            clientContext.Credentials = authenticationToken.Credentials;

                            this.GetWebIdAndLoginName(clientContext, out webId, out loginName);

                            authenticationToken.LoginName = loginName;
                            authenticationToken.Expires = DateTime.Now.AddDays(1);
                            authenticationToken.HasAuthenticationCookie = false;
                            result = true;
                        }
                    }
                }
                else
                {
                    // With no credential, the context is used with whatever authentication the
                    // connection manager gave it.
                    using (SpClientContext clientContext = cxManager.CreateClientContext(cxRequest))
                    {
                        this.GetWebIdAndLoginName(clientContext, out webId, out loginName);

                        authenticationToken.LoginName = loginName;
                        authenticationToken.Expires = DateTime.Now.AddDays(1);
                        authenticationToken.HasAuthenticationCookie = false;
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Queues loads of only Web.Id and CurrentUser.LoginName and sends them in a single
        /// ExecuteQuery. A network or authorization error surfaces as an exception from that call.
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
