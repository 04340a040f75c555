/*
 * Holds the Outlook add-in's own settings: a support email address, a product info link title and
 * URL, and a developer-mode diagnostics flag. OnLoad reads all four through ConfigurationXmlHelper
 * from the global and user XML documents, falling back to an empty string or false. It then
 * replaces the user document with a fresh one from the helper. ToXml writes only the email address
 * and the developer flag into that fresh document, so the two link values are read-only here and
 * never saved by this class. IsDirty is set by the two writable setters and by OnLoad, and cleared
 * by OnSave.
 */
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using System;
using System.Xml;
using DALTETEC.GARSALIX.Infrastructure.Composition;
namespace DALTETEC.GARSALIX.Outlook
{
    public sealed class ConfigurationProvider : IConfigurationProvider
    {
        #region Fields
        /// <summary>
        /// Returned by Name as this provider's identifier.
        /// </summary>
        internal const string INTERNAL_NAME = "DALTETEC.GARSALIX.Outlook";
        /// <summary>
        /// Keys passed to the helper's read calls in OnLoad and write calls in ToXml; a stored
        /// value is found only under the same key.
        /// </summary>
        internal const string PT_SUPPORT_EMAIL_ADDRESS = "support.email_address";
        internal const string PT_SETTINGS_INFO_PRODUCT_INFO_LINK_TITLE = "settings.info.product_info.link_title";
        internal const string PT_SETTINGS_INFO_PRODUCT_INFO_LINK_URL = "settings.info.product_info.link_url";
        internal const string PT_DIAGNOSTICS_ENABLE_DEVELOPER_MODE = "diagnostics.enable_developer_mode";
        private XmlDocument xmlGlobalConfiguration;
        private XmlDocument xmlUserConfiguration;
        private string supportEmailAddress;
        private bool diagnosticsEnableDeveloperMode;
        #endregion
        #region Constructors
        public ConfigurationProvider()
        {
        }
        /// <summary>
        /// The parameterless constructor leaves ConfigurationXmlHelper null, so OnLoad and ToXml
        /// need an instance built through this constructor.
        /// </summary>
        [PreferredConstructor]
        public ConfigurationProvider(IConfigurationXmlHelper configurationXmlHelper)
        {
            this.ConfigurationXmlHelper = configurationXmlHelper;
        }
        #endregion
        #region Public Members
        public IConfigurationXmlHelper ConfigurationXmlHelper
        {
            get;
            private set;
        }
        public string SupportEmailAddress
        {
            get
            {
                return supportEmailAddress;
            }
            set
            {
                // Only a real change marks the provider dirty; assigning the current value again
                // leaves IsDirty as it was.
                if (supportEmailAddress != value)
                {
                    supportEmailAddress = value;
                    IsDirty = true;
                }
            }
        }
        public string SettingsInfoProductInfoLinkTitle
        {
            get;
            private set;
        }
        public string SettingsInfoProductInfoLinkUrl
        {
            get;
            private set;
        }
        public bool DiagnosticsEnableDeveloperMode
        {
            get
            {
                return diagnosticsEnableDeveloperMode;
            }
            set
            {
                if (diagnosticsEnableDeveloperMode != value)
                {
                    diagnosticsEnableDeveloperMode = value;
                    IsDirty = true;
                }
            }
        }
        #endregion
        #region Interface IConfigurationProvider Implementation
        public string Name
        {
            get
            {
                return INTERNAL_NAME;
            }
        }
        public bool IsDirty
        {
            get;
            set;
        }
        public void OnLoad(XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration)
        {
            this.xmlGlobalConfiguration = xmlGlobalConfiguration;
            this.xmlUserConfiguration = xmlUserConfiguration;
            // Backing fields are assigned directly, bypassing the setters, so loading does not
            // raise IsDirty once per value; the flag is set once at the end instead.
            this.supportEmailAddress = ConfigurationXmlHelper.GetValueAsString(PT_SUPPORT_EMAIL_ADDRESS, this.xmlGlobalConfiguration, this.xmlUserConfiguration, String.Empty);
            this.SettingsInfoProductInfoLinkTitle = ConfigurationXmlHelper.GetValueAsString(PT_SETTINGS_INFO_PRODUCT_INFO_LINK_TITLE, xmlGlobalConfiguration, xmlUserConfiguration, String.Empty);
            this.SettingsInfoProductInfoLinkUrl = ConfigurationXmlHelper.GetValueAsString(PT_SETTINGS_INFO_PRODUCT_INFO_LINK_URL, xmlGlobalConfiguration, xmlUserConfiguration, String.Empty);
            this.diagnosticsEnableDeveloperMode = ConfigurationXmlHelper.GetValueAsBool(PT_DIAGNOSTICS_ENABLE_DEVELOPER_MODE, this.xmlGlobalConfiguration, this.xmlUserConfiguration, false);
            // The user document read above is dropped here, and ToXml writes into this new empty
            // document. Before OnLoad runs, the field is null.
            this.xmlUserConfiguration = ConfigurationXmlHelper.CreateXmlDocument();
            // The provider reports dirty right after loading, whatever values were read.
            IsDirty = true;
        }
        public void OnSave()
        {
            this.IsDirty = false;
        }
        public XmlDocument ToXml()
        {
            ConfigurationXmlHelper.SetRawValue(PT_SUPPORT_EMAIL_ADDRESS, this.SupportEmailAddress, this.xmlUserConfiguration);
            // bool.ToString gives "True" or "False", and that text is what gets stored for the
            // flag.
            ConfigurationXmlHelper.SetRawValue(PT_DIAGNOSTICS_ENABLE_DEVELOPER_MODE, this.DiagnosticsEnableDeveloperMode.ToString(), this.xmlUserConfiguration);
            return this.xmlUserConfiguration;
        }
        #endregion
    }
}
