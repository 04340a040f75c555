/*
 * Keeps the UI locale, picked from a list that holds only en-US. Run matches the configured
 * language name case-insensitively, falls back to the first locale, and sets it without raising an
 * event. LoadLocale also writes the name back to the configuration and raises OnLocaleChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using DALTETEC.GARSALIX.Infrastructure.Configuration;

namespace DALTETEC.GARSALIX.Infrastructure.Localization
{
    /// <summary>
    /// Loads the language named by the Infrastructure configuration (localization.language).
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IConfigurationService configurationService;
        /// <summary>
        /// This list has a single entry, so a configured "de-DE" finds no match and falls back to
        /// en-US; locales[0] is also the default before Run.
        /// </summary>
        private readonly List<Locale> locales = new List<Locale> { new Locale(new CultureInfo("en-US")) };

        public LocalizationService(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        public event EventHandler OnLocaleChanged;

        public Locale CurrentLocale { get; private set; }

        public IEnumerable<Locale> Locales
        {
            get { return locales; }
        }

        public IEnumerable<CultureInfo> UserLanguages
        {
            // Before Run, CurrentLocale is null, so this yields the first locale's culture.
            get { return new[] { (CurrentLocale ?? locales[0]).CultureInfo }; }
        }

        public void Run()
        {
            var language = configurationService.GetConfigurationProvider<ConfigurationProvider>().Language;
            var locale = locales.FirstOrDefault(l => string.Equals(l.CultureInfo.Name, language, StringComparison.OrdinalIgnoreCase)) ?? locales[0];
            SetCurrentLocale(locale);
        }

        public void LoadLocale(Locale locale)
        {
            configurationService.GetConfigurationProvider<ConfigurationProvider>().Language = locale.CultureInfo.Name;
            SetCurrentLocale(locale);

            // Copying the delegate first keeps a handler removed on another thread from leaving a
            // null to invoke.
            var handler = OnLocaleChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void SetCurrentLocale(Locale locale)
        {
            CurrentLocale = locale;
            // Sets the UI culture of the calling thread only.
            Thread.CurrentThread.CurrentUICulture = locale.CultureInfo;
        }
    }
}
