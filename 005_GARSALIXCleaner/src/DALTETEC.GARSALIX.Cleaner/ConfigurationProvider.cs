/*
 * Holds the cleaner's three boolean settings, reads them from global and user XML documents and
 * writes them back into the user document. OnLoad must run before ToXml, since it stores the
 * documents and makes sure a user document exists. The setters mark the provider dirty only on a
 * real change, and OnSave clears that flag.
 */
using System.Xml;

using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.Cleaner
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        internal const string INTERNAL_NAME = "DALTETEC.GARSALIX.Cleaner";

        internal const string PT_CLEAN_AT_STARTUP = "clean_at_startup";
        internal const string PT_CLEAN_ON_EXIT = "clean_on_exit";
        internal const string PT_SHOW_PROGRESS_DIALOG_WHILE_CLEANING = "show_progress_dialog_while_cleaning";

        private bool cleanAtStartup = false;
        private bool cleanOnExit = false;
        /// <summary>
        /// Has no initializer, so it reads false until OnLoad applies its default of true.
        /// </summary>
        private bool showProgressDialogWhileCleaning;
        private XmlDocument xmlGlobalConfiguration = null;
        private XmlDocument xmlUserConfiguration = null;

        public ConfigurationProvider(IConfigurationXmlHelper configurationXmlHelper)
        {
            this.ConfigurationXmlHelper = configurationXmlHelper;
        }

        public IConfigurationXmlHelper ConfigurationXmlHelper { get; private set; }

        public bool CleanAtStartup
        {
            get { return cleanAtStartup; }
            set
            {
                // Assigning the current value leaves IsDirty untouched, so only real changes
                // count; the other two setters follow the same rule.
                if (cleanAtStartup != value)
                {
                    cleanAtStartup = value;
                    IsDirty = true;
                }
            }
        }

        public bool CleanOnExit
        {
            get { return cleanOnExit; }
            set
            {
                if (cleanOnExit != value)
                {
                    cleanOnExit = value;
                    IsDirty = true;
                }
            }
        }

        public bool ShowProgressDialogWhileCleaning
        {
            get { return showProgressDialogWhileCleaning; }
            set
            {
                if (showProgressDialogWhileCleaning != value)
                {
                    showProgressDialogWhileCleaning = value;
                    IsDirty = true;
                }
            }
        }

        public string Name
        {
            get { return INTERNAL_NAME; }
        }

        public bool IsDirty { get; set; }

        public void OnLoad(XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration)
        {
            this.xmlGlobalConfiguration = xmlGlobalConfiguration;
            this.xmlUserConfiguration = xmlUserConfiguration;

            // Fields are assigned directly rather than through the setters, so loading never sets
            // IsDirty. The last argument is the default: false for the two clean flags and true
            // for the progress dialog.
            this.cleanAtStartup = ConfigurationXmlHelper.GetValueAsBool(PT_CLEAN_AT_STARTUP, this.xmlGlobalConfiguration, this.xmlUserConfiguration, false);
            this.cleanOnExit = ConfigurationXmlHelper.GetValueAsBool(PT_CLEAN_ON_EXIT, this.xmlGlobalConfiguration, this.xmlUserConfiguration, false);
            this.showProgressDialogWhileCleaning = ConfigurationXmlHelper.GetValueAsBool(PT_SHOW_PROGRESS_DIALOG_WHILE_CLEANING, this.xmlGlobalConfiguration, this.xmlUserConfiguration, true);

            // A missing user document is replaced with a new one, so ToXml always has a document
            // to write into.
            if (this.xmlUserConfiguration == null)
            {
                this.xmlUserConfiguration = ConfigurationXmlHelper.CreateXmlDocument();
            }
        }

        public void OnSave()
        {
            // Only clears the flag; nothing is written here.
            IsDirty = false;
        }

        public XmlDocument ToXml()
        {
            // Values are written with bool.ToString, so they appear as True or False. All three
            // are written whether or not they changed.
            ConfigurationXmlHelper.SetRawValue(PT_CLEAN_AT_STARTUP, CleanAtStartup.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_CLEAN_ON_EXIT, CleanOnExit.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_SHOW_PROGRESS_DIALOG_WHILE_CLEANING, ShowProgressDialogWhileCleaning.ToString(), xmlUserConfiguration);

            return xmlUserConfiguration;
        }
    }
}
