/*
 * Opens the settings window and keeps a single instance. An already open SettingsWorkspace is
 * looked up among the application's windows and reused. A new one is resolved from the service
 * locator only when none is open.
 */
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Outlook.Settings.Views;

namespace DALTETEC.GARSALIX.Outlook.Settings.Services
{
    /// <summary>
    /// Provides a user settings service.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsService" /> class.
        /// </summary>
        public SettingsService()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the settings window.
        /// </summary>
        public void ShowSettingsWindow()
        {
            // Reusing the open window stops a second settings window from appearing on repeated
            // requests.
            SettingsWorkspace workspace = this.GetExistingWorkspace();

            if (workspace == null)
            {
                workspace = ServiceLocator.Current.GetInstance<SettingsWorkspace>();
            }

            WindowManager.AttachToLastActiveHostAndShow(workspace, true, true);
        }

        private SettingsWorkspace GetExistingWorkspace()
        {
            SettingsWorkspace workspace = null;

            // This scans the open windows and takes the first SettingsWorkspace found. It returns
            // null when there is none.
            foreach (object window in Application.Current.Windows)
            {
                if (window is SettingsWorkspace)
                {
                    workspace = (SettingsWorkspace)window;

                    break;
                }
            }

            return workspace;
        }

        #endregion
    }
}
