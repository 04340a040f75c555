/*
 * Applies the user's current UI language, and a configured splnu cookie, to web service traffic
 * through cookies and request headers. A single lazily created instance takes the localization
 * service and the configuration provider from the service locator. SetLanguageCookie first sets
 * splnu, then an lcid cookie; each is written both into the WinINet cookie store and into the
 * supplied CookieContainer. SetWebRequestLanguage adds an Accept-Language header. Configuration
 * flags switch each part on, and one static lock serializes instance creation and all three public
 * methods.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Utilities.MUI
{
    using System;
    using System.Net;
    using Infrastructure.Localization;
    using Infrastructure.Composition;
    using DALTETEC.GARSALIX.Infrastructure.Configuration;
    using DALTETEC.GARSALIX.SharePoint.Web.Utilities.MUI.Helpers;

    internal class LanguageSwitcher
    {
        /// <summary>
        /// Monitor locks are re-entrant, so SetLanguageCookie can call
        /// SetOffice365ClassicDesignCookie while already holding this lock.
        /// </summary>
        static object syncLock = new object();

        static LanguageSwitcher current;
        DALTETEC.GARSALIX.SharePoint.ConfigurationProvider configurationProvider;
        ILocalizationService localizationService;

        /// <summary>
        /// The instance is created on first access, so the service locator must resolve
        /// ILocalizationService and IConfigurationService by then. The lock stops two threads from
        /// creating separate instances.
        /// </summary>
        public static LanguageSwitcher Current
        {
            get
            {
                lock (syncLock)
                {
                    if (current == null)
                    {
                        current = new LanguageSwitcher();
                    }
                }

                return current;
            }
        }
        /// <summary>
        /// Private, so the only instance comes from Current. Services are fetched once here, while
        /// the configuration flags are read on every call.
        /// </summary>
        LanguageSwitcher()
        {
            this.localizationService = Infrastructure.Composition.ServiceLocator.Current.GetInstance<ILocalizationService>();
            this.configurationProvider = Infrastructure.Composition.ServiceLocator.Current.GetInstance<IConfigurationService>().GetConfigurationProvider<DALTETEC.GARSALIX.SharePoint.ConfigurationProvider>();
        }

        /// <summary>
        /// Builds an Accept-Language value: the two-letter language, then the full culture name.
        /// For example, en-US gives "en, en-US". de-AT gives "de, de-DE", because the name is
        /// swapped before the prefix is added.
        /// </summary>
        string GetPreferredLangugaeNames()
        {
            string preferredLanguage = this.localizationService.CurrentLocale.CultureInfo.Name;

            if (preferredLanguage == "de-AT")
                preferredLanguage = "de-DE";

            preferredLanguage = this.localizationService.CurrentLocale.CultureInfo.TwoLetterISOLanguageName + ", " + preferredLanguage;

            return preferredLanguage;
        }

        /// <summary>
        /// Returns the culture's LCID as a decimal string. For example, en-US (1033) gives "1033",
        /// and 0xC07 is replaced by 0x407, giving "1031".
        /// </summary>
        string GetPreferredLanguageLocaleIdentifier()
        {
            string preferredLanguage = string.Empty;

            int lcid = this.localizationService.CurrentLocale.CultureInfo.LCID;
            if (lcid == 0xC07) //non supported language
                lcid = 0x407; //use German (Germany) instead

            preferredLanguage = lcid.ToString();

            return preferredLanguage;
        }

        /// <summary>
        /// Always tries the splnu cookie first, even when the lcid part is switched off. Among the
        /// cookies returned for the service URL, the first unexpired one named lcid
        /// (case-insensitive) gets the new value. If none is found, a new cookie scoped to the
        /// contract's Host is added. Every exception is swallowed, so a failure leaves cookies
        /// partly set without notice.
        /// </summary>
        internal void SetLanguageCookie(IWebServiceContract webServiceContract, CookieContainer cookieContainer)
        {
            lock (syncLock)
            {
                try
                {
                    this.SetOffice365ClassicDesignCookie(webServiceContract, cookieContainer);

                    // The null check comes after the splnu call, which performs its own null
                    // check.
                    if (webServiceContract == null)
                        return;

                    if (!this.configurationProvider.WebUtilitiesMuiUseLanguageSwitcher) return;

                    Cookie cookieLcid = new Cookie("lcid", GetPreferredLanguageLocaleIdentifier()) { Domain = webServiceContract.Host };
                    
                    NativeMethods.InternetSetCookie(webServiceContract.ServiceUrl, cookieLcid.Name, cookieLcid.Value);

                    var cookies = cookieContainer.GetCookies(new Uri(webServiceContract.ServiceUrl, UriKind.RelativeOrAbsolute));
                    var lcidFounded = false;

                    for (int i = 0; i < cookies.Count; i++)
                    {
                        Cookie c = cookies[i];

                        if (c.Name != null && c.Name.Equals("lcid", System.StringComparison.InvariantCultureIgnoreCase)
                          && !c.Expired)
                        {
                            c.Value = cookieLcid.Value;
                            lcidFounded = true;
                            break;
                        }
                    }

                    if (!lcidFounded)
                        cookieContainer.Add(cookieLcid);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds the header only when the language switcher flag is on. Unlike the cookie methods,
        /// it catches no exceptions.
        /// </summary>
        internal void SetWebRequestLanguage(WebRequest webRequest)
        {
            lock (syncLock)
            {
                if (!this.configurationProvider.WebUtilitiesMuiUseLanguageSwitcher) return;

                webRequest.Headers.Add("Accept-Language", GetPreferredLangugaeNames());
            }
        }

        /// <summary>
        /// Same pattern as the lcid cookie, with the fixed value "0" under the name splnu, gated by
        /// the WebUtilitiesUseSplnu flag. It returns early on a null contract and swallows any
        /// exception.
        /// </summary>
        internal void SetOffice365ClassicDesignCookie(IWebServiceContract webServiceContract, CookieContainer cookieContainer)
        {
            lock (syncLock)
            {
                try
                {
                    if (webServiceContract == null)
                        return;

                    if (!this.configurationProvider.WebUtilitiesUseSplnu) return;

                    Cookie cookieSPLNU = new Cookie("splnu", "0") { Domain = webServiceContract.Host };

                    NativeMethods.InternetSetCookie(webServiceContract.ServiceUrl, cookieSPLNU.Name, cookieSPLNU.Value);

                    var cookies = cookieContainer.GetCookies(new Uri(webServiceContract.ServiceUrl, UriKind.RelativeOrAbsolute));
                    var splnuFounded = false;

                    for (int i = 0; i < cookies.Count; i++)
                    {
                        Cookie c = cookies[i];

                        if (c.Name != null && c.Name.Equals("splnu", System.StringComparison.InvariantCultureIgnoreCase)
                          && !c.Expired)
                        {
                            c.Value = cookieSPLNU.Value;
                            splnuFounded = true;
                            break;
                        }
                    }

                    if (!splnuFounded)
                        cookieContainer.Add(cookieSPLNU);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
