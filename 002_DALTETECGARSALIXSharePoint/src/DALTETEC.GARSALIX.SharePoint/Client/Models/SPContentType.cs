using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// This class holds properties of a content type
    /// </summary>
    public class SPContentType : ISPContentType
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SPContentType()
        {

        }

        /// <summary>
        /// Constructor to call method to set properties
        /// </summary>
        /// <param name="xmlContentType"></param>
        public SPContentType(XmlNode xmlContentType)
        {
            SetProperties(xmlContentType);
        }

        /// <summary>
        /// Method to set properties
        /// </summary>
        /// <param name="xmlContentType"></param>
        private void SetProperties(XmlNode xmlContentType)
        {
            //Get all the attributes of contenttype and store them in corresponding property
            XmlAttributeCollection attrCollection = xmlContentType.Attributes;
            // An attribute missing from the node leaves its property unchanged (null on a new
            // instance). An attribute that is present is copied as is, even when its value is
            // empty.
            if (attrCollection["Name"] != null)
                Name = attrCollection["Name"].Value;
            if (attrCollection["ID"] != null)
                Id = attrCollection["ID"].Value;
            if (attrCollection["Description"] != null)
                Description = attrCollection["Description"].Value;
            if (attrCollection["Scope"] != null)
                Scope = attrCollection["Scope"].Value;
            if (attrCollection["Version"] != null)
                Version = attrCollection["Version"].Value;

            #region Setting content type types
            // Both flags come from Id, so Id has to be read first. A node without an ID attribute
            // leaves both flags false.
            if (Id != null)
            {
                //Document Content Type
                if (Id.StartsWith("0x0101", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The prefix match ignores case, so any Id that starts with 0x0101, in either
                    // case, counts as a document content type, including ids that extend it.
                    IsDocumentContentType = true;
                }
            }
            #endregion

            #region Setting content type types
            if (Id != null)
            {
                //Folder Content Type
                if (Id.StartsWith("0x0120", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Same prefix rule as above, using 0x0120 for folders.
                    IsFolderContentType = true;
                }
            }
            #endregion
        }

        #region ISPContentType Members

        public string Name { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// DocumentTemplate and IsFormContentType are not filled from the XML node. Only callers
        /// set them.
        /// </summary>
        public string DocumentTemplate { get; set; }
        public string Scope { get; set; }
        public string Version { get; set; }
        public bool IsDocumentContentType { get; set; }
        public bool IsFolderContentType { get; set; }
        public bool IsFormContentType { get; set; }

        #endregion
    }
}
