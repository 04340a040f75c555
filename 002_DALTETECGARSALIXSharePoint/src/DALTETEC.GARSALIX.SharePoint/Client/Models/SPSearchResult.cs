/*
 * Builds a search result from one Document element of a Search.asmx response, reading the
 * relevance attribute, the Title, Description and Date elements, the Action/LinkUrl element with
 * its size attribute, and the WorkId and IsDocument properties. A value that is missing or can't
 * be parsed leaves its property at the default: null strings, 0 for Rank and Size,
 * DateTime.MinValue for Write and false for IsDocument.
 */
using System;
using System.Globalization;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents a document found by a search.
    /// </summary>
    public class SPSearchResult : ISPSearchResult
    {
        public SPSearchResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSearchResult"/> class from a Document element of a
        /// Search.asmx response (urn:Microsoft.Search.Response.Document).
        /// </summary>
        /// <param name="xmlDocument">The Document element.</param>
        public SPSearchResult(XmlNode xmlDocument)
        {
            this.SetProperties(xmlDocument);
        }

        #region ISPSearchResult Members

        public string Title { get; set; }

        public string Description { get; set; }

        public string Path { get; set; }

        public int Rank { get; set; }

        public DateTime Write { get; set; }

        public int Size { get; set; }

        public string WorkId { get; set; }

        public bool IsDocument { get; set; }

        #endregion

        private void SetProperties(XmlNode xmlDocument)
        {
            // The relevance is parsed as an invariant integer: "850" gives a Rank of 850, while
            // "0.85" fails to parse and leaves the Rank at 0.
            XmlAttribute relevance = xmlDocument.Attributes["relevance"];
            int rank;
            if (relevance != null && int.TryParse(relevance.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out rank))
            {
                this.Rank = rank;
            }

            if (xmlDocument["Title"] != null)
            {
                this.Title = xmlDocument["Title"].InnerText;
            }

            if (xmlDocument["Description"] != null)
            {
                this.Description = xmlDocument["Description"].InnerText;
            }

            XmlNode action = xmlDocument["Action"];
            XmlNode linkUrl = action != null ? action["LinkUrl"] : null;
            if (linkUrl != null)
            {
                this.Path = linkUrl.InnerText;

                int size;
                // The size is read only when LinkUrl exists, so a document without an Action
                // element keeps a Size of 0 and a null Path.
                XmlAttribute sizeAttribute = linkUrl.Attributes["size"];
                if (sizeAttribute != null && int.TryParse(sizeAttribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out size))
                {
                    this.Size = size;
                }
            }

            DateTime write;
            // The date is parsed with the invariant culture, so its text does not depend on the
            // local culture.
            if (xmlDocument["Date"] != null && DateTime.TryParse(xmlDocument["Date"].InnerText, CultureInfo.InvariantCulture, DateTimeStyles.None, out write))
            {
                this.Write = write;
            }

            // Managed properties asked for in the query come as Properties/Property (Name, Type, Value).
            XmlNode properties = xmlDocument["Properties"];
            if (properties != null)
            {
                foreach (XmlNode property in properties.ChildNodes)
                {
                    if (property["Name"] == null || property["Value"] == null)
                    {
                        continue;
                    }

                    string value = property["Value"].InnerText;
                    // Names are compared in upper case, so "WorkId" and "workid" both match; other
                    // names are ignored, and a name that comes more than once takes its last
                    // value.
                    switch (property["Name"].InnerText.ToUpperInvariant())
                    {
                        case "WORKID":
                            this.WorkId = value;
                            break;
                        case "ISDOCUMENT":
                            // Only "True" in any case, or "1", gives true; "0", "yes" or an empty
                            // value gives false.
                            this.IsDocument = bool.TrueString.Equals(value, StringComparison.InvariantCultureIgnoreCase) || value == "1";
                            break;
                    }
                }
            }
        }
    }
}
