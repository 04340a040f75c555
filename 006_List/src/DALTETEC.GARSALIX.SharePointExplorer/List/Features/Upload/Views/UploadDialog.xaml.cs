/*
 * Code-behind for the upload dialog; it binds to its view model and keeps a hidden title string
 * sized to the longest possible dialog title. The constructor sets DataContext before
 * InitializeComponent and computes the hidden title after it. It also subscribes to locale changes
 * so the title is recomputed in the new language. A configuration flag decides whether the dialog
 * stretches to fill its host. On unload the dialog detaches its own Unloaded handler.
 */
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views
{
    using DALTETEC.GARSALIX.Infrastructure.Configuration;
    using DALTETEC.GARSALIX.Infrastructure.Controls;
    using DALTETEC.GARSALIX.Infrastructure.Localization;
    using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels;
    using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows;

    public partial class UploadDialog : WorkspaceDialog
    {
        #region Properties

        public UploadDialogViewModel ViewModel
        {
            get;
            private set;
        }

        public ILocalizationService LocalizationService
        {
            get;
            private set;
        }
        #endregion Properties

        #region Constructors

        public UploadDialog(UploadDialogViewModel viewModel, IConfigurationService configurationService, ILocalizationService localizationService)
        {
            // Init properties.
            this.ViewModel = viewModel;
            this.DataContext = this.ViewModel;

            // Init components.
            InitializeComponent();

            // Load hidden view title.
            EnsureHiddenViewTitle();

            // Register global events.
            this.LocalizationService = localizationService;
            // The localization service holds a reference to this dialog through this handler for
            // as long as the subscription exists.
            LocalizationService.OnLocaleChanged += new EventHandler(LocalizationService_OnLocaleChanged);
            this.Unloaded += new RoutedEventHandler(UploadDialog_Unloaded);

            // Get maximized state from configuration settings.
            var configurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();
            var showMaximizedForms = configurationProvider.ListFormsShowMaximized;
            // When the flag is false, the alignments set in markup are left as they are.
            if (showMaximizedForms)
            {
                this.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            }
        }
        #endregion Constructors

        #region Event Methods

        private void UploadDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so it runs at most once per subscription; the locale
            // subscription is not touched here.
            this.Unloaded -= new RoutedEventHandler(UploadDialog_Unloaded);
        }

        private void LocalizationService_OnLocaleChanged(object sender, System.EventArgs e)
        {
            // Resource strings change with the locale, so the longest title is chosen again.
            EnsureHiddenViewTitle();
        }
        #endregion Event Methods

        #region Methods

        /// <summary>
        /// Picks the longest of the listed title strings by character count, not by rendered width,
        /// and stores it with ten '9' characters appended in HiddenTitle. For example, strings of
        /// 12, 30 and 25 characters keep the 30-character one, giving a 40-character hidden title.
        /// </summary>
        private void EnsureHiddenViewTitle()
        {
            // Update ViewModel HiddenTitle, if not set.
            if (this.ViewModel != null)
            {
                // Compare rendered length of the following resource strings, and use the text with the biggest render width.
                var stringBuilder = new StringBuilder();
                var resourceNameList = new List<string>()
                {
                    "sharepointexplorer_list_feature_upload_dialog_title_loading_data",
                    "sharepointexplorer_list_feature_upload_dialog_title_verifying_data",
                    "sharepointexplorer_list_feature_upload_dialog_title_preparing_items_for_upload",
                    "sharepointexplorer_list_feature_upload_dialog_title_invalid_file_name",
                    "sharepointexplorer_list_feature_upload_dialog_title_invalid_file_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_invalid_folder_name",
                    "sharepointexplorer_list_feature_upload_dialog_title_invalid_folder_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_invalid_file_and_folder_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_long_file_name",
                    "sharepointexplorer_list_feature_upload_dialog_title_long_file_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_long_folder_name",
                    "sharepointexplorer_list_feature_upload_dialog_title_long_folder_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_long_file_and_folder_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_existing_folder_name",
                    "sharepointexplorer_list_feature_upload_dialog_title_existing_folder_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_existing_file_name",
                    "sharepointexplorer_list_feature_upload_dialog_title_existing_file_names",
                    "sharepointexplorer_list_feature_upload_dialog_title_cannot_rename"
                };

                // Find text with the biggest render width.
                foreach (string resourceName in resourceNameList)
                {
                    try
                    {
                        // TryFindResource returns null for a missing key, and as String gives null
                        // for a non-string resource; either way Length then throws and the empty
                        // catch skips that name.
                        var stringValue = this.TryFindResource(resourceName) as String;
                        // The strict comparison keeps the first of equally long strings.
                        if (stringValue.Length > stringBuilder.Length)
                        {
                            stringBuilder.Clear();
                            stringBuilder.Append(stringValue);
                        }
                    }
                    catch
                    {
                    }
                }

                // Update hidden title by appending 10 of the longest character to the hidden title.
                stringBuilder.Append('9', 10);
                // HiddenTitle is overwritten on every call, including each locale change.
                this.ViewModel.HiddenTitle = stringBuilder.ToString();
            }
        }
        #endregion Methods
    }
}
