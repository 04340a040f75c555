/*
 * Holds the Infrastructure section of the configuration: theme, task-pane Office-theme flag and
 * language. OnLoad reads each value through the injected XML helper, passing it the global and
 * user documents and a fallback default, and keeps the user document. The public setters mark the
 * provider dirty only on a real change. ToXml writes the current values back into the user
 * document and returns it, and OnSave clears the dirty flag. OnLoad must run before ToXml, because
 * it supplies the document that ToXml writes into.
 */
namespace DALTETEC.GARSALIX.Infrastructure
{
    using System.Xml;
    using Configuration;

    /// <summary>
    /// Provider for Infrastructure configuration
    /// </summary>
    public sealed class ConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Returned by Name to identify this provider's section.
        /// </summary>
        internal const string INTERNAL_NAME = "DALTETEC.GARSALIX.Infrastructure";
        /// <summary>
        /// Setting keys used both to read in OnLoad and to write in ToXml, so changing one moves
        /// where that value is stored and looked up.
        /// </summary>
        internal const string PT_THEME = "Theme";
        internal const string PT_TASKPANE_USE_OFFICE_THEME = "taskpane.use_office_theme";
        internal const string PT_LANGUAGE = "localization.language";

        private XmlDocument xmlGlobalConfiguration;
        private XmlDocument xmlUserConfiguration;

        private string theme;
        private bool taskPaneUseOfficeTheme;
        private string language;

        #region Constructors

        public ConfigurationProvider(IConfigurationXmlHelper configurationXmlHelper)
        {
            ConfigurationXmlHelper = configurationXmlHelper;
        }
        #endregion

        #region Properties

        public IConfigurationXmlHelper ConfigurationXmlHelper
        {
            get;
            private set;
        }
        public string Theme
        {
            get { return theme; }
            set
            {
                // Only an actual change sets IsDirty; assigning the same value leaves the flag as
                // it was.
                if (this.theme != value)
                {
                    this.theme = value;
                    IsDirty = true;
                }
            }
        }
        public bool TaskPaneUseOfficeTheme
        {
            get { return taskPaneUseOfficeTheme; }
            set
            {
                if (this.taskPaneUseOfficeTheme != value)
                {
                    taskPaneUseOfficeTheme = value; 
                    IsDirty = true;
                }
            }
        }
        public string Language
        {
            get { return language; }
            set
            {
                if (this.language != value)
                {
                    this.language = value;
                    IsDirty = true;
                }
            }
        }

        #endregion

        public string Name
        {
            get { return INTERNAL_NAME; }
        }

        /// <summary>
        /// Set to true by the property setters and reset by OnSave; ToXml leaves it unchanged.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <see cref="IConfigurationProvider"/>
        public void OnLoad(XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration)
        {
            this.xmlGlobalConfiguration = xmlGlobalConfiguration;
            this.xmlUserConfiguration = xmlUserConfiguration;

            // The fields are assigned directly instead of through the setters, so loading never
            // marks the provider dirty. The defaults are "Blue", true and "en-US".
            this.theme = ConfigurationXmlHelper.GetValueAsString(PT_THEME, this.xmlGlobalConfiguration, this.xmlUserConfiguration, "Blue");
            this.taskPaneUseOfficeTheme = ConfigurationXmlHelper.GetValueAsBool(PT_TASKPANE_USE_OFFICE_THEME, this.xmlGlobalConfiguration, this.xmlUserConfiguration, true);
            this.language = ConfigurationXmlHelper.GetValueAsString(PT_LANGUAGE, this.xmlGlobalConfiguration, this.xmlUserConfiguration, "en-US");

            if (this.xmlUserConfiguration == null)
            {
                // Create new document in case of it was not read to save later if needed.
                this.xmlUserConfiguration = ConfigurationXmlHelper.CreateXmlDocument();
            }
        }

        /// <see cref="IConfigurationProvider"/>
        public void OnSave()
        {
            IsDirty = false;
        }

        /// <see cref="IConfigurationProvider"/>
        public XmlDocument ToXml()
        {
            ConfigurationXmlHelper.SetRawValue(PT_THEME, this.Theme, this.xmlUserConfiguration);
            // bool.ToString stores the text "True" or "False".
            ConfigurationXmlHelper.SetRawValue(PT_TASKPANE_USE_OFFICE_THEME, this.TaskPaneUseOfficeTheme.ToString(), this.xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_LANGUAGE, this.Language, this.xmlUserConfiguration);

            return this.xmlUserConfiguration;
        }
    }
}
