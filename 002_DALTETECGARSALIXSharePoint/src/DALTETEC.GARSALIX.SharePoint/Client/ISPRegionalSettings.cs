namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the regional settings of a web.
    /// </summary>
    public interface ISPRegionalSettings
    {
        /// <summary>
        /// Language, locale, calendar and time zone are kept as int codes, not as .NET culture
        /// objects.
        /// </summary>
        int Language { get; set; }

        int Locale { get; set; }

        int AdvanceHijri { get; set; }

        int CalendarType { get; set; }

        bool Time24 { get; set; }

        int TimeZone { get; set; }

        int SortOrder { get; set; }

        bool Presence { get; set; }
    }
}
