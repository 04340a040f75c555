/*
 * Reads icon settings from a field's schema and turns a list value into an icon image resource.
 * The constructor parses the field XML once: it finds the property named Values under
 * Customization, loads that property's text as a second XML document and fills the four string
 * lists from it. GetDisplayValue splits the raw value on ";#", takes the first segment found in
 * IconUrlList, resolves it against the service URL and returns the image from the view's resource
 * cache, downloading and caching it on a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon2013 {
    public class DisplayValueAsIcon2013Field : CustomFieldBase {
        /// <summary>
        /// Used with RemoveEmptyEntries, so ";#a.png;#" splits to just "a.png".
        /// </summary>
        internal readonly string[] VALUE_SEPARATOR = new string[] { ";#" };

        #region public Properties

        /// <summary>
        /// All four lists stay null when the schema has no Values property, and are empty rather
        /// than null when Values exists but lacks the matching element.
        /// </summary>
        public List<string> IconUrlList { get; set; }
        public List<string> OperatorList { get; set; }
        public List<string> ValuesList { get; set; }
        public List<string> TooltipList { get; set; }

        #endregion

        public DisplayValueAsIcon2013Field(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField) {

            this.TypeName = CustomFieldTypeNames.DisplayValueAsIcon2013Field;
            ParseXmlFieldProperties(xmlField);
        }

        private void ParseXmlFieldProperties(XmlNode xmlField) {

            XmlNode valuesNode = null;


            // Retrieve the namespace manager for the document
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlField.OwnerDocument.NameTable);
            // XPath needs a prefix to match elements in the field's namespace, so "ns" is bound to
            // it.
            nsmgr.AddNamespace("ns", xmlField.NamespaceURI);

            var customization = xmlField.SelectSingleNode(@".//ns:Customization", nsmgr);

            if (customization != null) {

                var property = customization.SelectSingleNode(@".//ns:ArrayOfProperty", nsmgr);

                if (property != null) {

                    // When more than one property is named Values, the last one wins.
                    foreach (XmlNode item in property.ChildNodes) {
                        // the second child node should be a value node
                        if (item.ChildNodes.Count > 1 && item.ChildNodes[0].InnerText.Equals("Values", StringComparison.InvariantCultureIgnoreCase)) {
                            valuesNode = item.ChildNodes[1];
                        }
                    }
                }
            }

            if (valuesNode != null) {

                var valuesDocument = new XmlDocument();
                // With no resolver, external references such as DTDs in the embedded text are not
                // fetched.
                valuesDocument.XmlResolver = null;
                // The property value is itself XML text, so it is parsed as its own document;
                // malformed text throws out of the constructor.
                valuesDocument.LoadXml(valuesNode.InnerText);

                // These paths have no prefix, so they only match elements without a namespace in
                // the embedded document.
                IconUrlList = ConvertXmlNodeToList(valuesDocument.SelectSingleNode(@"//IconUrlList"));
                OperatorList = ConvertXmlNodeToList(valuesDocument.SelectSingleNode(@"//OperatorsList"));
                ValuesList = ConvertXmlNodeToList(valuesDocument.SelectSingleNode(@"//ValuesList"));
                TooltipList = ConvertXmlNodeToList(valuesDocument.SelectSingleNode(@"//TooltipList"));
            }
        }

        private List<string> ConvertXmlNodeToList(XmlNode xmlList) {

            List<string> result = new List<string>();

            if (xmlList != null) {

                foreach (XmlNode item in xmlList.ChildNodes) {

                    result.Add(item.InnerText);
                }
            }

            return result;
        }

        /// <summary>
        /// Defines what to return as display value.
        /// </summary>
        /// <param name="spList">The list provides the field.</param>
        /// <param name="spView">The view provides the field.</param>
        /// <param name="spItem">The item that provides the field value.</param>
        /// <param name="rawValue">The raw value to get from.</param>
        /// <returns>The display value.</returns>
        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue) {

            ISPResource result = null;

            if (rawValue != null) {

                var value = rawValue.ToString();
                var values = value.Split(VALUE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);

                var iconUrl = string.Empty;

                foreach (var val in values) {

                    // Segments are tested in order and compared case-sensitively with the
                    // configured URLs.
                    if (IconUrlList != null && IconUrlList.Contains(val)) {
                        iconUrl = val;
                        break;
                    }
                }

                if (!string.IsNullOrWhiteSpace(iconUrl)) {

                    while (!string.IsNullOrWhiteSpace(iconUrl) && iconUrl.StartsWith("/"))
                        iconUrl = iconUrl.Remove(0,1);
                        
                    var imageUri = new Uri(new Uri(spList.NavigationModel.WebServiceContract.ServiceUrl), iconUrl).ToString();

                    var resourceProvider = spView.ResourceProvider;

                    // The full image URI is the cache key, so a cached icon is reused instead of
                    // downloaded again.
                    result = resourceProvider.Cache.Get(imageUri, null) as ISPResource;

                    if (result == null) {
                        result = resourceProvider.DownloadFile(imageUri);
                        resourceProvider.Cache.Add(imageUri, result, null);
                    }
                }
            }

            // Null when the raw value is null or none of its segments is a configured icon URL.
            return result;
        }
    }
}
