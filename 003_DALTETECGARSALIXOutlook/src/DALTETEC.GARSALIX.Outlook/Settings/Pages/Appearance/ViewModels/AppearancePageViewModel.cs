/*
 * Backs the appearance settings page: it offers the themes and locales from the theme and
 * localization services and applies the user's choice at once. The constructor takes a snapshot of
 * the theme list, the current theme and the stored office-theme flag. It also builds one
 * LocaleViewModel per locale, with the current one preselected. The commands and the
 * TaskPaneUseOfficeTheme setter each apply the change through a service or the theme manager, then
 * write it to the shared ConfigurationProvider.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Localization;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Themes;
using DALTETEC.GARSALIX.Infrastructure.Office;
using DALTETEC.GARSALIX.Infrastructure;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance.ViewModels
{
    public class AppearancePageViewModel : ViewModel
    {
        private bool taskPaneUseOfficeTheme;

        public AppearancePageViewModel(IConfigurationService configurationService, IThemeService themeService, ILocalizationService localizationService)
        {
            this.ConfigurationService = configurationService;
            this.ThemeService = themeService;
            this.LocalizationService = localizationService;

            this.Themes = this.ThemeService.Themes;
            this.DefaultTheme = this.ThemeService.CurrentTheme;

            DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider configurationProvider = configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider>();
            // Assigned to the field rather than the property, so construction neither writes the
            // configuration nor suspends or resumes the theme manager.
            this.taskPaneUseOfficeTheme = configurationProvider.TaskPaneUseOfficeTheme;

            this.Locales = new ObservableCollection<LocaleViewModel>();
            foreach (Locale locale in this.LocalizationService.Locales)
            {
                var localeViewModel = new LocaleViewModel(locale);

                // The entry whose locale equals the service's current locale under == starts
                // selected, so the page opens on the active language.
                if (locale == this.LocalizationService.CurrentLocale)
                {
                    localeViewModel.IsSelected = true; 
                }

                this.Locales.Add(localeViewModel);
            }

            this.SelectThemeCommand = new Command(this.SelectThemeCommandExecute, this.SelectThemeCommandCanExecute);
            this.SelectLocaleCommand = new Command(this.SelectLocaleCommandExecute, this.SelectLocaleCommandCanExecute);
        }

        public IConfigurationService ConfigurationService
        {
            get;
            private set;
        }

        public IThemeService ThemeService
        {
            get;
            private set;
        }

        public ILocalizationService LocalizationService
        {
            get;
            private set;
        }

        public Theme DefaultTheme
        {
            get;
            private set;
        }

        public List<Theme> Themes
        {
            get;
            private set;
        }

        public bool TaskPaneUseOfficeTheme
        {
            get { return this.taskPaneUseOfficeTheme; }
            set
            {
                // Acts only on a real change, so assigning the same value neither rewrites the
                // configuration nor touches the theme manager.
                if (this.taskPaneUseOfficeTheme != value)
                {
                    this.taskPaneUseOfficeTheme = value;
                    
                    DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider configurationProvider = 
                        this.ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider>();
                    configurationProvider.TaskPaneUseOfficeTheme = this.taskPaneUseOfficeTheme;

                    // Suspend or resume office theme manager
                    try
                    {
                        // The theme manager is resolved through the service locator. Any failure
                        // here is swallowed, and the new value has already been stored in the
                        // configuration above.
                        var themeManager = ServiceLocator.Current.GetInstance<ThemeManager>();

                        // True resumes a suspended manager and false suspends a running one; the
                        // IsSuspended checks stop either call from being made on a manager already
                        // in that state.
                        if (this.taskPaneUseOfficeTheme)
                        {
                            if (themeManager.IsSuspended)
                            {
                                themeManager.Resume();
                            }
                        }
                        else if (!themeManager.IsSuspended)
                        {
                            themeManager.Suspend();
                        }
                    }
                    catch{}
                }
            }
        }

        public ObservableCollection<LocaleViewModel> Locales
        {
            get;
            private set;
        }
       
        public Command SelectThemeCommand { get; private set; }

        public Command SelectLocaleCommand { get; private set; }

        /// <summary>
        /// Always true, so the command never disables; unsuitable parameters are filtered in the
        /// execute method instead.
        /// </summary>
        private bool SelectThemeCommandCanExecute(object param)
        {
            return true;
        }

        private void SelectThemeCommandExecute(object param)
        {
            // Anything other than a Theme, including null, is ignored. Otherwise the theme is
            // loaded, recorded as DefaultTheme and persisted by its Name.
            Theme theme = param as Theme;
            if (theme != null)
            {
                this.ThemeService.LoadTheme(theme);
                this.DefaultTheme = theme;

                DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider configurationProvider = this.ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider>();
                configurationProvider.Theme = theme.Name;
            }
        }

        private bool SelectLocaleCommandCanExecute(object param)
        {
            return true;
        }

        private void SelectLocaleCommandExecute(object param)
        {
            // Parameters that are not a LocaleViewModel are ignored. The locale is loaded and
            // persisted as its culture name, for example "de-DE" for German (Germany).
            LocaleViewModel localeViewModel = param as LocaleViewModel;
            if (localeViewModel != null)
            {
                var locale = localeViewModel.Locale;
                this.LocalizationService.LoadLocale(locale);
                
                DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider configurationProvider = this.ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider>();
                configurationProvider.Language = locale.CultureInfo.Name;
            }
        }
    }
}
