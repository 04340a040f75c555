using System;
using System.Xml;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
    /// <summary>
    /// A hyperlink or picture field (type URL, or the computed URLwMenu / URLNoMenu fields of a links list).
    /// </summary>
    public class UrlField : SPField, ISPFieldUrl
    {
        /// <summary>
        /// The Format value of a picture field.
        /// </summary>
        public readonly string IMAGE_FORMAT_NAME = "Image";

        /// <summary>
        /// The Format value of a hyperlink field.
        /// </summary>
        public readonly string HYPERLINK_FORMAT_NAME = "Hyperlink";

        public UrlField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            this.Type = SPFieldType.URL;
            this.Filterable = false;
            // Defaults to Hyperlink when the Format attribute is missing or empty, so Format is
            // never null after construction.
            this.Format = HYPERLINK_FORMAT_NAME;

            var format = xmlField.Attributes["Format"];
            if (format != null && !string.IsNullOrEmpty(format.Value))
            {
                this.Format = format.Value;
            }
        }

        #region ISPFieldUrl Members

        /// <summary>
        /// Gets or sets the format of the field: "Hyperlink" or "Image".
        /// </summary>
        public string Format { get; set; }

        #endregion

        /// <summary>
        /// Checks if the passed computed field shows the hyperlink of a links list (URLwMenu or URLNoMenu).
        /// </summary>
        public static bool CheckIfFieldIsUrlField(ISPList spList, XmlNode xmlField)
        {
            bool result = false;

            try
            {
                var attribute = xmlField.Attributes["StaticName"];
                if (attribute != null && attribute.Value != null)
                {
                    // Names are compared without regard to case. Any exception counts as not a URL
                    // field.
                    result = string.Equals(attribute.Value, "URLwMenu", StringComparison.InvariantCultureIgnoreCase) ||
                             string.Equals(attribute.Value, "URLNoMenu", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue == null)
            {
                return null;
            }

            return ParseValue(rawValue.ToString());
        }

        public override object GetGroupDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            var displayValue = this.GetDisplayValue(spList, spView, spItem, rawValue);
            // Grouping uses the description, or the address when there is none.
            return displayValue != null ? displayValue.ToString() : null;
        }

        /// <summary>
        /// Splits a SharePoint URL value ("address, description"; commas of the address doubled) into its parts.
        /// </summary>
        public static UrlFieldDisplayValue ParseValue(string value)
        {
            var url = value;
            string description = null;

            // Stops one short of the end so value[i + 1] is always in range.
            for (int i = 0; i < value.Length - 1; i++)
            {
                if (value[i] != ',')
                {
                    continue;
                }

                if (value[i + 1] == ',')
                {
                    // Escaped comma of the address.
                    i++;
                    continue;
                }

                // Only a single comma followed by a space separates the address from the
                // description. A lone comma without a space stays in the address.
                if (value[i + 1] == ' ')
                {
                    url = value.Substring(0, i);
                    description = value.Substring(i + 2);
                    break;
                }
            }

            url = url.Replace(",,", ",").Trim();

            return new UrlFieldDisplayValue
            {
                Url = url,
                Description = string.IsNullOrEmpty(description) ? url : description
            };
        }
    }
}
