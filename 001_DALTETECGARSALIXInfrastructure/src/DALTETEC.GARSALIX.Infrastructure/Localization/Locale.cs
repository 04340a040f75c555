using System.Globalization;

namespace DALTETEC.GARSALIX.Infrastructure.Localization
{
    /// <summary>
    /// A language the user interface can be shown in.
    /// </summary>
    public class Locale
    {
        public Locale(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        public CultureInfo CultureInfo { get; private set; }

        /// <summary>
        /// Gets the name of the locale (language-region, e.g. "de-DE"), as used in an Accept-Language header.
        /// </summary>
        public string GetLocaleName()
        {
            return CultureInfo.Name;
        }
    }
}
