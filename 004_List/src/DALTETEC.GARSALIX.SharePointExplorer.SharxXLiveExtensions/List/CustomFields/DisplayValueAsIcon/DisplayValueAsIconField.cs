/*
 * Custom field that shows a cell value as an icon downloaded from the site. The constructor reads
 * the lists of icon URLs, operators, values and tooltips from the Values property inside the
 * field's Customization XML. GetDisplayValue splits the raw value on ";#", takes the first part
 * found in IconUrlList and resolves it against the service URL. It then returns the image
 * resource, taken from the view's resource cache or downloaded and cached.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;

using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon
{
    public class DisplayValueAsIconField : CustomFieldBase
    {
        /// <summary>
        /// Separator between the parts of a raw value, e.g. "12;#/_layouts/a.png" splits into "12"
        /// and "/_layouts/a.png".
        /// </summary>
        internal readonly string[] VALUE_SEPARATOR = new string[] { ";#" };

        public DisplayValueAsIconField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            // Fixes TypeName to the DisplayValueAsIcon constant, even when the field was created
            // for "DueDateIconDisplay2013".
            TypeName = CustomFieldTypeNames.DisplayValueAsIconField;

            // parse properties of xml field
            ParseXmlFieldProperties(xmlField);

        }

        /// <summary>
        /// Looks for a Property under Customization/ArrayOfProperty whose first child's text is
        /// "Values", ignoring case. The second child holds XML text. If no such Property exists,
        /// the four lists stay null.
        /// </summary>
        private void ParseXmlFieldProperties(XmlNode xmlField)
        {
            XmlNode xmlValues = null;

            // initialize namespace manager
            XmlNamespaceManager manager = new XmlNamespaceManager(xmlField.OwnerDocument.NameTable);
            manager.AddNamespace("ns", xmlField.NamespaceURI);

            // read customization:ArrayOfProperty:Property field
            XmlNode nodeCustomization = xmlField["Customization"];
            if (nodeCustomization != null)
            {
                // Both lookups return null when the child element is absent, and each is checked
                // before use.
                XmlNode nodeArrayOfProperty = nodeCustomization["ArrayOfProperty"];
                if (nodeArrayOfProperty != null)
                {
                    foreach (XmlNode node in nodeArrayOfProperty.ChildNodes)
                    {
                        // A Property needs at least a name child and a value child; shorter ones
                        // are skipped.
                        if (node.ChildNodes.Count > 1)
                        {
                            if (node.ChildNodes[0].InnerText.Equals("Values", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                xmlValues = node.ChildNodes[1];
                                // Only the first matching Values property is used.
                                break;
                            }
                        }
                    }
                }
            }
            
            // parse values etc.
            if (xmlValues!=null)
            {
                XmlDocument doc = new XmlDocument();
                // The value node's inner text is itself an XML document, so it is parsed
                // separately. Malformed text throws XmlException out of the constructor.
                doc.LoadXml(xmlValues.InnerText);

                // iconurillist
                IconUrlList = ConvertXmlNodeToList(doc.SelectSingleNode("//IconUrlList"));

                // operatorlist
                OperatorList = ConvertXmlNodeToList(doc.SelectSingleNode("//OperatorsList"));

                // valueslist
                ValuesList = ConvertXmlNodeToList(doc.SelectSingleNode("//ValuesList"));

                // tooltiplist
                TooltipList = ConvertXmlNodeToList(doc.SelectSingleNode("//TooltipList"));
            }

        }

        /// <summary>
        /// Returns the inner text of each child node in order. For a missing node it returns an
        /// empty list, never null.
        /// </summary>
        private List<string> ConvertXmlNodeToList(XmlNode xmlList)
        {
            List<string> list = new List<string>();
            if (xmlList!=null)
            {
                foreach (XmlNode node in xmlList.ChildNodes)
                {
                    list.Add(node.InnerText);
                }
            }
            return list;
        }

        /// <summary>
        /// Searched with List.Contains, a case-sensitive exact match, in GetDisplayValue.
        /// </summary>
        public List<string> IconUrlList { get; set; }

        public List<string> OperatorList { get; set; }

        public List<string> ValuesList { get; set; }

        public List<string> TooltipList { get; set; }

        /// <summary>
        /// Gets the display value.
        /// </summary>
        /// <param name="spList">The sp list.</param>
        /// <param name="spView">The sp view.</param>
        /// <param name="spItem">The sp item.</param>
        /// <param name="rawValue">The raw value.</param>
        /// <returns></returns>
        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            // initialize result
            object result = null;

            // A null raw value returns null without touching the list or view.
            if (rawValue != null)
            {
                string value = rawValue.ToString();
                string[] fields = value.Split(VALUE_SEPARATOR, System.StringSplitOptions.RemoveEmptyEntries);
                string url = string.Empty;

                foreach (string field in fields)
                {
                    // The first part, in raw-value order, that appears in IconUrlList becomes the
                    // URL; parts not listed are ignored.
                    if (IconUrlList != null && IconUrlList.Contains(field))
                    {
                        url = field;
                        break;
                    }
                } 

                if (!string.IsNullOrWhiteSpace(url))
                {
                    // Leading slashes are removed so the path resolves under the service URL
                    // rather than at the host root.
                    while (!string.IsNullOrWhiteSpace(url) && url.StartsWith("/"))
                    {
                        url = url.Remove(0, 1);
                    }

                    // prepare full url
                    string serviceUrl = spList.NavigationModel.WebServiceContract.ServiceUrl;
                    if (!serviceUrl.EndsWith("/"))
                    {
                        serviceUrl += "/";
                    }

                    System.Uri baseUri = new System.Uri(serviceUrl);
                    System.Uri fullUri = new System.Uri(baseUri, url, true);
                    string fullUrl = fullUri.ToString();

                    // download logo
                    ISPResourceProvider resourceProvider = spView.ResourceProvider;
                    // The cache is keyed by the full URL, so each icon is downloaded at most once
                    // while its entry stays in the cache.
                    ISPResource resource = resourceProvider.Cache.Get(fullUrl, null) as ISPResource;
                    if (resource == null)
                    {
                        resource = resourceProvider.DownloadFile(fullUrl);
                        resourceProvider.Cache.Add(fullUrl, resource, null, null);

                    }

                    // The result is the resource itself, or null when no part matched IconUrlList.
                    result = resource;
                }
                
             
            }

            // return result
            return result;
        }
    }
}
