using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents a column (also known as a field) in a SharePoint list containing an all-day event.
    /// </summary>
    /// <see cref="http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.client.fieldallday.aspx"/>
    public class SPFieldAllDayEvent : SPField, ISPFieldAllDayEvent
    {
        /// <summary>
        /// Initializes a new SPFieldAllDayEvent instance.
        /// </summary>
        public SPFieldAllDayEvent() : base() { }

        /// <summary>
        /// Initializes a new SPFieldAllDayEvent instance.
        /// </summary>
        /// <param name="spList">A SPList or XmlList to represent as a SPList.</param>
        /// <param name="xmlField">The XmlNode of a given field to make as a SPField.</param>
        public SPFieldAllDayEvent(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            // The base constructor runs first, so this sets Type to AllDayEvent after the base has
            // read the field XML, and overrides any type the base derived from it.
            this.Type = SPFieldType.AllDayEvent;
        }
    }
}
