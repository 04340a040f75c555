using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Icon
{
    /// <summary>
    /// Represents the icon custom field
    /// </summary>
    public class IconField : CustomFieldBase
    {
        /// <summary>
        /// SharePoint's delimiter between the url part and the tooltip part of the cell value.
        /// </summary>
        internal readonly string[] VALUE_SEPARATOR = new string[] { ";#" };

        public IconField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            TypeName = CustomFieldTypeNames.IconField;
            // Cells hold images, so sorting and filtering are turned off for this column.
            Sortable = false;
            Filterable = false;
        }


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

            if (rawValue != null)
            {
                // initialize base url for splist
                string serviceUrl = spList.NavigationModel.WebServiceContract.ServiceUrl;

                //extract the cell content
                string value = rawValue.ToString();
                string[] fields = value.Split(VALUE_SEPARATOR, System.StringSplitOptions.RemoveEmptyEntries);
                string url = string.Empty;
                string text=string.Empty;

                //check the fieldcontent if it contains a link and a text or is emtpy
                if (fields!=null)
                {
                    // The value is expected as "url;#tooltip". One token is the url alone, and
                    // more than two tokens leave url empty, so the cell stays null.
                    if (fields.Length==1)
                    {
                        url = fields[0];
                    }
                    else if (fields.Length==2)
                    {
                        url = fields[0];
                        text=fields[1];
                    }      
                }
                // A value without any "/" is not treated as an image path.
                if (!string.IsNullOrWhiteSpace(url) && url.Contains("/"))
                {
                    // Leading slashes are removed so Uri treats the path as relative to the
                    // service URL.
                    while (!string.IsNullOrWhiteSpace(url) && url.StartsWith("/"))
                    {
                        url = url.Remove(0, 1);
                    }

                    // prepare full url
                    System.Uri urlIcon = new System.Uri(new System.Uri(serviceUrl), url);

                    string fullUrl = urlIcon.ToString();

                    // download logo
                    ISPResourceProvider resourceProvider = spView.ResourceProvider;
                    // Shared resource cache keyed by the full URL. A miss downloads the file and
                    // stores it.
                    ISPResource resource = resourceProvider.Cache.Get(fullUrl, null) as ISPResource;
                    if (resource == null)
                    {
                        resource = resourceProvider.DownloadFile(fullUrl);
                        resourceProvider.Cache.Add(fullUrl, resource, null, null);

                    }
                    //if success create a FieldCellDisplayValue object to get all values into one object
                    if (resource != null)
                    {
                        // Built only when a resource was obtained. Otherwise the cell stays null.
                        result = new IconFieldCellDisplayValue
                        {
                            CellImageResource = resource,
                            CellTooltipText = text
                        };

                    }
                }
            }

            // return result
            return result;
        }


    }
}
