/*
 * View model for the privacy settings page. The constructor copies three cleaning options from the
 * cleaner's ConfigurationProvider into local fields. Each setter stores a changed value, raises
 * change notification and writes the value back to that provider, so edits go straight into the
 * cleaner configuration. When the provider is not found, the options start as false and changes
 * stay in this view model only. A separate command launches the Windows credentials manager
 * through a hidden command shell.
 */
using DALTETEC.GARSALIX.Cleaner;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.ViewModels
{
    public class PrivacyPageViewModel : ViewModel
    {
        private bool cleanTemporaryFilesAtStartup;
        private bool cleanTemporaryFilesOnExit;
        private bool showProgressDialogWhileCleaning;

        public PrivacyPageViewModel(IConfigurationService configurationService)
        {
            this.ConfigurationService = configurationService;

            this.CleanerConfigurationProvider = configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Cleaner.ConfigurationProvider>();

            if (this.CleanerConfigurationProvider != null)
            {
                // Backing fields are set directly, so construction raises no notifications and
                // writes nothing back.
                this.cleanTemporaryFilesAtStartup = this.CleanerConfigurationProvider.CleanAtStartup;
                this.cleanTemporaryFilesOnExit = this.CleanerConfigurationProvider.CleanOnExit;
                this.showProgressDialogWhileCleaning = this.CleanerConfigurationProvider.ShowProgressDialogWhileCleaning;
            }

            this.OpenCredentialsManagerCommand = new Command(OpenCredentialsManagerCommandExecute, OpenCredentialsManagerCommandCanExecute);
        }

        public IConfigurationService ConfigurationService
        {
            get;
            private set;
        }

        public DALTETEC.GARSALIX.Cleaner.ConfigurationProvider CleanerConfigurationProvider
        {
            get;
            private set;
        }

        public Command OpenCredentialsManagerCommand
        {
            get;
            private set;
        }

        public bool CleanTemporaryFilesAtStartup
        {
            get
            {
                return this.cleanTemporaryFilesAtStartup;
            }
            set
            {
                // An equal value skips both notification and write-back. Otherwise the view is
                // notified before the provider is updated; the other two setters follow the same
                // order.
                if (this.cleanTemporaryFilesAtStartup != value)
                {
                    this.cleanTemporaryFilesAtStartup = value;
                    NotifyPropertyChanged("CleanTemporaryFilesAtStartup");
                    OnCleanTemporaryFilesAtStartupChanged(value);
                }
            }
        }

        public bool CleanTemporaryFilesOnExit
        {
            get
            {
                return this.cleanTemporaryFilesOnExit;
            }
            set
            {
                if (this.cleanTemporaryFilesOnExit != value)
                {
                    this.cleanTemporaryFilesOnExit = value;
                    NotifyPropertyChanged("CleanTemporaryFilesOnExit");
                    OnCleanTemporaryFilesOnExitChanged(value);
                }
            }
        }

        public bool ShowProgressDialogWhileCleaning
        {
            get
            {
                return this.showProgressDialogWhileCleaning;
            }
            set
            {
                if (this.showProgressDialogWhileCleaning != value)
                {
                    this.showProgressDialogWhileCleaning = value;
                    NotifyPropertyChanged("ShowProgressDialogWhileCleaning");
                    OnShowProgressDialogWhileCleaningChanged(value);
                }
            }
        }

        /// <summary>
        /// Each of these three handlers copies one option to the cleaner provider and does nothing
        /// when the provider is null.
        /// </summary>
        private void OnCleanTemporaryFilesAtStartupChanged(bool newValue)
        {
            if (this.CleanerConfigurationProvider != null)
            {
                this.CleanerConfigurationProvider.CleanAtStartup = newValue;
            }
        }

        private void OnCleanTemporaryFilesOnExitChanged(bool newValue)
        {
            if (this.CleanerConfigurationProvider != null)
            {
                this.CleanerConfigurationProvider.CleanOnExit = newValue;
            }
        }

        private void OnShowProgressDialogWhileCleaningChanged(bool newValue)
        {
            if (this.CleanerConfigurationProvider != null)
            {
                this.CleanerConfigurationProvider.ShowProgressDialogWhileCleaning = newValue;
            }
        }

        private bool OpenCredentialsManagerCommandCanExecute(object param)
        {
            return true;
        }

        private void OpenCredentialsManagerCommandExecute(object param)
        {
            try
            {
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                // /C makes cmd exit once the control command has run; the Hidden style applies to
                // the cmd console window.
                System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo("cmd", "/C control /keymgr.dll");
                procStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                proc.StartInfo = procStartInfo;
                // Nothing waits for the started process, and the catch discards any launch error.
                proc.Start();
            }
            catch
            {
            }
        }
    }
}
