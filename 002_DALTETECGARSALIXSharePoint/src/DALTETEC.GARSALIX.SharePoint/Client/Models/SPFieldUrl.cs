/*
 * URL field model that builds from a list and its XML field definition, marks the field as not
 * filterable, and copies an optional Format attribute.
 */
using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPFieldUrl : SPField, ISPFieldUrl
    {
        #region Constructors and Destructor

        public SPFieldUrl(){}

        public SPFieldUrl(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField) 
        {
            this.Type = SPFieldType.URL;
            this.Filterable = false;
            // Format keeps its default null when the attribute is absent.
            XmlAttribute format = xmlField.Attributes["Format"];
            if (format != null && format.Value != null)
            {
                this.Format = format.Value;
            }
        }

        #endregion

        #region ISPFieldUrl Members

        public string Format { get; set; }

        #endregion
    }
}
