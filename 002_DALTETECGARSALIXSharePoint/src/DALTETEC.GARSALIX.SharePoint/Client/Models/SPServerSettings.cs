/*
 * Reads server settings from an XML node: an optional ServerVersion element and required
 * RecycleBinEnabled and ServerRelativeUrl elements, each read from its first child's value.
 */
using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPServerSettings : ISPServerSettings
    {
        private const string SERVER_VERSION_NAME = "ServerVersion";

        public SPServerSettings()
        { 
        }

        public SPServerSettings(XmlNode xmlServerSettings)
        {
            SetProperties(xmlServerSettings);
        }

        #region Methods

        private void SetProperties(XmlNode xmlServerSettings)
        {
            // The null check runs before any element lookup, so a missing node fails here and not
            // with a NullReferenceException.
            if (xmlServerSettings == null)
            {
                throw new ArgumentNullException("xmlServerSettings");
            }

            // ServerVersion is optional: a missing element, no children or blank text leaves the
            // property null.
            XmlNode lstNode = xmlServerSettings[SERVER_VERSION_NAME];
            if (lstNode != null && lstNode.ChildNodes.Count > 0)
            {
                string stringValue = lstNode.ChildNodes[0].Value;
                if (!string.IsNullOrWhiteSpace(stringValue))
	            {
                    // The Version constructor throws on text it cannot parse.
                    ServerVersion = new Version(stringValue);
	            }
            }
            // These two elements are not checked, so each must exist with a first child whose
            // value Boolean.Parse or the string property can take.
            RecycleBinEnabled = Boolean.Parse(xmlServerSettings["RecycleBinEnabled"].ChildNodes[0].Value);
            ServerRelativeUrl = xmlServerSettings["ServerRelativeUrl"].ChildNodes[0].Value;
        }

        #endregion

        #region ISPServerSettings Members

        public Version ServerVersion { get; set; }

        public bool RecycleBinEnabled { get; set; }

        public string ServerRelativeUrl { get; set; }

        #endregion
    }
}
