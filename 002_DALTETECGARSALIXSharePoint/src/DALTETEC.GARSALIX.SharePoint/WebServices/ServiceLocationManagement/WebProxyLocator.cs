/*
 * Picks one proxy for outgoing web service calls from the ConfigurationProvider flags and caches
 * it. The provider is fetched once in the constructor, and its flags are read on the first call
 * that finds no cached proxy. Both overloads run the same selection and share one cached field, so
 * after a non-null proxy has been found each later call returns it.
 */
using System;
using System.Net;

using DALTETEC.GARSALIX.Infrastructure.Configuration;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.ServiceLocationManagement
{
    public class WebProxyLocator : IWebProxyLocator
    {
        private IConfigurationService configurationService;
        private ConfigurationProvider configurationProvider;
        private IWebProxy userProxy;

        public WebProxyLocator(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
            configurationProvider = this.configurationService.GetConfigurationProvider<ConfigurationProvider>();
        }

        #region IWebProxyLocator Members

        public IWebProxy GetWebProxy(string url)
        {
            // The default proxy wins over the system proxy; with neither flag set the result is
            // null and selection runs again on the next call.
            if (this.userProxy == null && userProxy == null)
            {
                if (this.configurationProvider.ProxyUseDefaultProxy) { userProxy = WebRequest.DefaultWebProxy; }
                else if (this.configurationProvider.ProxyUseSystemProxy) { userProxy = WebRequest.GetSystemWebProxy(); }

                if (userProxy != null)
                {
                    // Default credentials win over default network credentials; with neither flag
                    // the proxy keeps its own credentials. WebRequest.DefaultWebProxy is the
                    // process-wide proxy, so setting its credentials affects other requests that
                    // use it.
                    if (this.configurationProvider.ProxyUseDefaultCredentials)
                    {
                        userProxy.Credentials = CredentialCache.DefaultCredentials;
                    }
                    else if (this.configurationProvider.ProxyUseDefaultNetworkCredentials)
                    {
                        userProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                }
            }

            return userProxy;
        }

        public IWebProxy GetWebProxy(Uri uri)
        {
            // Runs the same selection as the string overload and fills the same cache.
            if (this.userProxy == null && userProxy == null)
            {
                if (this.configurationProvider.ProxyUseDefaultProxy) { userProxy = WebRequest.DefaultWebProxy; }
                else if (this.configurationProvider.ProxyUseSystemProxy) { userProxy = WebRequest.GetSystemWebProxy(); }

                if (userProxy != null)
                {
                    if (this.configurationProvider.ProxyUseDefaultCredentials)
                    {
                        userProxy.Credentials = CredentialCache.DefaultCredentials;
                    }
                    else if (this.configurationProvider.ProxyUseDefaultNetworkCredentials)
                    {
                        userProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                }
            }

            return userProxy;
        }

        #endregion
    }
}
