/*
 * Holds the explorer's settings, each resolved from a global and a user XML document through the
 * injected helper, with a typed default passed for every key. OnLoad must run before anything
 * else: it keeps both documents, fills the backing fields and auto-properties, splits the
 * exclusion list, and makes sure a user document exists. Each setter compares the new value with
 * the stored one and raises IsDirty only on a real change. ToXml writes the user-editable values
 * into the user document and returns it, and OnSave only clears IsDirty. Values without a setter
 * are read once in OnLoad and never written back.
 */
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using System;
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePointExplorer
{
    public sealed class ConfigurationProvider : IConfigurationProvider
    {
        #region Internal fields

        /// <summary>
        /// Returned by Name. It is the one constant here that is not a settings key.
        /// </summary>
        internal const string INTERNAL_NAME = "DALTETEC.GARSALIX.SharePointExplorer";
        /// <summary>
        /// Dotted setting keys. Both OnLoad (reading) and ToXml (writing) use these constants, so
        /// renaming one changes where the value is read and written in both documents. Some keys
        /// read in OnLoad, such as "app.connection_limit", are inline literals with no constant,
        /// and ToXml never writes them.
        /// </summary>
        internal const string PT_APP_SERVICE_ID = "app.service_id";
        internal const string PT_APP_ACTIVATION_CODE = "app.activation_code";
        internal const string PT_APP_USE_BROWSER_AUTHENTICATION_WHENEVER_IS_POSSIBLE = "app.use_browser_authentication_whenever_is_possible";
        internal const string PT_NAVIGATION_RESOLVE_SHARXX_NAVIGATION = "navigation.resolve_sharxx_navigation";
        internal const string PT_NAVIGATION_RESOLVE_QUICKLAUNCH_NAVIGATION = "navigation.resolve_quicklaunch_navigation";
        internal const string PT_NAVIGATION_RESOLVE_LISTS_WHEN_QUICKLAUNCH_IS_EMPTY_OR_DISABLED = "navigation.resolve_lists_when_quicklaunch_is_empty_or_disabled";
        internal const string PT_NAVIGATION_RESOLVE_SUBWEBS_WHEN_QUICKLAUNCH_IS_EMPTY_OR_DISABLED = "navigation.resolve_subwebs_when_quicklaunch_is_empty_or_disabled";
        internal const string PT_NAVIGATION_POPULATE_SUB_FOLDERS_ON_DEMAND = "navigation.populate_sub_folders_on_demand";
        internal const string PT_NAVIGATION_FAVORITES_SHOW_EXPANDED = "navigation.favorites.show_expanded";
        /// <summary>
        /// Only read in OnLoad, where its single string is split on '/'. It is not written back by
        /// ToXml.
        /// </summary>
        internal const string PT_NAVIGATION_EXCLUSIONS = "navigation.exclusions";
        internal const string PT_LIST_VIEW_LINE_BREAK = "list.view.line_break";
        internal const string PT_LIST_VIEW_OVERRIDE_MAXIMUM_COLUMN_WIDTHS = "list.view.override_maximum_column_widths";
        internal const string PT_LIST_VIEW_MAXIMUM_COLUMN_WIDTHS_LIMIT = "list.view.maximum_column_widths_limit";
        internal const string PT_LIST_SEARCH_ITEM_LIMIT = "list.search_item_limit";
        internal const string PT_LIST_OVERRIDE_DEFAULT_GROUP_ITEM_LIMIT = "list.override_default_group_item_limit";
        internal const string PT_LIST_GROUP_ITEM_LIMIT = "list.group_item_limit";
        internal const string PT_LIST_FORMS_SHOW_MAXIMIZED = "list.forms.show_maximized";
        internal const string PT_UPLOAD_CLOSE_DIALOG_BOX_WHEN_UPLOAD_COMPLETES = "upload.close_dialog_box_when_upload_completes";
        internal const string PT_UPLOAD_AUTOMATICALLY_REMOVE_INVALID_CHARACTERS_FROM_NAMES = "upload.automatically_remove_invalid_characters_from_names";
        internal const string PT_UPLOAD_AUTOMATICALLY_SHORTEN_LONG_NAMES = "upload.automatically_shorten_long_names";
        internal const string PT_UPLOAD_FOLDER_DEFAULT_NAME = "upload.folder.default_name";
        internal const string PT_UPLOAD_FILE_DEFAULT_NAME = "upload.file.default_name";
        internal const string PT_UPLOAD_MAIL_DEFAULT_NAME = "upload.mail.default_name";
        internal const string PT_UPLOAD_MAIL_AUTOMATICALLY_RENAME_IF_EXISTS = "upload.mail.automatically_rename_if_exists";
        internal const string PT_UPLOAD_MAIL_PERMISSIONS_URL = "upload.mail.permissions_url";
        internal const string PT_UPLOAD_MAIL_FILENAME_PREFIX = "upload.mail.filename_prefix";
        internal const string PT_UPLOAD_MAIL_FILENAME_SUFFIX = "upload.mail.filename_suffix";
        internal const string PT_UPLOAD_MAIL_ACTION_MARK_AS_READ = "upload.mail.action.mark_as_read";
        internal const string PT_UPLOAD_MAIL_ACTION_CATEGORIZE = "upload.mail.action.categorize";
        internal const string PT_UPLOAD_MAIL_ACTION_CATEGORIZE_CATEGORIES = "upload.mail.action.categorize.categories";
        internal const string PT_UPLOAD_MAIL_ACTION_MOVE = "upload.mail.action.move";
        internal const string PT_UPLOAD_MAIL_ACTION_MOVE_DESTINATION = "upload.mail.action.move.destination";
        internal const string PT_UPLOAD_MAIL_SAVE_PROPERTIES_TO_SHAREPOINT = "upload.mail.save_properties_to_sharepoint";

        #endregion

        #region Internal methods

        /// <summary>
        /// Kept only to remember the document passed to OnLoad. Reads happen from the OnLoad
        /// parameter directly.
        /// </summary>
        private XmlDocument xmlGlobalConfiguration;
        /// <summary>
        /// The document ToXml writes into and returns. The caller receives this same instance, so
        /// later ToXml calls change the object it already holds.
        /// </summary>
        private XmlDocument xmlUserConfiguration;

        /// <summary>
        /// Has no setter, so only OnLoad changes it.
        /// </summary>
        private string appServiceId;
        private string appActivationCode;
        private bool appUseBrowserAuthenticationWheneverIsPossible;

        /// <summary>
        /// Backs NavigationResolveSharxXNavigation. OnLoad defaults it to true, and like every
        /// field with a public setter it is written back by ToXml.
        /// </summary>
        private bool navigationResolveSharxXNavigation;
        private bool navigationResolveQuickLaunchNavigation;
        private bool navigationResolveListsWhenQuickLaunchIsEmptyOrDisabled;
        private bool navigationResolveSubwebsWhenQuickLaunchIsEmptyOrDisabled;
        /// <summary>
        /// Read-only: set in OnLoad with default false and never written by ToXml.
        /// </summary>
        private bool navigationPopulateSubFoldersOnDemand;
        private bool navigationFavoritesShowExpanded;

        private bool listViewLineBreak;
        private bool listViewOverrideMaximumColumnWidths;
        private int listViewMaximumColumnWidthsLimit;
        private int listSearchItemLimit;
        private bool listOverrideDefaultGroupItemLimit;
        private int listGroupItemLimit;
        private bool listFormsShowMaximized;

        private bool uploadCloseDialogBoxWhenUploadCompletes;
        private bool uploadAutomaticallyRemoveInvalidCharactersFromNames;
        private bool uploadAutomaticallyShortenLongNames;
        private string uploadFolderDefaultName;
        private string uploadFileDefaultName;

        private string uploadMailDefaultName;
        private bool uploadMailAutomaticallyRenameIfExists;
        private string uploadMailPermissionsUrl;
        private string uploadMailFileNamePrefix;
        private string uploadMailFileNameSuffix;

        private bool uploadMailActionMarkAsRead;
        private bool uploadMailActionCategorize;
        private string uploadMailActionCategorizeCategories;
        private bool uploadMailActionMove;
        private string uploadMailActionMoveDestination;
        private bool uploadMailSavePropertiesToSharePoint;

        /// <summary>
        /// Only stores the helper, with no null check. Every read in OnLoad and every write in
        /// ToXml goes through it, so a null helper fails with a NullReferenceException at the first
        /// OnLoad call.
        /// </summary>
        public ConfigurationProvider(IConfigurationXmlHelper configurationXmlHelper)
        {
            ConfigurationXmlHelper = configurationXmlHelper;
        }

        #endregion

        #region IConfigurationProvider Members

        /// <summary>
        /// Private setter: the helper is fixed for the provider's lifetime once the constructor
        /// assigns it.
        /// </summary>
        public IConfigurationXmlHelper ConfigurationXmlHelper { get; private set; }

        /// <summary>
        /// There is no setter and ToXml skips this key, so the value always reflects what OnLoad
        /// read, defaulting to an empty string.
        /// </summary>
        public string AppServiceId
        {
            get
            {
                return appServiceId;
            }
        }

        /// <summary>
        /// Same change-tracking pattern as every setter here. Assigning the current value, for
        /// example the same activation code twice, leaves IsDirty untouched. A different value
        /// stores it and raises the flag until OnSave.
        /// </summary>
        public string AppActivationCode
        {
            get
            {
                return appActivationCode;
            }
            set
            {
                if (appActivationCode != value)
                {
                    appActivationCode = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Read with default false. ToXml stores it as bool.ToString(), which gives "True" or
        /// "False".
        /// </summary>
        public bool AppUseBrowserAuthenticationWheneverIsPossible
        {
            get
            {
                return appUseBrowserAuthenticationWheneverIsPossible;
            }
            set
            {
                if (appUseBrowserAuthenticationWheneverIsPossible != value)
                {
                    appUseBrowserAuthenticationWheneverIsPossible = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Read from the literal key "app.connection_limit" with default 10. The private setter
        /// means only OnLoad assigns it, and ToXml does not persist it.
        /// </summary>
        public int AppConnectionLimit { get; private set; }

        /// <summary>
        /// Defaults to true in OnLoad when neither document supplies the key.
        /// </summary>
        public bool NavigationResolveSharxXNavigation
        {
            get
            {
                return navigationResolveSharxXNavigation;
            }
            set
            {
                if (value != navigationResolveSharxXNavigation)
                {
                    navigationResolveSharxXNavigation = value;
                    IsDirty = true;
                }
            }
        }

        public bool NavigationResolveQuickLaunchNavigation
        {
            get
            {
                return navigationResolveQuickLaunchNavigation;
            }
            set
            {
                if (value != navigationResolveQuickLaunchNavigation)
                {
                    navigationResolveQuickLaunchNavigation = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to true in OnLoad.
        /// </summary>
        public bool NavigationResolveListsWhenQuickLaunchIsEmptyOrDisabled
        {
            get
            {
                return navigationResolveListsWhenQuickLaunchIsEmptyOrDisabled;
            }
            set
            {
                if (value != navigationResolveListsWhenQuickLaunchIsEmptyOrDisabled)
                {
                    navigationResolveListsWhenQuickLaunchIsEmptyOrDisabled = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// The property name is spelled differently from its field and key. ToXml reads the value
        /// through this exact name, so a rename must be made in both places.
        /// </summary>
        public bool NavigationResolveSubwebsWhenQuickLaucnhIsEmptyOrDisabled
        {
            get
            {
                return navigationResolveSubwebsWhenQuickLaunchIsEmptyOrDisabled;
            }
            set
            {
                if (navigationResolveSubwebsWhenQuickLaunchIsEmptyOrDisabled != value)
                {
                    navigationResolveSubwebsWhenQuickLaunchIsEmptyOrDisabled = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Getter only, so the value comes solely from the configuration documents (default false)
        /// and is never saved back.
        /// </summary>
        public bool NavigationPopulateSubFoldersOnDemand
        {
            get
            {
                return navigationPopulateSubFoldersOnDemand;
            }
        }

        /// <summary>
        /// Defaults to false. It is one of the navigation values ToXml persists.
        /// </summary>
        public bool NavigationFavoritesShowExpanded
        {
            get
            {
                return navigationFavoritesShowExpanded;
            }
            set
            {
                if (value != navigationFavoritesShowExpanded)
                {
                    navigationFavoritesShowExpanded = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Stays null unless OnLoad finds a non-blank exclusion string. When filled, entries are
        /// trimmed and lower-cased, so callers comparing against it must lower-case their own
        /// values. It has no public setter and is not written by ToXml.
        /// </summary>
        public IList<string> NavigationExclusions { get; private set; }

        /// <summary>
        /// The three request limits default to 6, 12 and 48 in OnLoad. They are read-only and not
        /// persisted, and nothing here checks that min ≤ max.
        /// </summary>
        public int NavigationCoreRequestLimit { get; private set; }

        public int NavigationMinRequestLimit { get; private set; }

        public int NavigationMaxRequestLimit { get; private set; }

        /// <summary>
        /// Both progress switches default to true and are never saved back.
        /// </summary>
        public bool NavigationShowProgressWhileLoading { get; private set; }

        public bool NavigationShowProgressWhileUpdating { get; private set; }

        /// <summary>
        /// The two delay values default to 0 for loading and 1 for updating. They are read-only and
        /// not persisted.
        /// </summary>
        public int NavigationLoadingProgressShowDelayTime { get; private set; }

        public int NavigationUpdatingProgressShowDelayTime { get; private set; }

        /// <summary>
        /// Defaults to false and round-trips through ToXml as "True"/"False".
        /// </summary>
        public bool ListViewLineBreak
        {
            get
            {
                return listViewLineBreak;
            }
            set
            {
                if (listViewLineBreak != value)
                {
                    listViewLineBreak = value;
                    IsDirty = true;
                }
            }
        }

        public bool ListViewOverrideMaximumColumnWidths
        {
            get
            {
                return listViewOverrideMaximumColumnWidths;
            }
            set
            {
                if (listViewOverrideMaximumColumnWidths != value)
                {
                    listViewOverrideMaximumColumnWidths = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Accepts any int with no range check. For example, -5 is stored, marks the provider
        /// dirty, and ToXml writes "-5". The default from OnLoad is 500.
        /// </summary>
        public int ListViewMaximumColumnWidthsLimit
        {
            get
            {
                return listViewMaximumColumnWidthsLimit;
            }
            set
            {
                if (listViewMaximumColumnWidthsLimit != value)
                {
                    listViewMaximumColumnWidthsLimit = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to 100 in OnLoad. ToXml writes it with int.ToString().
        /// </summary>
        public int ListSearchItemLimit
        {
            get
            {
                return listSearchItemLimit;
            }
            set
            {
                if (listSearchItemLimit != value)
                {
                    listSearchItemLimit = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// The property name omits "Item", but it backs the override-group-item-limit field and
        /// key. OnLoad defaults it to true.
        /// </summary>
        public bool ListOverrideDefaultGroupLimit
        {
            get
            {
                return listOverrideDefaultGroupItemLimit;
            }
            set
            {
                if (listOverrideDefaultGroupItemLimit != value)
                {
                    listOverrideDefaultGroupItemLimit = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to 30000. ToXml writes it as the string "30000" under the group item limit key.
        /// </summary>
        public int ListGroupItemLimit
        {
            get
            {
                return listGroupItemLimit;
            }
            set
            {
                if (listGroupItemLimit != value)
                {
                    listGroupItemLimit = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to false in OnLoad.
        /// </summary>
        public bool ListFormsShowMaximized
        {
            get
            {
                return listFormsShowMaximized;
            }
            set
            {
                if (listFormsShowMaximized != value)
                {
                    listFormsShowMaximized = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to false and is written back by ToXml.
        /// </summary>
        public bool UploadCloseDialogBoxWhenUploadCompletes
        {
            get
            {
                return uploadCloseDialogBoxWhenUploadCompletes;
            }
            set
            {
                if (uploadCloseDialogBoxWhenUploadCompletes != value)
                {
                    uploadCloseDialogBoxWhenUploadCompletes = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to false. Only the flag is held here, and no name is altered in this class.
        /// </summary>
        public bool UploadAutomaticallyRemoveInvalidCharactersFromNames
        {
            get
            {
                return uploadAutomaticallyRemoveInvalidCharactersFromNames;
            }
            set
            {
                if (uploadAutomaticallyRemoveInvalidCharactersFromNames != value)
                {
                    uploadAutomaticallyRemoveInvalidCharactersFromNames = value;
                    IsDirty = true;
                }
            }
        }

        public bool UploadAutomaticallyShortenLongNames
        {
            get
            {
                return uploadAutomaticallyShortenLongNames;
            }
            set
            {
                if (uploadAutomaticallyShortenLongNames != value)
                {
                    uploadAutomaticallyShortenLongNames = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// String setters compare by value with !=, so assigning an equal string does not raise
        /// IsDirty. Null is accepted and is handed to the helper unchanged in ToXml. The default is
        /// "Untitled".
        /// </summary>
        public string UploadFolderDefaultName
        {
            get
            {
                return uploadFolderDefaultName;
            }
            set
            {
                if (uploadFolderDefaultName != value)
                {
                    uploadFolderDefaultName = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to "Untitled", like the folder and mail default names.
        /// </summary>
        public string UploadFileDefaultName
        {
            get
            {
                return uploadFileDefaultName;
            }
            set
            {
                if (uploadFileDefaultName != value)
                {
                    uploadFileDefaultName = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to "Untitled" in OnLoad.
        /// </summary>
        public string UploadMailDefaultName
        {
            get
            {
                return uploadMailDefaultName;
            }
            set
            {
                if (uploadMailDefaultName != value)
                {
                    uploadMailDefaultName = value;
                    IsDirty = true;
                }
            }
        }

        public bool UploadMailAutomaticallyRenameIfExists
        {
            get
            {
                return uploadMailAutomaticallyRenameIfExists;
            }
            set
            {
                if (uploadMailAutomaticallyRenameIfExists != value)
                {
                    uploadMailAutomaticallyRenameIfExists = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to an empty string. ToXml writes it as a raw string with no URL validation.
        /// </summary>
        public string UploadMailPermissionsUrl
        {
            get
            {
                return uploadMailPermissionsUrl;
            }
            set
            {
                if (uploadMailPermissionsUrl != value)
                {
                    uploadMailPermissionsUrl = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// The prefix and suffix both default to empty strings and are stored and written verbatim.
        /// </summary>
        public string UploadMailFileNamePrefix
        {
            get
            {
                return uploadMailFileNamePrefix;
            }
            set
            {
                if (uploadMailFileNamePrefix != value)
                {
                    uploadMailFileNamePrefix = value;
                    IsDirty = true;
                }
            }
        }

        public string UploadMailFileNameSuffix
        {
            get
            {
                return uploadMailFileNameSuffix;
            }
            set
            {
                if (uploadMailFileNameSuffix != value)
                {
                    uploadMailFileNameSuffix = value;
                    IsDirty = true;
                }
            }
        }

        public bool UploadMailActionMarkAsRead
        {
            get
            {
                return uploadMailActionMarkAsRead;
            }
            set
            {
                if (uploadMailActionMarkAsRead != value)
                {
                    uploadMailActionMarkAsRead = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Read together with UploadMailActionCategorizeCategories. Each has its own setter and its
        /// own dirty tracking, and nothing links the two.
        /// </summary>
        public bool UploadMailActionCategorize
        {
            get
            {
                return uploadMailActionCategorize;
            }
            set
            {
                if (uploadMailActionCategorize != value)
                {
                    uploadMailActionCategorize = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Held as one raw string with default empty. Unlike the exclusion list, it is not split
        /// here.
        /// </summary>
        public string UploadMailActionCategorizeCategories
        {
            get
            {
                return uploadMailActionCategorizeCategories;
            }
            set
            {
                if (uploadMailActionCategorizeCategories != value)
                {
                    uploadMailActionCategorizeCategories = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Paired with UploadMailActionMoveDestination. Both are persisted independently.
        /// </summary>
        public bool UploadMailActionMove
        {
            get
            {
                return uploadMailActionMove;
            }
            set
            {
                if (uploadMailActionMove != value)
                {
                    uploadMailActionMove = value;
                    IsDirty = true;
                }
            }
        }

        public string UploadMailActionMoveDestination
        {
            get
            {
                return uploadMailActionMoveDestination;
            }
            set
            {
                if (uploadMailActionMoveDestination != value)
                {
                    uploadMailActionMoveDestination = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Defaults to true, unlike the other mail action flags, which default to false.
        /// </summary>
        public bool UploadMailSavePropertiesToSharePoint
        {
            get
            {
                return uploadMailSavePropertiesToSharePoint;
            }
            set
            {
                if (uploadMailSavePropertiesToSharePoint != value)
                {
                    uploadMailSavePropertiesToSharePoint = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Set to true by every setter on a real change and cleared only by OnSave. OnLoad assigns
        /// fields directly without touching it, so reloading does not reset a pending dirty state.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Always returns INTERNAL_NAME, whatever the loaded documents contain.
        /// </summary>
        public string Name
        {
            get
            {
                return INTERNAL_NAME;
            }
        }

        /// <summary>
        /// Must run before ToXml. Each read passes both documents and a fallback to the helper, and
        /// the fallback is the value used in this class's defaults. Either document may be null
        /// here: reads use the parameters as passed, and only afterwards is a missing user document
        /// replaced.
        /// </summary>
        public void OnLoad(XmlDocument xmlGlobalConfiguration, XmlDocument xmlUserConfiguration)
        {
            this.xmlGlobalConfiguration = xmlGlobalConfiguration;
            this.xmlUserConfiguration = xmlUserConfiguration;

            appServiceId = ConfigurationXmlHelper.GetValueAsString(PT_APP_SERVICE_ID, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            appActivationCode = ConfigurationXmlHelper.GetValueAsString(PT_APP_ACTIVATION_CODE, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            appUseBrowserAuthenticationWheneverIsPossible = ConfigurationXmlHelper.GetValueAsBool(PT_APP_USE_BROWSER_AUTHENTICATION_WHENEVER_IS_POSSIBLE, xmlGlobalConfiguration, xmlUserConfiguration, false);
            // Uses an inline key instead of a constant, and the value is not written by ToXml.
            AppConnectionLimit = ConfigurationXmlHelper.GetValueAsInt("app.connection_limit", xmlGlobalConfiguration, xmlUserConfiguration, 10);

            navigationResolveSharxXNavigation = ConfigurationXmlHelper.GetValueAsBool(PT_NAVIGATION_RESOLVE_SHARXX_NAVIGATION, xmlGlobalConfiguration, xmlUserConfiguration, true);
            navigationResolveQuickLaunchNavigation = ConfigurationXmlHelper.GetValueAsBool(PT_NAVIGATION_RESOLVE_QUICKLAUNCH_NAVIGATION, xmlGlobalConfiguration, xmlUserConfiguration, true);
            navigationResolveListsWhenQuickLaunchIsEmptyOrDisabled = ConfigurationXmlHelper.GetValueAsBool(PT_NAVIGATION_RESOLVE_LISTS_WHEN_QUICKLAUNCH_IS_EMPTY_OR_DISABLED, xmlGlobalConfiguration, xmlUserConfiguration, true);
            navigationResolveSubwebsWhenQuickLaunchIsEmptyOrDisabled = ConfigurationXmlHelper.GetValueAsBool(PT_NAVIGATION_RESOLVE_SUBWEBS_WHEN_QUICKLAUNCH_IS_EMPTY_OR_DISABLED, xmlGlobalConfiguration, xmlUserConfiguration, true);
            navigationPopulateSubFoldersOnDemand = ConfigurationXmlHelper.GetValueAsBool(PT_NAVIGATION_POPULATE_SUB_FOLDERS_ON_DEMAND, xmlGlobalConfiguration, xmlUserConfiguration, false);
            navigationFavoritesShowExpanded = ConfigurationXmlHelper.GetValueAsBool(PT_NAVIGATION_FAVORITES_SHOW_EXPANDED, xmlGlobalConfiguration, xmlUserConfiguration, false);
            // These limits and progress settings use literal keys with no constants, so they exist
            // only on the read side.
            NavigationCoreRequestLimit = ConfigurationXmlHelper.GetValueAsInt("navigation.core_request_limit", xmlGlobalConfiguration, xmlUserConfiguration, 6);
            NavigationMinRequestLimit = ConfigurationXmlHelper.GetValueAsInt("navigation.min_request_limit", xmlGlobalConfiguration, xmlUserConfiguration, 12);
            NavigationMaxRequestLimit = ConfigurationXmlHelper.GetValueAsInt("navigation.max_request_limit", xmlGlobalConfiguration, xmlUserConfiguration, 48);
            NavigationShowProgressWhileLoading = ConfigurationXmlHelper.GetValueAsBool("navigation.show_progress_while_loading", xmlGlobalConfiguration, xmlUserConfiguration, true);
            NavigationShowProgressWhileUpdating = ConfigurationXmlHelper.GetValueAsBool("navigation.show_progress_while_updating", xmlGlobalConfiguration, xmlUserConfiguration, true);
            NavigationLoadingProgressShowDelayTime = ConfigurationXmlHelper.GetValueAsInt("navigation.loading_progress_show_delay_time", xmlGlobalConfiguration, xmlUserConfiguration, 0);
            NavigationUpdatingProgressShowDelayTime = ConfigurationXmlHelper.GetValueAsInt("navigation.updating_progress_show_delay_time", xmlGlobalConfiguration, xmlUserConfiguration, 1);
            // A single string holding every exclusion separated by '/', defaulting to empty.
            string navigationExclusionsAsString = ConfigurationXmlHelper.GetValueAsString(PT_NAVIGATION_EXCLUSIONS, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            // A blank or whitespace-only setting skips the whole block, so NavigationExclusions is
            // not assigned in that case.
            if (!string.IsNullOrWhiteSpace(navigationExclusionsAsString))
            {
                // RemoveEmptyEntries drops only zero-length pieces. For " Site A / /lists/ " the
                // split gives " Site A ", " ", "lists" and " ".
                string[] navigationExclusions = navigationExclusionsAsString.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (navigationExclusions != null && navigationExclusions.Length > 0)
                {
                    // A new list is created whenever the split yields pieces. For " / " it stays
                    // empty, because every piece is whitespace.
                    NavigationExclusions = new List<string>();
                    for (int i = 0; i < navigationExclusions.Length; i++)
                    {
                        string navigationExclusion = navigationExclusions[i];
                        // Skips whitespace-only pieces that RemoveEmptyEntries kept. In the
                        // example above the two " " pieces are dropped.
                        if (!string.IsNullOrWhiteSpace(navigationExclusion))
                        {
                            navigationExclusion = navigationExclusion.Trim();
                            // Stores the trimmed piece lower-cased with the current culture. The
                            // example ends as "site a" and "lists".
                            NavigationExclusions.Add(navigationExclusion.ToLower());
                        }
                    }
                }
            }

            listViewLineBreak = ConfigurationXmlHelper.GetValueAsBool(PT_LIST_VIEW_LINE_BREAK, xmlGlobalConfiguration, xmlUserConfiguration, false);
            listViewOverrideMaximumColumnWidths = ConfigurationXmlHelper.GetValueAsBool(PT_LIST_VIEW_OVERRIDE_MAXIMUM_COLUMN_WIDTHS, xmlGlobalConfiguration, xmlUserConfiguration, false);
            // Defaults to 500 when neither document supplies the key.
            listViewMaximumColumnWidthsLimit = ConfigurationXmlHelper.GetValueAsInt(PT_LIST_VIEW_MAXIMUM_COLUMN_WIDTHS_LIMIT, xmlGlobalConfiguration, xmlUserConfiguration, 500);
            listSearchItemLimit = ConfigurationXmlHelper.GetValueAsInt(PT_LIST_SEARCH_ITEM_LIMIT, xmlGlobalConfiguration, xmlUserConfiguration, 100);
            // Defaults to true, while the group limit that follows defaults to 30000.
            listOverrideDefaultGroupItemLimit = ConfigurationXmlHelper.GetValueAsBool(PT_LIST_OVERRIDE_DEFAULT_GROUP_ITEM_LIMIT, xmlGlobalConfiguration, xmlUserConfiguration, true);
            listGroupItemLimit = ConfigurationXmlHelper.GetValueAsInt(PT_LIST_GROUP_ITEM_LIMIT, xmlGlobalConfiguration, xmlUserConfiguration, 30000);
            listFormsShowMaximized = ConfigurationXmlHelper.GetValueAsBool(PT_LIST_FORMS_SHOW_MAXIMIZED, xmlGlobalConfiguration, xmlUserConfiguration, false);

            uploadCloseDialogBoxWhenUploadCompletes = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_CLOSE_DIALOG_BOX_WHEN_UPLOAD_COMPLETES, xmlGlobalConfiguration, xmlUserConfiguration, false);
            uploadAutomaticallyRemoveInvalidCharactersFromNames = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_AUTOMATICALLY_REMOVE_INVALID_CHARACTERS_FROM_NAMES, xmlGlobalConfiguration, xmlUserConfiguration, false);
            uploadAutomaticallyShortenLongNames = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_AUTOMATICALLY_SHORTEN_LONG_NAMES, xmlGlobalConfiguration, xmlUserConfiguration, false);
            // The folder, file and mail default names each fall back to "Untitled".
            uploadFolderDefaultName = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_FOLDER_DEFAULT_NAME, xmlGlobalConfiguration, xmlUserConfiguration, "Untitled");
            uploadFileDefaultName = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_FILE_DEFAULT_NAME, xmlGlobalConfiguration, xmlUserConfiguration, "Untitled");

            uploadMailDefaultName = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_MAIL_DEFAULT_NAME, xmlGlobalConfiguration, xmlUserConfiguration, "Untitled");
            uploadMailAutomaticallyRenameIfExists = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_MAIL_AUTOMATICALLY_RENAME_IF_EXISTS, xmlGlobalConfiguration, xmlUserConfiguration, false);
            uploadMailPermissionsUrl = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_MAIL_PERMISSIONS_URL, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            uploadMailFileNamePrefix = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_MAIL_FILENAME_PREFIX, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            uploadMailFileNameSuffix = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_MAIL_FILENAME_SUFFIX, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            uploadMailActionMarkAsRead = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_MAIL_ACTION_MARK_AS_READ, xmlGlobalConfiguration, xmlUserConfiguration, false);
            uploadMailActionCategorize = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_MAIL_ACTION_CATEGORIZE, xmlGlobalConfiguration, xmlUserConfiguration, false);
            uploadMailActionCategorizeCategories = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_MAIL_ACTION_CATEGORIZE_CATEGORIES, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            uploadMailActionMove = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_MAIL_ACTION_MOVE, xmlGlobalConfiguration, xmlUserConfiguration, false);
            uploadMailActionMoveDestination = ConfigurationXmlHelper.GetValueAsString(PT_UPLOAD_MAIL_ACTION_MOVE_DESTINATION, xmlGlobalConfiguration, xmlUserConfiguration, string.Empty);
            // The only upload setting here that defaults to true.
            uploadMailSavePropertiesToSharePoint = ConfigurationXmlHelper.GetValueAsBool(PT_UPLOAD_MAIL_SAVE_PROPERTIES_TO_SHAREPOINT, xmlGlobalConfiguration, xmlUserConfiguration, true);

            // Runs after all reads, so the settings above came from the original (possibly null)
            // argument. The fresh document only gives ToXml a target to write into.
            if (this.xmlUserConfiguration == null)
                this.xmlUserConfiguration = ConfigurationXmlHelper.CreateXmlDocument();
        }

        /// <summary>
        /// Clears the dirty flag only. Nothing is written here, so the document from ToXml has to
        /// be persisted elsewhere.
        /// </summary>
        public void OnSave()
        {
            IsDirty = false;
        }

        /// <summary>
        /// Overwrites each user-editable key in the user document with the current property value.
        /// Bools become "True"/"False", ints use int.ToString(), and strings pass through
        /// unchanged. Values without setters, the literal-key settings and the exclusions are not
        /// written. This relies on OnLoad having run, since that is where the user document is
        /// assigned or created.
        /// </summary>
        public XmlDocument ToXml()
        {
            // The activation code is the only app setting written here. The service id and
            // connection limit are left untouched in the user document.
            ConfigurationXmlHelper.SetRawValue(PT_APP_ACTIVATION_CODE, AppActivationCode, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_APP_USE_BROWSER_AUTHENTICATION_WHENEVER_IS_POSSIBLE, AppUseBrowserAuthenticationWheneverIsPossible.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_NAVIGATION_RESOLVE_SHARXX_NAVIGATION, NavigationResolveSharxXNavigation.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_NAVIGATION_RESOLVE_QUICKLAUNCH_NAVIGATION, NavigationResolveQuickLaunchNavigation.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_NAVIGATION_RESOLVE_LISTS_WHEN_QUICKLAUNCH_IS_EMPTY_OR_DISABLED, NavigationResolveListsWhenQuickLaunchIsEmptyOrDisabled.ToString(), xmlUserConfiguration);
            // Reads the property whose name is spelled "QuickLaucnh" but writes under the subwebs
            // key.
            ConfigurationXmlHelper.SetRawValue(PT_NAVIGATION_RESOLVE_SUBWEBS_WHEN_QUICKLAUNCH_IS_EMPTY_OR_DISABLED, NavigationResolveSubwebsWhenQuickLaucnhIsEmptyOrDisabled.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_NAVIGATION_FAVORITES_SHOW_EXPANDED, NavigationFavoritesShowExpanded.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_LIST_VIEW_LINE_BREAK, ListViewLineBreak.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_LIST_VIEW_OVERRIDE_MAXIMUM_COLUMN_WIDTHS, ListViewOverrideMaximumColumnWidths.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_LIST_VIEW_MAXIMUM_COLUMN_WIDTHS_LIMIT, ListViewMaximumColumnWidthsLimit.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_LIST_SEARCH_ITEM_LIMIT, ListSearchItemLimit.ToString(), xmlUserConfiguration);
            // Writes ListOverrideDefaultGroupLimit under the key containing "group_item_limit".
            ConfigurationXmlHelper.SetRawValue(PT_LIST_OVERRIDE_DEFAULT_GROUP_ITEM_LIMIT, ListOverrideDefaultGroupLimit.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_LIST_GROUP_ITEM_LIMIT, ListGroupItemLimit.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_LIST_FORMS_SHOW_MAXIMIZED, ListFormsShowMaximized.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_CLOSE_DIALOG_BOX_WHEN_UPLOAD_COMPLETES, UploadCloseDialogBoxWhenUploadCompletes.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_AUTOMATICALLY_REMOVE_INVALID_CHARACTERS_FROM_NAMES, UploadAutomaticallyRemoveInvalidCharactersFromNames.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_AUTOMATICALLY_SHORTEN_LONG_NAMES, UploadAutomaticallyShortenLongNames.ToString(), xmlUserConfiguration);
            // String values go in raw, so a null set through a property reaches the helper as
            // null.
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_FOLDER_DEFAULT_NAME, UploadFolderDefaultName, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_FILE_DEFAULT_NAME, UploadFileDefaultName, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_DEFAULT_NAME, UploadMailDefaultName, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_AUTOMATICALLY_RENAME_IF_EXISTS, UploadMailAutomaticallyRenameIfExists.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_PERMISSIONS_URL, UploadMailPermissionsUrl, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_FILENAME_PREFIX, UploadMailFileNamePrefix, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_FILENAME_SUFFIX, UploadMailFileNameSuffix, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_ACTION_MARK_AS_READ, UploadMailActionMarkAsRead.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_ACTION_CATEGORIZE, UploadMailActionCategorize.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_ACTION_CATEGORIZE_CATEGORIES, UploadMailActionCategorizeCategories, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_ACTION_MOVE, UploadMailActionMove.ToString(), xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_ACTION_MOVE_DESTINATION, UploadMailActionMoveDestination, xmlUserConfiguration);
            ConfigurationXmlHelper.SetRawValue(PT_UPLOAD_MAIL_SAVE_PROPERTIES_TO_SHAREPOINT, UploadMailSavePropertiesToSharePoint.ToString(), xmlUserConfiguration);

            // Returns the field itself, not a copy, so later changes through ToXml or the helper
            // show up in the caller's reference.
            return xmlUserConfiguration;
        }

        #endregion
    }
}
