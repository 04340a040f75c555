/*
 * Plain settable container with six integers (Language, Locale, AdvanceHijri, CalendarType,
 * TimeZone, SortOrder) and two flags (Time24, Presence). It has no validation, and its defaults
 * are zero and false.
 */
namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    using System;

    public class SxRegionalSettings
    {
        #region Public Properties

        public int Language { get; set; }

        public int Locale { get; set; }

        public int AdvanceHijri { get; set; }

        public int CalendarType { get; set; }

        public bool Time24 { get; set; }

        public int TimeZone { get; set; }

        public int SortOrder { get; set; }

        public bool Presence { get; set; }
        #endregion
    }
}
