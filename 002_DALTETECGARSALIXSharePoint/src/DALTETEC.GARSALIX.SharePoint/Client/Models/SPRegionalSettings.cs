/*
 * Holds a list's regional settings (language, locale, calendar, 24-hour time, time zone, sort
 * order and presence). They are filled either from a RegionalSettings XML element or by copying an
 * SxRegionalSettings object, and SPFieldBoolean reads Locale from them.
 */
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPRegionalSettings : ISPRegionalSettings
    {
        /// <summary>
        /// Leaves every setting at its default of zero or false.
        /// </summary>
        public SPRegionalSettings() { }

        public SPRegionalSettings(XmlNode xmlRegionalSettings)
        {
            this.SetProperties(xmlRegionalSettings);
        }

        public SPRegionalSettings(DALTETEC.GARSALIX.SharePoint.Sx.SxRegionalSettings sxRegionalSettings)
        {
            this.SetProperties(sxRegionalSettings);
        }

        public int Language { get; set; }

        public int Locale { get; set; }

        public int AdvanceHijri { get; set; }

        public int CalendarType { get; set; }

        public bool Time24 { get; set; }

        public int TimeZone { get; set; }

        public int SortOrder { get; set; }

        public bool Presence { get; set; }

        /// <summary>
        /// Each setting is the text of the first child node of the element with that name. A
        /// missing or empty element throws, and int.Parse and bool.Parse throw on text they cannot
        /// read. bool.Parse accepts "True" or "False" in any case, not "1".
        /// </summary>
        private void SetProperties(XmlNode xmlRegionalSettings)
        {
            this.Language = int.Parse(xmlRegionalSettings["Language"].ChildNodes[0].Value);
            this.Locale = int.Parse(xmlRegionalSettings["Locale"].ChildNodes[0].Value);
            this.AdvanceHijri = int.Parse(xmlRegionalSettings["AdvanceHijri"].ChildNodes[0].Value);
            this.CalendarType = int.Parse(xmlRegionalSettings["CalendarType"].ChildNodes[0].Value);
            this.Time24 = bool.Parse(xmlRegionalSettings["Time24"].ChildNodes[0].Value);
            this.TimeZone = int.Parse(xmlRegionalSettings["TimeZone"].ChildNodes[0].Value);
            this.SortOrder = int.Parse(xmlRegionalSettings["SortOrder"].ChildNodes[0].Value);
            this.Presence = bool.Parse(xmlRegionalSettings["Presence"].ChildNodes[0].Value);
        }

        /// <summary>
        /// A straight copy of every value; a null argument throws NullReferenceException.
        /// </summary>
        private void SetProperties(DALTETEC.GARSALIX.SharePoint.Sx.SxRegionalSettings sxRegionalSettings)
        {
            this.Language = sxRegionalSettings.Language;
            this.Locale = sxRegionalSettings.Locale;
            this.AdvanceHijri = sxRegionalSettings.AdvanceHijri;
            this.CalendarType = sxRegionalSettings.CalendarType;
            this.Time24 = sxRegionalSettings.Time24;
            this.TimeZone = sxRegionalSettings.TimeZone;
            this.SortOrder = sxRegionalSettings.SortOrder;
            this.Presence = sxRegionalSettings.Presence;
        }
    }
}
