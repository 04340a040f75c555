/*
 * Chooses what the task pane shows: the landing page while it is unseen, otherwise the shell view,
 * each exposed through CurrentView for binding. The shell is resolved from the service locator
 * during construction. The four commands switch views, open the settings window or show the
 * support contact form through the injected services.
 */
using System;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Outlook.Settings;
using DALTETEC.GARSALIX.Outlook.Support;
using ServiceLocator = DALTETEC.GARSALIX.Infrastructure.Composition.ServiceLocator;

namespace DALTETEC.GARSALIX.Outlook.TaskPane.ViewModels
{    
    public class TaskPaneViewModel : ViewModel
    {
        #region Constructors

        public TaskPaneViewModel(ISettingsService settingsService, ISupportService supportService)
        {
            this.SettingsService = settingsService;
            this.SupportService = supportService;

            try
            {
                // A resolution failure is swallowed and leaves Shell null, so the shell command
                // and the startup choice below then do nothing.
                this.Shell = ServiceLocator.Current.GetInstance<ITaskPaneShell>();
            }
            catch{}

            this.ShowShellCommand = new Command(this.ShowShellCommandExecute);
            this.ShowLandingPageCommand = new Command(this.ShowLandingPageCommandExecute);
            this.ShowSettingsCommand = new Command(this.ShowSettingsCommandExecute);
            this.ContactSupportCommand = new Command(this.ContactSupportCommandExecute);

            //Show landing page first or shell if landing page was already seen
            if (this.LandingPage != null && !this.LandingPage.Seen)
            {
                this.ShowLandingPageCommand.Execute(null);
                return;
            }

            // Reached only when no unseen landing page was shown; with neither control available,
            // CurrentView stays null.
            if (this.Shell != null)
            {
                this.ShowShellCommand.Execute(null);
                return;
            }
        }

        #endregion

        #region Services

        private ISettingsService SettingsService { get; set; }

        private ISupportService SupportService { get; set; }

        #endregion

        #region Controls

        private ITaskPaneLandingPage LandingPage { get; set; }

        private ITaskPaneShell Shell { get; set; }

        #endregion

        #region Properties

        private object currentView;
        /// <summary>
        /// Holds whichever view object is shown, and raises change notification only when a
        /// different reference is assigned.
        /// </summary>
        public object CurrentView
        {
            get { return this.currentView; }
            set
            {
                if (this.currentView != value)
                {
                    this.currentView = value;
                    this.NotifyPropertyChanged("CurrentView");
                }
            }
        }
        
        #endregion

        #region Commands

        public Command ShowShellCommand { get; set; }

        public Command ShowLandingPageCommand { get; set; }

        public Command ShowSettingsCommand { get; set; }

        public Command ContactSupportCommand { get; private set; }

        #endregion

        #region Command executions

        /// <summary>
        /// Exceptions from the support service are not caught here, unlike in
        /// ShowSettingsCommandExecute.
        /// </summary>
        private void ContactSupportCommandExecute()
        {
            this.SupportService.ShowContactSupportForm();
        }

        private void ShowSettingsCommandExecute()
        {
            try
            {
                this.SettingsService.ShowSettingsWindow();
            }
            catch (Exception exception)
            {
                // A failure to open the settings window is logged rather than thrown, so the pane
                // keeps working.
                Infrastructure.Logging.Logger.Current.Log(exception);
            }
        }
        
        /// <summary>
        /// Both show commands check for a missing control before they read its View.
        /// </summary>
        private void ShowShellCommandExecute()
        {
            if (this.Shell != null)
            {                                                             
                this.ShowView(this.Shell.View);
            }
        }

        private void ShowLandingPageCommandExecute()
        {
            if (this.LandingPage != null)
            {                              
                this.ShowView(this.LandingPage.View);
            }
        }

        #endregion

        #region Supporting methods

        /// <summary>
        /// Null views are ignored, so a control without a view never blanks the current one.
        /// </summary>
        private void ShowView(object view)
        {
            if (view != null)
            {                                                             
                this.CurrentView = view;
            }
        }

        #endregion
    }
}
