/*
 * Holds the options for a SharePoint list query and writes them as a QueryOptions XML element. The
 * constructor sets the defaults; ToXml emits DateInUtc, Folder, IncludeMandatoryColumns and
 * MeetingInstanceID every time, and ExpandRecurrence, Paging and ViewAttributes only when set.
 */
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPQueryOptions : ISPQueryOptions
    {
        public SPQueryOptions()
        {
            this.DateInUtc = false;
            this.Folder = string.Empty;
            this.Paging = string.Empty;
            this.IncludeMandatoryColumns = true;
            // -1 is written out as is when the caller does not change it.
            this.MeetingInstanceID = -1;
            this.ViewAttributes = new Dictionary<string, string>();
        }

        public bool DateInUtc { get; set; }
        public string Folder { get; set; }
        public string Paging { get; set; }
        public bool IncludeMandatoryColumns { get; set; }
        public int MeetingInstanceID { get; set; }
        public bool ExpandRecurrence { get; set; }

        public Dictionary<string, string> ViewAttributes { get; set; }

        /// <summary>
        /// The document only acts as a node factory; the returned element is not attached to it, so
        /// the caller has to append it.
        /// </summary>
        public XmlNode ToXml(XmlDocument xmlDocument)
        {
            XmlNode queryOptions = xmlDocument.CreateElement("QueryOptions");

            XmlNode dateInUtc = xmlDocument.CreateElement("DateInUtc");
            // bool.ToString writes "True" or "False", whereas ExpandRecurrence below writes the
            // literal "TRUE".
            dateInUtc.InnerText = this.DateInUtc.ToString();
            queryOptions.AppendChild(dateInUtc);

            if (this.ExpandRecurrence)
            {
                XmlNode expandRecurrence = xmlDocument.CreateElement("ExpandRecurrence");
                expandRecurrence.InnerText = "TRUE";
                queryOptions.AppendChild(expandRecurrence);
            }

            XmlNode folder = xmlDocument.CreateElement("Folder");
            folder.InnerText = this.Folder;
            queryOptions.AppendChild(folder);

            // A blank paging token omits the Paging element entirely; otherwise the token goes
            // into its ListItemCollectionPositionNext attribute.
            if (!string.IsNullOrWhiteSpace(this.Paging))
            {
                XmlNode paging = xmlDocument.CreateElement("Paging");
                queryOptions.AppendChild(paging);

                XmlAttribute nextPagingInfo = xmlDocument.CreateAttribute("ListItemCollectionPositionNext");
                nextPagingInfo.InnerText = this.Paging;
                paging.Attributes.Append(nextPagingInfo);
            }

            XmlNode includeMandatoryColumns = xmlDocument.CreateElement("IncludeMandatoryColumns");
            includeMandatoryColumns.InnerText = this.IncludeMandatoryColumns.ToString();
            queryOptions.AppendChild(includeMandatoryColumns);

            XmlNode meetingInstanceId = xmlDocument.CreateElement("MeetingInstanceID");
            meetingInstanceId.InnerText = this.MeetingInstanceID.ToString();
            queryOptions.AppendChild(meetingInstanceId);

            // Provide view attributes.
            if (this.ViewAttributes.Count > 0)
            {
                // ViewAttributes must not be null. Each key becomes an attribute name, so it has
                // to be a valid XML name; for example {"Scope":"Recursive"} gives <ViewAttributes
                // Scope="Recursive" />.
                XmlNode viewAttrs = xmlDocument.CreateElement("ViewAttributes");
                queryOptions.AppendChild(viewAttrs);
                foreach (string _key in this.ViewAttributes.Keys)
                {
                    XmlAttribute viewAttr = xmlDocument.CreateAttribute(_key);
                    viewAttr.Value = this.ViewAttributes[_key];
                    viewAttrs.Attributes.Append(viewAttr);
                }
            }

            return queryOptions;
        }
    }
}
