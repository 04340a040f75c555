/*
 * Obtains authentication tokens for web service contracts and caches them per host id.
 * GetAuthenticationToken runs entirely under one lock. It first returns a valid cached token if
 * one exists. Otherwise it builds the provider list and loops through credential sources until a
 * provider returns a token or the retries run out: default credentials, then the credentials of
 * the previous cached token, then saved credentials, then interactive prompts. A new token either
 * refreshes the cached token object in place or is added to the cache.
 * InvalidateAuthenticationToken marks a cached token invalid so the next request authenticates
 * again.
 */
using System;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;
using DALTETEC.GARSALIX.SharePoint.Web.Security.CredentialManagement;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Management
{
    /// <summary>
    /// Each instance owns its own token cache, so tokens are shared only among callers that use the
    /// same manager.
    /// </summary>
    internal sealed class AuthenticationManager : IAuthenticationManager
    {
        /// <summary>
        /// Maps a contract's HostId to its IAuthenticationToken. Entries are marked invalid rather
        /// than removed. An old token therefore stays available, both to supply credentials on a
        /// later attempt and to be refreshed in place.
        /// </summary>
        internal Hashtable cachedAuthenticationTokens = new Hashtable();
        /// <summary>
        /// Guards the cache. GetAuthenticationToken holds this lock for its whole run, including
        /// provider calls and credential prompts, so concurrent requests for any host wait for one
        /// another.
        /// </summary>
        internal object syncLock = new object();

        #region CTOR

        /// <summary>
        /// Only the locator is checked for null. The configuration provider is read later, when the
        /// provider list is built and when deciding whether prompts are replaced by browser
        /// authentication.
        /// </summary>
        public AuthenticationManager(IWebServiceLocator webServiceLocator, ConfigurationProvider configurationProvider)
        {
            if (webServiceLocator == null)
                throw new ArgumentNullException("webServiceLocator");

            this.WebServiceLocator = webServiceLocator;
            this.ConfigurationProvider = configurationProvider;
        }

        #endregion

        #region Properties

        public IWebServiceLocator WebServiceLocator { get; set; }
        public ConfigurationProvider ConfigurationProvider { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called only after a provider produced a new token and no cache entry existed. Tokens for
        /// contracts with custom credentials are not stored. If an entry exists under the
        /// contract's HostId it is replaced; otherwise the token is added under the token's own
        /// HostId.
        /// </summary>
        private void AddAuthenticationTokenToCache(IWebServiceContract webServiceContract, IAuthenticationToken authenticationToken)
        {
            if (webServiceContract == null)
                throw new ArgumentNullException("webServiceContract");

            if (authenticationToken == null)
                throw new ArgumentNullException("authenticationToken");

            // A token without a host id could not be found again by key, so it is rejected before
            // anything is stored.
            if (String.IsNullOrWhiteSpace(authenticationToken.HostId))
                throw new ArgumentOutOfRangeException("authenticationToken.HostId");

            if (webServiceContract.Credentials == null)
            {
                if (this.cachedAuthenticationTokens.ContainsKey(webServiceContract.HostId))
                    this.cachedAuthenticationTokens[webServiceContract.HostId] = authenticationToken;
                else
                    this.cachedAuthenticationTokens.Add(authenticationToken.HostId, authenticationToken);
            }
        }
        /// <summary>
        /// Returns the cached token for the contract's HostId, valid or not, or null when there is
        /// none. A valid token that expires within one minute is marked invalid here and stamped
        /// with the current ticks. For example, a token expiring at 10:00:30 and read at 09:59:45
        /// is compared against 10:00:45 and is invalidated. This method takes no lock itself; its
        /// only caller already holds syncLock.
        /// </summary>
        private IAuthenticationToken GetAuthenticationTokenFromCache(IWebServiceContract webServiceContract)
        {
            IAuthenticationToken retval = null;

            if (this.cachedAuthenticationTokens.ContainsKey(webServiceContract.HostId))
            {
                var cachedAuthenticationToken = this.cachedAuthenticationTokens[webServiceContract.HostId] as IAuthenticationToken;
                if (cachedAuthenticationToken != null && cachedAuthenticationToken.IsValid)
                {
                    if (cachedAuthenticationToken.Expires < DateTime.Now.AddMinutes(1))
                    {
                        cachedAuthenticationToken.IsValid = false;
                        cachedAuthenticationToken.InvalidationTimeStamp = DateTime.Now.Ticks;
                    }
                }

                // The token is returned even when invalid. GetAuthenticationToken can then reuse
                // its credentials on the second attempt and refresh the same object, instead of
                // adding a second entry.
                retval = cachedAuthenticationToken;
            }

            return retval;
        }
        /// <summary>
        /// Thin wrapper around the provider call. networkCredential is null when the provider is
        /// asked to use default credentials. Provider exceptions propagate to the per-provider
        /// catch in GetAuthenticationToken.
        /// </summary>
        private IAuthenticationToken GetAuthenticationTokenFromProvider(IAuthenticationProvider authenticationProvider, System.Net.NetworkCredential networkCredential)
        {
            return authenticationProvider.Authenticate(networkCredential);
        }
        private IAuthenticationToken GetAuthenticationTokenFromProviderOld(IAuthenticationProvider authenticationProvider, System.Net.NetworkCredential networkCredential)
        {
            IAuthenticationToken retval = null;
            Exception error = null;

            var staThread = new System.Threading.ThreadStart(() =>
            {
                try
                {
                    retval = authenticationProvider.Authenticate(networkCredential);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });

            var thread = new System.Threading.Thread(staThread);
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            thread.Join();

            if (error != null)
                throw error;

            return retval;
        }
        /// <summary>
        /// Builds the providers in the order they are tried. SharePoint Online comes first when its
        /// probe returns info. The browser provider follows when the setting allows it and its
        /// probe returns info. Basic authentication is always added. ADFS is added last, only when
        /// no SharePoint Online provider was added and ADFS accepts the contract. The first
        /// provider that yields a token wins, so this order sets priority.
        /// </summary>
        private List<IAuthenticationProvider> ResolveAuthenticationProviders(IWebServiceContract webServiceContract, CancellationToken cancellationToken)
        {
            var retval = new List<IAuthenticationProvider>();
            IAuthenticationProvider sharePointOnlineAuthenticationProvider = null;

            var sharePointOnlineAuthenticationInfo =
                DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.SharePointOnline.SharePointOnlineAuthenticationProvider.GetSharePointOnlineAuthenticationInfo(this.WebServiceLocator, webServiceContract, cancellationToken);
            if (sharePointOnlineAuthenticationInfo != null)
            {
                sharePointOnlineAuthenticationProvider =
                    new Providers.SharePointOnline.SharePointOnlineAuthenticationProvider(sharePointOnlineAuthenticationInfo, this.WebServiceLocator, webServiceContract, cancellationToken);
                retval.Add(sharePointOnlineAuthenticationProvider);
            }

            if (this.ConfigurationProvider.WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible)
            {
                IAuthenticationProvider browserAuthenticationProvider = null;

                var browserAuthenticationInfo = DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser.BrowserAuthenticationProvider.GetAuthenticationInfo(
                    this.WebServiceLocator, webServiceContract, cancellationToken);
                if (browserAuthenticationInfo != null)
                {
                    browserAuthenticationProvider =
                        new DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Browser.BrowserAuthenticationProvider(browserAuthenticationInfo, this.WebServiceLocator, webServiceContract, cancellationToken);
                    retval.Add(browserAuthenticationProvider);
                }
            }

            // Basic authentication is added unconditionally, so the returned list is never empty.
            var basicAuthenticationProvider =
                new DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Basic.BasicAuthenticationProvider(this.WebServiceLocator, webServiceContract, cancellationToken);
            retval.Add(basicAuthenticationProvider);

            IAuthenticationProvider adfsAuthenticationProvider = null;
            // ADFS is considered only as an alternative to SharePoint Online, never alongside it.
            if (sharePointOnlineAuthenticationProvider == null)
            {
                if (DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Adfs.AdfsAuthenticationProvider.CanAuthenticate(webServiceContract))
                {
                    adfsAuthenticationProvider = new DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Adfs.AdfsAuthenticationProvider(
                        this.WebServiceLocator, webServiceContract, cancellationToken);
                    retval.Add(adfsAuthenticationProvider);
                }
            }

            return retval;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Marks the cached token invalid only when invalidationTimeStamp is newer than the token's
        /// own stamp. A successful refresh stamps the token with DateTime.Now.Ticks. An
        /// invalidation carrying ticks captured before that refresh is therefore ignored and cannot
        /// discard the fresh token. Unknown host ids are ignored.
        /// </summary>
        public void InvalidateAuthenticationToken(IWebServiceContract webServiceContract, long invalidationTimeStamp)
        {
            lock (this.syncLock)
            {
                if (this.cachedAuthenticationTokens.ContainsKey(webServiceContract.HostId))
                {
                    var cachedAuthenticationToken = this.cachedAuthenticationTokens[webServiceContract.HostId] as IAuthenticationToken;
                    if (cachedAuthenticationToken != null && (invalidationTimeStamp > cachedAuthenticationToken.InvalidationTimeStamp))
                    {
                        cachedAuthenticationToken.IsValid = false;
                        cachedAuthenticationToken.InvalidationTimeStamp = invalidationTimeStamp;
                    }
                }
            }
        }
        /// <summary>
        /// Returns a valid cached token, or authenticates to get one. The result can be null: the
        /// final prompting step breaks out when prompting is disallowed or a browser provider
        /// replaced prompts. Throws OperationCanceledException when a prompt fails or is cancelled,
        /// or when the cancellation token fires. Throws UnauthorizedAccessException once the
        /// attempt limit is passed.
        /// </summary>
        public IAuthenticationToken GetAuthenticationToken(IWebServiceContract webServiceContract, CancellationToken cancellationToken, bool promptForCredentials = true)
        {
            lock (this.syncLock)
            {
                IAuthenticationToken retval = null;

                //check if we have a valid authentication token chached
                var cachedAuthenticationToken = this.GetAuthenticationTokenFromCache(webServiceContract);
                // The returned cached token may be invalid, or was just invalidated for nearing
                // expiry; only a still-valid one skips authentication.
                if (cachedAuthenticationToken != null && cachedAuthenticationToken.IsValid)
                {
                    retval = cachedAuthenticationToken;
                }
                else
                {
                    List<IAuthenticationProvider> authenticationProviders = null;
                    int loopCount = 0;
                    // The limit is checked before loopCount is incremented. With 4, checks at 0
                    // through 4 pass, allowing attempts 1 to 5, and the check at 5 throws. With
                    // custom credentials the limit of 2 allows three attempts. Attempts skipped by
                    // continue still count.
                    int maxLoopCount = 4;
                    // Controls whether the final, interactive step may run at all.
                    var requestSystemCredentials = promptForCredentials;
                    // Cleared when a browser provider is available. The saved-credential lookup in
                    // attempt 3 is then skipped, and the final step breaks out instead of
                    // prompting.
                    bool usePromptCredentialsCall = true;
                    // Contracts that carry their own credentials use them on every attempt and
                    // bypass the cache, saved-credential and prompt steps.
                    bool hasCustomWebServiceCredentials = webServiceContract.Credentials != null;
                    System.Net.NetworkCredential networkCredential = null;
                    // Kept across attempts so that, after a success, credentials the user asked to
                    // save can be persisted.
                    PromptForCredentialsResult promptCredentialsResult = null;
                    string loginName = string.Empty;

                    try
                    {
                        authenticationProviders = this.ResolveAuthenticationProviders(webServiceContract, cancellationToken);

                        // The browser check runs only when prompting is allowed, the contract has
                        // no custom credentials and the setting is on.
                        if (requestSystemCredentials && !hasCustomWebServiceCredentials && this.ConfigurationProvider.WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible)
                        {
                            var browserAuthenticationProviderIsCandidate = false;
                            foreach (var provider in authenticationProviders)
                            {
                                if (provider is Providers.Browser.BrowserAuthenticationProvider)
                                {
                                    browserAuthenticationProviderIsCandidate = true;
                                    break;
                                }
                            }

                            usePromptCredentialsCall = !browserAuthenticationProviderIsCandidate;
                        }

                        if (hasCustomWebServiceCredentials)
                            maxLoopCount = 2;

                        while (retval == null)
                        {
                            // Cancellation is checked before each attempt and again before each
                            // provider call.
                            cancellationToken.ThrowIfCancellationRequested();

                            if (loopCount > maxLoopCount)
                            {
                                throw new System.UnauthorizedAccessException("Max number of retries exceeded.");
                            }

                            if (retval == null)
                            {
                                loopCount++;

                                //get the network credential
                                if (hasCustomWebServiceCredentials)
                                {
                                    // Custom credentials are read from the contract again on every
                                    // attempt.
                                    networkCredential = webServiceContract.Credentials.GetNetworkCredential();
                                }
                                else
                                {
                                    networkCredential = null;

                                    // Attempt 1 uses no credential. Only providers that accept
                                    // default credentials run, plus, when prompts are replaced,
                                    // providers that accept neither credential kind.
                                    if (loopCount == 1)
                                        networkCredential = null;
                                    else if (loopCount == 2)
                                    {
                                        //if cached credentials are present use them (it's possible that the user had wrong cached credentials)
                                        if (cachedAuthenticationToken != null)
                                            networkCredential = cachedAuthenticationToken.Credentials;

                                        // Attempt 2 reuses the previous cached token's
                                        // credentials, even though that token was invalid or about
                                        // to expire. Without them the attempt is skipped.
                                        if (networkCredential != null)
                                        {
                                            //using cached credentials
                                        }
                                        else
                                        {
                                            //using browser authentication or default credentials
                                            continue;
                                        }
                                    }
                                    else if (loopCount == 3)
                                    {
                                        //try to get saved credentials
                                        if (usePromptCredentialsCall && cachedAuthenticationToken == null)
                                        {
                                            // Attempt 3 asks the credential manager only when
                                            // prompt calls are in use and there was no cached
                                            // token. Any result other than NO_ERROR leaves the
                                            // credential null, and the attempt is skipped.
                                            promptCredentialsResult = CredentialManager.PromptForCredentials(webServiceContract.HostId, webServiceContract.Host, string.Empty, false);

                                            if (promptCredentialsResult != null && (int)promptCredentialsResult.Error == (int)Win32Error.NO_ERROR)
                                            {
                                                loginName = promptCredentialsResult.UserName;
                                                networkCredential = CredentialManager.ConvertToNetworkCredential(promptCredentialsResult.Credential);
                                            }
                                        }

                                        if (networkCredential != null)
                                        {
                                            //using saved credentials
                                        }
                                        else
                                        {
                                            //using browser authentication or default credentials
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Attempts 4 and 5 both land here, so the user can face
                                        // the dialog twice. If prompts are replaced or disallowed,
                                        // break leaves the retry loop with retval still null, and
                                        // null is returned.
                                        if (!usePromptCredentialsCall || !requestSystemCredentials)
                                            break;

                                        //try to do a silent capture of credentials (remember me is selected)
                                        promptCredentialsResult = CredentialManager.PromptForCredentials(webServiceContract.HostId, webServiceContract.Host, string.Empty, false);
                                        // This first call only supplies a login name to prefill
                                        // the interactive prompt. Its credential is not used.
                                        if (promptCredentialsResult != null && (int)promptCredentialsResult.Error == (int)Win32Error.NO_ERROR)
                                        {
                                            loginName = promptCredentialsResult.UserName;
                                        }

                                        //prompt credentials
                                        promptCredentialsResult = CredentialManager.PromptForCredentials(webServiceContract.HostId, webServiceContract.Host, loginName, true);
                                        // Any error from the interactive prompt, including a user
                                        // cancel, ends the whole call rather than moving to the
                                        // next attempt.
                                        if (promptCredentialsResult != null && (int)promptCredentialsResult.Error == (int)Win32Error.NO_ERROR)
                                        {
                                            loginName = promptCredentialsResult.UserName;
                                            networkCredential = CredentialManager.ConvertToNetworkCredential(promptCredentialsResult.Credential);
                                        }
                                        else
                                        {
                                            //user cancel operation
                                            throw new OperationCanceledException("PromptForCredentials");
                                        }

                                        if (networkCredential == null)
                                        {
                                            //user cancel operation
                                            throw new OperationCanceledException("PromptForCredentials2");
                                        }
                                    }
                                }

                                // Each provider, in list order, gets one try with the current
                                // credential; the first token returned stops the scan.
                                IAuthenticationToken authenticationTokenProvider = null;

                                foreach (var authenticationProvider in authenticationProviders)
                                {
                                    try
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();

                                        if (networkCredential != null)
                                        {
                                            // With an explicit credential, providers that cannot
                                            // take network credentials are skipped.
                                            if (authenticationProvider.CanUseNetworkCredentials)
                                                authenticationTokenProvider = this.GetAuthenticationTokenFromProvider(authenticationProvider, networkCredential);
                                        }
                                        else
                                        {
                                            // Without a credential, providers that accept default
                                            // credentials are called with null. When prompts are
                                            // replaced and prompting is allowed, providers that
                                            // accept neither kind are also called with null.
                                            if (authenticationProvider.CanUseDefaultCredentials)
                                                authenticationTokenProvider = this.GetAuthenticationTokenFromProvider(authenticationProvider, networkCredential);
                                            else if (!usePromptCredentialsCall)
                                            {
                                                if (requestSystemCredentials && !authenticationProvider.CanUseDefaultCredentials && !authenticationProvider.CanUseNetworkCredentials)
                                                    authenticationTokenProvider = this.GetAuthenticationTokenFromProvider(authenticationProvider, networkCredential);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A provider failure is logged and the next provider is
                                        // tried. It never ends the attempt by itself.
                                        DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex.ToString(),
                                            category: Infrastructure.Logging.Category.Exception,
                                            priority: Infrastructure.Logging.Priority.High);
                                    }

                                    if (authenticationTokenProvider != null)
                                        break;
                                }

                                if (authenticationTokenProvider != null)
                                {
                                    // Saving happens only after a provider accepted the prompted
                                    // credentials, so credentials no provider accepted are not
                                    // stored.
                                    if (promptCredentialsResult != null && promptCredentialsResult.Save)
                                    {
                                        //save the prompt credentials so next time this method is called we can use the SSO feature
                                        CredentialManager.SavePromptCredentialsResult(promptCredentialsResult);
                                    }

                                    // An existing cache entry, valid or not, is overwritten field
                                    // by field and marked valid again, so every holder of that
                                    // object sees the refresh. Its stamp is set to now, which
                                    // makes older invalidation requests ineffective.
                                    if (cachedAuthenticationToken != null) //update the cached authentication token
                                    {
                                        cachedAuthenticationToken.AuthenticationInfo = authenticationTokenProvider.AuthenticationInfo;
                                        cachedAuthenticationToken.Cookies = authenticationTokenProvider.Cookies;
                                        cachedAuthenticationToken.Credentials = authenticationTokenProvider.Credentials;
                                        cachedAuthenticationToken.HasAuthenticationCookie = authenticationTokenProvider.HasAuthenticationCookie;
                                        cachedAuthenticationToken.Expires = authenticationTokenProvider.Expires;
                                        cachedAuthenticationToken.InvalidationTimeStamp = DateTime.Now.Ticks;
                                        cachedAuthenticationToken.IsValid = true;

                                        retval = cachedAuthenticationToken;
                                    }
                                    else
                                    {
                                        // Tokens for contracts with custom credentials are
                                        // returned but never cached.
                                        if (webServiceContract.Credentials == null)
                                            this.AddAuthenticationTokenToCache(webServiceContract, authenticationTokenProvider);

                                        retval = authenticationTokenProvider;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure, including cancellation and the retry limit, is logged
                        // here before reaching the caller.
                        DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex.ToString(),
                            category: Infrastructure.Logging.Category.Exception,
                            priority: Infrastructure.Logging.Priority.High);

                        throw ex;
                    }
                    finally
                    {
                        // Providers are disposed on every exit path, newest first. A failing
                        // Dispose is swallowed, so the remaining providers are still disposed and
                        // the original result or exception is kept.
                        if (authenticationProviders != null)
                        {
                            //dispose allocated resources
                            for (int i = authenticationProviders.Count - 1; i > -1; i--)
                            {
                                var authenticationProvider = authenticationProviders[i];

                                try
                                {
                                    authenticationProvider.Dispose();
                                }
                                catch (Exception) { }

                                authenticationProviders.Remove(authenticationProvider);
                            }

                            authenticationProviders.Clear();
                            authenticationProviders = null;
                        }
                    }
                }

                return retval;
            }
        }

        #endregion
    }
}
