using System;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Outlook.Utilities;

namespace DALTETEC.GARSALIX.SharePointExplorer.Settings.ViewModels
{
    /// <summary>
    /// Most settings write straight through to ConfigurationProvider. The categorize and move
    /// options keep local copies seeded here. Their configuration changes only through the picker
    /// commands or when an option is turned off.
    /// </summary>
    public sealed class SettingsPageViewModel : ViewModel
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageViewModel"/> class. 
        /// </summary>
        public SettingsPageViewModel(IConfigurationService configurationService)
        {
            ConfigurationService = configurationService;
            ConfigurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();

            UploadMailActionCategorizeCategories = ConfigurationProvider.UploadMailActionCategorizeCategories;
            UploadMailActionCategorize = ConfigurationProvider.UploadMailActionCategorize;
            UploadMailActionMoveDestination = ConfigurationProvider.UploadMailActionMoveDestination;
            UploadMailActionMove = ConfigurationProvider.UploadMailActionMove;

            SelectUploadMailActionCategorizeCategoriesCommand = new Command(SelectUploadMailActionCategorizeCategoriesCommandExecute);
            SelectUploadMailActionMoveDestinationCommand = new Command(SelectUploadMailActionMoveDestinationCommandExecute);
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Gets the configuration service.
        /// </summary>
        public IConfigurationService ConfigurationService { get; private set; }
        /// <summary>
        /// Gets the configuration provider.
        /// </summary>
        public ConfigurationProvider ConfigurationProvider { get; private set; }
        /// <summary>
        /// Gets or sets ListView line break.
        /// </summary>
        public bool ListViewLineBreak
        {
            get { return ConfigurationProvider.ListViewLineBreak; }
            set
            {
                // Every setter here writes to the provider at once, with no local copy or change
                // check.
                ConfigurationProvider.ListViewLineBreak = value;
                NotifyPropertyChanged("ListViewLineBreak");
            }
        }
        /// <summary>
        /// Gets or sets the setting to override ListView maximum column widths.
        /// </summary>
        public bool ListViewOverrideMaximumColumnWidths
        {
            get { return ConfigurationProvider.ListViewOverrideMaximumColumnWidths; }
            set
            {
                ConfigurationProvider.ListViewOverrideMaximumColumnWidths = value;
                NotifyPropertyChanged("ListViewOverrideMaximumColumnWidths");
            }
        }
        /// <summary>
        /// Gets or sets the ListView maximum column widths limit.
        /// </summary>
        public int ListViewMaximumColumnWidthsLimit
        {
            get { return ConfigurationProvider.ListViewMaximumColumnWidthsLimit; }
            set
            {
                ConfigurationProvider.ListViewMaximumColumnWidthsLimit = value;
                NotifyPropertyChanged("ListViewMaximumColumnWidthsLimit");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to close the upload dialog when the upload completes.
        /// </summary>
        public bool UploadCloseDialogBoxWhenUploadCompletes
        {
            get { return ConfigurationProvider.UploadCloseDialogBoxWhenUploadCompletes; }
            set
            {
                ConfigurationProvider.UploadCloseDialogBoxWhenUploadCompletes = value;
                NotifyPropertyChanged("UploadCloseDialogBoxWhenUploadCompletes");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to aotumatically remove invalid characters from names during upload.
        /// </summary>
        public bool UploadAutomaticallyRemoveInvalidCharactersFromNames
        {
            get { return ConfigurationProvider.UploadAutomaticallyRemoveInvalidCharactersFromNames; }
            set
            {
                ConfigurationProvider.UploadAutomaticallyRemoveInvalidCharactersFromNames = value;
                NotifyPropertyChanged("UploadAutomaticallyRemoveInvalidCharactersFromNames");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to aotumatically shorten long names during upload.
        /// </summary>
        public bool UploadAutomaticallyShortenLongNames
        {
            get { return ConfigurationProvider.UploadAutomaticallyShortenLongNames; }
            set
            {
                ConfigurationProvider.UploadAutomaticallyShortenLongNames = value;
                NotifyPropertyChanged("UploadAutomaticallyShortenLongNames");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to automatically rename the mail messages if they already exist.
        /// </summary>
        public bool UploadMailAutomaticallyRenameIfExists
        {
            get { return ConfigurationProvider.UploadMailAutomaticallyRenameIfExists; }
            set
            {
                ConfigurationProvider.UploadMailAutomaticallyRenameIfExists = value;
                NotifyPropertyChanged("UploadMailAutomaticallyRenameIfExists");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to mark the source mail messages as read.
        /// </summary>
        public bool UploadMailActionMarkAsRead
        {
            get { return ConfigurationProvider.UploadMailActionMarkAsRead; }
            set
            {
                ConfigurationProvider.UploadMailActionMarkAsRead = value;
                NotifyPropertyChanged("UploadMailActionMarkAsRead");
            }
        }
        private bool uploadMailActionCategorize;
        /// <summary>
        /// Gets or sets a value indicating to categorize the uploaded mail messages.
        /// </summary>
        public bool UploadMailActionCategorize
        {
            get { return uploadMailActionCategorize; }
            set
            {
                if (uploadMailActionCategorize != value)
                {
                    uploadMailActionCategorize = value;
                    NotifyPropertyChanged("UploadMailActionCategorize");

                    // Turning the option off clears the categories both locally and in
                    // configuration. Turning it on writes nothing, so configuration stays off
                    // until categories are picked.
                    if (!uploadMailActionCategorize)
                    {
                        UploadMailActionCategorizeCategories = string.Empty;

                        ConfigurationProvider.UploadMailActionCategorize = false;
                        ConfigurationProvider.UploadMailActionCategorizeCategories = string.Empty;
                    }
                }
            }
        }
        private string uploadMailActionCategorizeCategories;
        /// <summary>
        /// Gets or sets the categories to use when categorizing the uploaded mail messages.
        /// </summary>
        public string UploadMailActionCategorizeCategories
        {
            get { return uploadMailActionCategorizeCategories; }
            set
            {
                if (uploadMailActionCategorizeCategories != value)
                {
                    uploadMailActionCategorizeCategories = value;
                    NotifyPropertyChanged("UploadMailActionCategorizeCategories");
                    // Blank categories switch the stored flag off but leave the local checkbox and
                    // the stored categories text as they are.
                    if (string.IsNullOrWhiteSpace(uploadMailActionCategorizeCategories))
                    {
                        ConfigurationProvider.UploadMailActionCategorize = false;
                    }
                }
            }
        }
        private bool uploadMailActionMove;
        /// <summary>
        /// Gets or sets a value indicating whether to move the source mail messages to a specific mailbox folder.
        /// </summary>
        public bool UploadMailActionMove
        {
            get { return uploadMailActionMove; }
            set
            {
                if (uploadMailActionMove != value)
                {
                    uploadMailActionMove = value;
                    NotifyPropertyChanged("UploadMailActionMove");

                    // Turning the option off clears the destination locally and in configuration.
                    if (!UploadMailActionMove)
                    {
                        UploadMailActionMoveDestination = string.Empty;

                        ConfigurationProvider.UploadMailActionMove = false;
                        ConfigurationProvider.UploadMailActionMoveDestination = string.Empty;
                    }
                    // Runs on both on and off. Checking the box without a destination keeps the
                    // stored flag false, so the checkbox alone never enables moving.
                    if (string.IsNullOrWhiteSpace(uploadMailActionMoveDestination))
                    {
                        ConfigurationProvider.UploadMailActionMove = false;
                    }
                }
            }
        }
        private string uploadMailActionMoveDestination;
        /// <summary>
        /// Gets or sets the mail messages move destination mailbox folder.
        /// </summary>
        public string UploadMailActionMoveDestination
        {
            get { return uploadMailActionMoveDestination; }
            set
            {
                if (uploadMailActionMoveDestination != value)
                {
                    // Only local state changes here. Configuration receives the destination
                    // through the picker command or the clearing in UploadMailActionMove.
                    uploadMailActionMoveDestination = value;
                    NotifyPropertyChanged("UploadMailActionMoveDestination");
                }
            }
        }
        /// <summary>
        /// Gets the select upload mail action categorize categories command.
        /// </summary>
        public Command SelectUploadMailActionCategorizeCategoriesCommand { get; private set; }
        /// <summary>
        /// Gets the select upload mail action move destination command.
        /// </summary>
        public Command SelectUploadMailActionMoveDestinationCommand { get; private set; }
        #endregion
        #region Private methods
        private void SelectUploadMailActionCategorizeCategoriesCommandExecute()
        {
            try
            {
                // The picker starts from the stored categories, not the local copy.
                var categories = MapiUtility.Current.PickMailCategories(ConfigurationProvider.UploadMailActionCategorizeCategories);

                if (!string.IsNullOrWhiteSpace(categories))
                {
                    // Local values are set first. The flag setter then has nothing to clear
                    // because the categories are not blank, and both values are stored afterwards.
                    UploadMailActionCategorizeCategories = categories;
                    UploadMailActionCategorize = true;

                    ConfigurationProvider.UploadMailActionCategorizeCategories = categories;
                    ConfigurationProvider.UploadMailActionCategorize = true;
                }
                else if (!UploadMailActionCategorize)
                {
                    // A cancelled or empty pick clears the stored setting only while the option is
                    // off. With the option on, the previous categories are kept.
                    ConfigurationProvider.UploadMailActionCategorize = false;
                    ConfigurationProvider.UploadMailActionCategorizeCategories = categories;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }
        private void SelectUploadMailActionMoveDestinationCommandExecute()
        {
            try
            {
                var mailFolder = MapiUtility.Current.PickFolder();

                if (!string.IsNullOrWhiteSpace(mailFolder))
                {
                    // The destination is assigned before the flag so UploadMailActionMove sees a
                    // non-blank folder. The explicit write below stores the flag as true either
                    // way.
                    UploadMailActionMoveDestination = mailFolder;
                    UploadMailActionMove = true;

                    ConfigurationProvider.UploadMailActionMoveDestination = mailFolder;
                    ConfigurationProvider.UploadMailActionMove = true;
                }
                else if (!UploadMailActionMove)
                {
                    // A cancelled or empty pick clears the stored destination only while moving is
                    // off.
                    ConfigurationProvider.UploadMailActionMove = false;
                    ConfigurationProvider.UploadMailActionMoveDestination = mailFolder;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }
        #endregion
    }
}
