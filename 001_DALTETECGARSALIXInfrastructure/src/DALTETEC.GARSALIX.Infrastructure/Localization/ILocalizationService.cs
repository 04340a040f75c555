/*
 * Exposes the available locales, the current locale and the user's languages, with Run to start
 * the service and LoadLocale to change the locale, which is announced through OnLocaleChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DALTETEC.GARSALIX.Infrastructure.Localization
{
    /// <summary>
    /// Picks the language of the user interface.
    /// </summary>
    public interface ILocalizationService
    {
        event EventHandler OnLocaleChanged;

        Locale CurrentLocale { get; }

        IEnumerable<Locale> Locales { get; }

        IEnumerable<CultureInfo> UserLanguages { get; }

        void Run();

        void LoadLocale(Locale locale);
    }
}
