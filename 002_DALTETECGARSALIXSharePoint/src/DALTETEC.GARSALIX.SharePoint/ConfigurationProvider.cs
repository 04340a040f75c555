/*
 * Loads this module's settings from a global and a user XML configuration document: the proxy
 * choice and proxy credentials, two authentication strings and two web utility flags. OnLoad must
 * run first, because it keeps both documents and fills the settings through the helper, passing a
 * fallback value for each key. Setters of the two authentication strings and the language-switcher
 * flag set IsDirty when the value changes, and OnSave only clears that flag. ToXml writes those
 * three values into the user document and returns it.
 */
using System;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Configuration;

namespace DALTETEC.GARSALIX.SharePoint
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        #region Constants

        /// <summary>
        /// Returned by Name and used to identify this provider.
        /// </summary>
        internal const string INTERNAL_NAME = "DALTETEC.GARSALIX.SharePoint";

        #region Web security authentication section

        /// <summary>
        /// The same keys are used for reading in OnLoad and for writing in ToXml, which keeps the
        /// two matched.
        /// </summary>
        internal const string PT_WEB_SECURITY_AUTHENTICATION_PROVIDERS_ADFS_REALMS = "web.security.authentication.providers.adfs.realms";
        internal const string PT_WEB_SECURITY_AUTHENTICATION_PROVIDERS_ADFS_SERVERS = "web.security.authentication.providers.adfs.servers";

        #endregion

        #region Web utilities section

        internal const string PT_WEB_UTILITIES_MUI_USE_LANGUAGE_SWITCHER = "web.utilities.mui.use_language_switcher";
        internal const string PT_WEB_UTILITIES_USE_SPLNU = "web.utilities.use_splnu";

        #endregion

        #endregion

        /// <summary>
        /// Both are set by OnLoad; ToXml writes into the user document, so it depends on OnLoad
        /// having run.
        /// </summary>
        private XmlDocument xmlGlobalConfiguration;
        private XmlDocument xmlUserConfiguration;

        #region Web security authentication section

        /// <summary>
        /// OnLoad writes these backing fields directly, which keeps loading from setting IsDirty.
        /// </summary>
        private string webSecurityAuthenticationProvidersAdfsRealms;
        private string webSecurityAuthenticationProvidersAdfsServers;

        #endregion

        #region Web utilities section

        private bool webUtilitiesMuiUseLanguageSwitcher;
        private bool webUtilitiesUseSplnu;

        #endregion

        public ConfigurationProvider(IConfigurationXmlHelper configurationXmlHelper)
        {
            this.ConfigurationXmlHelper = configurationXmlHelper;
        }

        public IConfigurationXmlHelper ConfigurationXmlHelper
        {
            get;
            private set;
        }

        #region Web security authentication section

        /// <summary>
        /// Neither read in OnLoad nor written in ToXml in this class.
        /// </summary>
        public bool WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible { get; set; }

        public string WebSecurityAuthenticationProvidersAdfsRealms
        {
            get { return webSecurityAuthenticationProvidersAdfsRealms; }
            set
            {
                // Strings compare by value, so assigning an equal value leaves IsDirty as it was.
                if (this.webSecurityAuthenticationProvidersAdfsRealms != value)
                {
                    this.webSecurityAuthenticationProvidersAdfsRealms = value;
                    this.IsDirty = true;
                }
            }
        }

        public string WebSecurityAuthenticationProvidersAdfsServers
        {
            get { return webSecurityAuthenticationProvidersAdfsServers; }
            set
            {
                if (this.webSecurityAuthenticationProvidersAdfsServers != value)
                {
                    this.webSecurityAuthenticationProvidersAdfsServers = value;
                    this.IsDirty = true;
                }
            }
        }

        #endregion

        #region Web utilities section

        public bool WebUtilitiesMuiUseLanguageSwitcher
        {
            get { return webUtilitiesMuiUseLanguageSwitcher; }
            set
            {
                if (this.webUtilitiesMuiUseLanguageSwitcher != value)
                {
                    this.webUtilitiesMuiUseLanguageSwitcher = value;
                    this.IsDirty = true;
                }
            }
        }
        public bool WebUtilitiesUseSplnu { get; set; }

        #endregion

        #region Proxy Services Section

        /// <summary>
        /// The four proxy flags are loaded in OnLoad and read by WebProxyLocator, which checks the
        /// default proxy before the system proxy and default credentials before network
        /// credentials.
        /// </summary>
        public bool ProxyUseDefaultProxy { get; set; }

        public bool ProxyUseSystemProxy { get; set; }

        public bool ProxyUseDefaultCredentials { get; set; }

        public bool ProxyUseDefaultNetworkCredentials { get; set; }

        #endregion

        #region IConfigurationProvider Members

        public string Name
        {
            get { return INTERNAL_NAME; }
        }

        /// <summary>
        /// Set by the change-tracking setters and cleared only by OnSave.
        /// </summary>
        public bool IsDirty { get; set; }

        public void OnLoad(System.Xml.XmlDocument xmlGlobalConfiguration, System.Xml.XmlDocument xmlUserConfiguration)
        {
            this.xmlGlobalConfiguration = xmlGlobalConfiguration;
            this.xmlUserConfiguration = xmlUserConfiguration;

            #region Proxy Services Section

            // The last argument is the fallback: default proxy true, system proxy false, default
            // credentials false and default network credentials true, so with no settings the
            // default proxy is used with network credentials.
            ProxyUseDefaultProxy = ConfigurationXmlHelper.GetValueAsBool("proxy.use_default_web_proxy", xmlGlobalConfiguration, xmlUserConfiguration, true);
            ProxyUseSystemProxy = ConfigurationXmlHelper.GetValueAsBool("proxy.use_system_proxy ", xmlGlobalConfiguration, xmlUserConfiguration, false);
            ProxyUseDefaultCredentials = ConfigurationXmlHelper.GetValueAsBool("proxy.use_default_credentials", xmlGlobalConfiguration, xmlUserConfiguration, false);
            ProxyUseDefaultNetworkCredentials = ConfigurationXmlHelper.GetValueAsBool("proxy.use_default_nerwork_credentials", xmlGlobalConfiguration, xmlUserConfiguration, true);

            #endregion

            #region Web security authentication section

            // These go to backing fields rather than the properties, so loading does not mark the
            // provider dirty.
            webSecurityAuthenticationProvidersAdfsRealms = ConfigurationXmlHelper.GetValueAsString(PT_WEB_SECURITY_AUTHENTICATION_PROVIDERS_ADFS_REALMS, xmlGlobalConfiguration, xmlUserConfiguration, String.Empty);
            webSecurityAuthenticationProvidersAdfsServers = ConfigurationXmlHelper.GetValueAsString(PT_WEB_SECURITY_AUTHENTICATION_PROVIDERS_ADFS_SERVERS, xmlGlobalConfiguration, xmlUserConfiguration, String.Empty);

            #endregion

            #region Web utilities section

            webUtilitiesMuiUseLanguageSwitcher = ConfigurationXmlHelper.GetValueAsBool(PT_WEB_UTILITIES_MUI_USE_LANGUAGE_SWITCHER, xmlGlobalConfiguration, xmlUserConfiguration, false);
            WebUtilitiesUseSplnu = ConfigurationXmlHelper.GetValueAsBool(PT_WEB_UTILITIES_USE_SPLNU, xmlGlobalConfiguration, xmlUserConfiguration, false);

            #endregion
        }

        public void OnSave()
        {
            // Only resets the flag; the caller obtains the values to store through ToXml.
            this.IsDirty = false;
        }

        public System.Xml.XmlDocument ToXml()
        {
            #region Web security authentication section

            // Values are written only into the user document; the global document is left
            // untouched.
            ConfigurationXmlHelper.SetRawValue(PT_WEB_SECURITY_AUTHENTICATION_PROVIDERS_ADFS_REALMS, this.WebSecurityAuthenticationProvidersAdfsRealms, this.xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_WEB_SECURITY_AUTHENTICATION_PROVIDERS_ADFS_SERVERS, this.WebSecurityAuthenticationProvidersAdfsServers, this.xmlUserConfiguration);

            #endregion

            #region Web utilities section

            // bool.ToString stores the flag as "True" or "False".
            ConfigurationXmlHelper.SetRawValue(PT_WEB_UTILITIES_MUI_USE_LANGUAGE_SWITCHER, this.WebUtilitiesMuiUseLanguageSwitcher.ToString(), this.xmlUserConfiguration);

            #endregion

            return this.xmlUserConfiguration;
        }

        #endregion
    }
}
