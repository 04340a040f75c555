/*
 * Gives the authentication manager the browser-authentication setting. It forwards each get and
 * set to the SharePoint-level configuration provider, fetched from the configuration service on
 * every access. No value is stored here, so it always reflects the shared setting.
 */
using DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Tokens;
using System.Net.Cache;
using DALTETEC.GARSALIX.Infrastructure.Configuration;

namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Management
{
    public partial class ConfigurationProvider : DALTETEC.GARSALIX.Infrastructure.Configuration.ConfigurationProvider
    {
        #region CTOR
        public ConfigurationProvider(IConfigurationService configurationService)
            : base(configurationService)
        {        }
        #endregion

        #region Properties
        /// <summary>
        /// When true, the manager may add a browser provider to the provider list. If one is
        /// available, the manager stops using credential prompts for contracts without custom
        /// credentials.
        /// </summary>
        public bool WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible
        {
            get
            {
                return this.ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.SharePoint.ConfigurationProvider>().WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible;
            }
            set
            {
                this.ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.SharePoint.ConfigurationProvider>().WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible = value;
            }
        }

        #endregion
    }
}
