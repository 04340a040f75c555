/*
 * Describes a list's date-and-time column and turns its raw values into text for display, grouping
 * and filtering. The XML-based constructor reads the column's Format attribute to choose between
 * date-only and date-and-time output, and builds a culture from the list's regional locale. Every
 * formatting override hands that culture to SPUtility.FormatDate. Grouping and filter display
 * always force the date-only form. The filter value is an ISO 8601 string cut back to midnight.
 */
using System;
using System.Globalization;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models {
    public class SPFieldDateTime : SPField, ISPFieldDateTime {

        /// <summary>
        /// Leaves DisplayFormat at its default and cultureInfo null; only the XML constructor sets
        /// the culture that the formatting overrides pass on.
        /// </summary>
        public SPFieldDateTime() {
        }

        public SPFieldDateTime(ISPList spList, XmlNode xmlField) : base(spList, xmlField) {
            base.Type = SPFieldType.DateTime;

            XmlAttributeCollection xmlAttributes = xmlField.Attributes;

            // Date-and-time is the default, so a missing, null or unrecognised Format attribute
            // keeps the full form; only "DateOnly", in any letter case, switches it.
            this.DisplayFormat = SPFieldDateTimeFormatType.DateTime;
            if ((xmlAttributes["Format"] != null) &&
                    (xmlAttributes["Format"].Value != null) && xmlAttributes["Format"].Value.Equals("DateOnly", StringComparison.InvariantCultureIgnoreCase)) {
                this.DisplayFormat = SPFieldDateTimeFormatType.DateOnly;
            }

            // Built once per column from the owning list's locale, so each formatted value follows
            // the list's regional settings rather than the current thread culture.
            cultureInfo = new CultureInfo(spList.RegionalSettings.Locale);

        }

        #region ISPField Members

        /// <summary>
        /// Only this override honours DisplayFormat; the grouping and filter-display overrides
        /// below always pass true for date-only.
        /// </summary>
        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            object displayValue =
                SPUtility.FormatDate(rawValue, this.cultureInfo, (this.DisplayFormat == SPFieldDateTimeFormatType.DateOnly));

            return displayValue;
        }

        #endregion

        #region ISPGroupedField Members

        /// <summary>
        /// Forcing date-only makes items from the same day but at different times share one group
        /// key.
        /// </summary>
        public override object GetGroupValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            return
                SPUtility.FormatDate(rawValue, this.cultureInfo, true);
        }

        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            return
                SPUtility.FormatDate(rawValue, this.cultureInfo, true);
        }

        #endregion

        #region SPFilteredField Members

        /// <summary>
        /// Turns a raw ISO 8601 value into the same day at midnight, so a filter matches by day,
        /// not by exact time.
        /// </summary>
        public override object GetFilterValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            object filterValue =
                null;

            if (rawValue != null) {
                DateTime dt =
                    SPUtility.CreateDateTimeFromISO8601DateTimeString(
                        rawValue.ToString());
                // Copies only year, month and day, so 14:30:00 on some day becomes 00:00:00 on
                // that day. The new DateTime has Kind Unspecified, whatever the parsed value's
                // Kind was.
                DateTime dtFilter =
                    new DateTime(
                        dt.Year,
                        dt.Month,
                        dt.Day,
                        0, 0, 0
                        );
                filterValue =
                    SPUtility.CreateISO8601DateTimeFromSystemDateTime(
                       dtFilter
                    );
            }
            else {
                // A null raw value gives an empty string, not null.
                return string.Empty;
            }


            return filterValue;
        }

        public override object GetFilterDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {
            return
                SPUtility.FormatDate(rawValue, this.cultureInfo, true);
        }

        #endregion

        #region SPFieldDateTime Members

        public SPFieldDateTimeFormatType DisplayFormat { get; set; }

        #endregion

        #region Member Variables

        /// <summary>
        /// Set only by the XML constructor; shared by every formatting override.
        /// </summary>
        private CultureInfo cultureInfo;

        #endregion

    }

}
