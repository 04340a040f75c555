/*
 * Represents one list item as a dictionary of values keyed by field name, plus a few typed
 * properties. An item is built in one of two ways. From a prepared dictionary, its ID, DocIcon and
 * FSObjType entries fill the properties. From a list XML row, the ows_-prefixed attribute of each
 * field in Fields is copied. On the XML path Title is resolved last, from the first non-null
 * display value among LinkTitle, LinkFilename (document libraries only), Title, NameOrTitle and
 * Name.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class SPItem : ISPItem
    {
        #region internal fields

        /// <summary>
        /// Raw field values keyed by internal name. The indexer returns null for missing keys
        /// instead of throwing.
        /// </summary>
        private Dictionary<string, object> values;

        #endregion internal fields

        #region constructors

        public SPItem()
        {
            values = new Dictionary<string, object>();
        }

        /// <summary>
        /// The passed dictionary is stored as is, so later changes by the caller show through the
        /// indexer. Fields is not set on this path.
        /// </summary>
        public SPItem(Dictionary<string, object> fieldValues)
        {
            values = fieldValues;

            SetPropertiesFromSx();
        }

        /// <summary>
        /// Fields must be assigned before SetProperties runs, because SetProperties iterates it and
        /// resolves the title through it.
        /// </summary>
        public SPItem(ISPList spList, ISPView spView, ISPFieldCollection fields, XmlNode xmlItem)
        {
            Fields = fields;
            values = new Dictionary<string, object>();
            SetProperties(spList, spView, xmlItem);
        }

        #endregion constructors

        private void SetPropertiesFromSx()
        {
            object tmpValue = this["ID"];
            if (tmpValue != null)
            {
                Id = tmpValue.ToString();
            }
            tmpValue = this["DocIcon"];
            if (tmpValue != null)
            {
                DocIcon = tmpValue.ToString();
            }
            tmpValue = this["FSObjType"];
            // An FSObjType of "1" marks a folder. Any other value leaves IsFolder false.
            if (tmpValue != null && tmpValue.ToString() == "1")
            {
                IsFolder = true;
            }
        }

        private void SetProperties(ISPList spList, ISPView spView, XmlNode xmlItem)
        {
            XmlAttributeCollection attributes = xmlItem.Attributes;

            if (attributes["ows_ID"] != null)
            {
                Id = attributes["ows_ID"].Value;
            }

            // In XML rows this value carries an "id;#" prefix. A folder row with ID 7 therefore
            // has FSObjType "7;#1".
            if (attributes["ows_FSObjType"] != null &&
                attributes["ows_FSObjType"].Value == Id + ";#1")
            {
                IsFolder = true;
            }

            // Any CheckoutUser attribute, even an empty one, counts as checked out.
            if (attributes["ows_CheckoutUser"] != null &&
                attributes["ows_CheckoutUser"].Value != null)
            {
                CheckedOut = true;
            }

            if (attributes["ows_DocIcon"] != null &&
                attributes["ows_DocIcon"].Value != null)
            {
                DocIcon = attributes["ows_DocIcon"].Value;
            }

            if (attributes["ows_FileRef"] != null)
            {
                // Removes the "id;#" prefix. For example, "7;#/sites/a/Doc.docx" with ID 7 becomes
                // "/sites/a/Doc.docx".
                FileRef = attributes["ows_FileRef"].Value.Replace(attributes["ows_ID"].Value + ";#", string.Empty);
            }

            if (attributes["ows_FileLeafRef"] != null)
            {
                FileLeafRef = attributes["ows_FileLeafRef"].Value.Replace(attributes["ows_ID"].Value + ";#", string.Empty);
            }

            if (attributes["ows_FileSizeDisplay"] != null)
            {
                FileSize = attributes["ows_FileSizeDisplay"].Value;
            }

            XmlAttribute attr;
            // Only attributes that match a field in Fields are stored. Each is keyed by internal
            // name without the ows_ prefix, and the value stays a raw string.
            foreach (ISPField field in Fields)
            {
                attr = xmlItem.Attributes["ows_" + field.InternalName];
                if (attr != null)
                {
                    this[field.InternalName] = attr.Value;
                }
            }

            // Important: must be the last!
            Title = ResolveTitle(spList, spView);
        }

        /// <summary>
        /// Returns the first non-null display value among the candidate fields, or null if there is
        /// none. A candidate missing from Fields is skipped, and a present candidate whose display
        /// value is null falls through to the next one. Display values are computed from this
        /// item's stored raw values, which is why the field loop in SetProperties must finish
        /// first.
        /// </summary>
        private string ResolveTitle(ISPList spList, ISPView spView)
        {
            string title = null;
            object tmpValue = null;
            ISPField field = Fields["LinkTitle"];
            if (field != null)
            {
                tmpValue = field.GetDisplayValue(spList, spView, this, this[field.InternalName]);
            }
            if ((tmpValue == null) && spList.IsDocumentLibrary)
            {
                ISPField field2 = Fields["LinkFilename"];
                if (field2 != null)
                {
                    tmpValue = field2.GetDisplayValue(spList, spView, this, this[field2.InternalName]);
                }
            }
            if (tmpValue == null)
            {
                ISPField field3 = Fields["Title"];
                if (field3 != null)
                {
                    tmpValue = field3.GetDisplayValue(spList, spView, this, this[field3.InternalName]);
                }
            }
            if (tmpValue == null)
            {
                ISPField field4 = Fields["NameOrTitle"];
                if (field4 != null)
                {
                    tmpValue = field4.GetDisplayValue(spList, spView, this, this[field4.InternalName]);
                }
            }
            if (tmpValue == null)
            {
                ISPField field5 = Fields["Name"];
                if (field5 != null)
                {
                    tmpValue = field5.GetDisplayValue(spList, spView, this, this[field5.InternalName]);
                }
            }
            if (tmpValue != null)
            {
                title = tmpValue.ToString();
            }
            return title;
        }

        #region properties

        public bool CheckedOut { get; set; }

        public string Id { get; set; }

        public string Title { get; set; }

        public string DocIcon { get; set; }

        public ISPResource DocIconResource { get; set; }

        public ISPResource DocIconOverlayResource { get; set; }

        public bool IsGroup { get; set; }

        public ISPItemCollection SubItems { get; set; }

        public ISPItem Parent { get; set; }

        public string FileRef { get; set; }

        public string FileLeafRef { get; set; }

        public string FileSize { get; set; }

        public ISPFieldCollection Fields { get; set; }

        /// <summary>
        /// A missing name reads as null. Setting a value adds or overwrites the entry, so assigning
        /// null stores an explicit null.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                if (values.ContainsKey(fieldName))
                {
                    return values[fieldName];
                }
                return null;
            }
            set
            {
                if (values.ContainsKey(fieldName))
                {
                    values[fieldName] = value;
                }
                else
                {
                    values.Add(fieldName, value);
                }
            }
        }

        public bool IsFolder { get; set; }
        #endregion properties
    }
}
