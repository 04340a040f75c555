/*
 * Builds an Accept-Language header value from an ordered list of cultures and adds it to a
 * WebRequest. Each culture contributes its full name and its two-letter language code. Each
 * carries a quality weight that drops by 0.1 per entry. After the first culture, the weight only
 * drops while it is above 0.2.
 */
namespace DALTETEC.GARSALIX.SharePoint.Net.Globalization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    public class LocalizationManager
    {
        private object syncLock = new object();

        public LocalizationManager()
        {
        }

        /// <summary>
        /// For en-US then de-DE the result is "en-US;q=1,en;q=0.9,de-DE;q=0.8,de;q=0.7". Null or
        /// empty input yields null. Repeated language codes are not merged.
        /// </summary>
        public string CreateAcceptLanguageHeaderValue(IEnumerable<System.Globalization.CultureInfo> userLanguages)
        {
            string headerValue = null;

            if ((userLanguages != null) && (userLanguages.Count() > 0))
            {
                string langSpec = string.Empty;
                double q = 1.0;

                foreach (System.Globalization.CultureInfo ci in userLanguages)
                {
                    // The first culture is recognized by the still-empty string, and it always
                    // gets q=1.
                    if (string.IsNullOrWhiteSpace(langSpec))
                    {
                        q = 1;

                        langSpec = string.Format("{0};q=1", ci.Name);
                        q -= 0.1;

                        // Invariant formatting keeps the decimal separator a dot, giving "0.9"
                        // rather than "0,9" under German settings.
                        langSpec = string.Format("{0},{1};q={2}", langSpec, ci.TwoLetterISOLanguageName, q.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
                        q -= 0.1;
                    }
                    else
                    {
                        langSpec = string.Format("{0},{1};q={2}", langSpec, ci.Name, q.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
                        if (q > 0.2)
                        {
                            q -= 0.1;
                        }

                        langSpec = string.Format("{0},{1};q={2}", langSpec, ci.TwoLetterISOLanguageName, q.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
                        if (q > 0.2)
                        {
                            q -= 0.1;
                        }
                    }
                }

                headerValue = langSpec;
            }

            return headerValue;
        }

        /// <summary>
        /// Does nothing for a null request or a null or empty list. It also skips the header when
        /// the built value is blank.
        /// </summary>
        public void SetAcceptLanguageHeader(WebRequest webRequest, IEnumerable<System.Globalization.CultureInfo> userLanguages)
        {
            if ((webRequest != null) && (userLanguages != null) && (userLanguages.Count() > 0))
            {
                string headerValue = CreateAcceptLanguageHeaderValue(userLanguages);
                if (!string.IsNullOrWhiteSpace(headerValue))
                {
                    webRequest.Headers.Add("Accept-Language", headerValue);
                }
            }
        }
    }
}
