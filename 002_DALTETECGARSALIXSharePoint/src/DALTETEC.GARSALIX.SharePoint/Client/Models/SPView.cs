using System.Xml;
using System.Web;
using DALTETEC.GARSALIX.SharePoint.Net;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents a list view.
    /// </summary>
    public class SPView : ISPView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPView"/> class.
        /// </summary>
        public SPView()
        {
            // Both constructors create the collections, so they are never null when SetProperties
            // adds to them.
            Fields = new SPFieldCollection();
            HiddenFields = new SPFieldCollection();
            GroupByFields = new SPFieldCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPView"/> class.
        /// </summary>
        /// <param name="xmlView">The XML view.</param>
        /// <param name="list">The list.</param>
        public SPView(XmlNode xmlView, ISPList list)
        {
            Fields = new SPFieldCollection();
            HiddenFields = new SPFieldCollection();
            GroupByFields = new SPFieldCollection();

            SetProperties(xmlView, list);
        }

        #region ISPListView Members

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default view.
        /// </summary>
        /// <value><c>true</c> if default view; otherwise, <c>false</c>.</value>
        public bool DefaultView { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>The fields.</value>
        public ISPFieldCollection Fields { get; set; }

        /// <summary>
        /// Gets or sets the group by fields.
        /// </summary>
        /// <value>The group by fields.</value>
        public ISPFieldCollection GroupByFields { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SPView"/> is hidden.
        /// </summary>
        /// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
        public bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets the hidden fields.
        /// </summary>
        /// <value>The hidden fields.</value>
        public ISPFieldCollection HiddenFields { get; set; }

        /// <summary>
        /// Gets or sets the internal name.
        /// </summary>
        /// <value>The internal name.</value>
        public string InternalName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this view has pagination.
        /// </summary>
        /// <value><c>true</c> if paged; otherwise, <c>false</c>.</value>
        public bool Paged { get; set; }

        /// <summary>
        /// Gets or sets the max number of items to display per page.
        /// </summary>
        /// <value>The row limit.</value>
        public int RowLimit { get; set; }

        /// <summary>
        /// Gets or sets the style id.
        /// </summary>
        /// <value>The style id.</value>
        public string StyleId { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        /// <value>The query.</value>
        public ISPQuery Query { get; set; }

        /// <summary>
        /// Gets or sets the loaded.
        /// </summary>
        /// <value>The loaded.</value>
        public bool Loaded { get; set; }
        /// <summary>
        /// Gets or sets the resource provider.
        /// </summary>
        /// <value>The resource provider.</value>
        public ISPResourceProvider ResourceProvider { get; set; }

        /// <summary>
        /// Gets or sets the sort column and order. 
        /// </summary>
        /// <value>The sort.</value>
        public ISPQueryOrderByField Sort { get; set; }

        /// <summary>
        /// Gets or sets the filters to be applied.
        /// </summary>
        /// <value>The filters.</value>
        public ISPQueryWhereFieldCollection Filters { get; set; }

        #endregion ISPListView Members

        #region ISPListView Methods

        /// <summary>
        /// Returns an <see cref="XmlNode"/> containing all view fields, hidden fields and
        /// group by fields not already in the view.
        /// </summary>
        /// <returns>A <see cref="XmlNode"/> containing all the fields to be included in the view.</returns>
        public XmlNode GetAllViewFields()
        {
            // Output order: view fields, then hidden fields, then group-by fields. A group-by
            // field is added only when Fields does not already hold it.
            XmlNode nodeViewFields = null;
            XmlDocument doc = new XmlDocument();

            nodeViewFields = doc.CreateElement("ViewFields");
            
            string xml = string.Empty;

            foreach (ISPField field in this.Fields)
            {
                xml += string.Format("<FieldRef Name='{0}'/>", field.InternalName);
            }

            foreach (ISPField field in this.HiddenFields)
            {
                xml += string.Format("<FieldRef Name='{0}'/>", field.InternalName);
            }

            foreach (ISPField field in this.GroupByFields)
            {
                if (this.Fields[field.InternalName] == null)
                {
                    xml += string.Format("<FieldRef Name='{0}'/>", field.InternalName);
                }
            }

            // Setting InnerXml parses the concatenated fragments; an empty string leaves the
            // ViewFields element empty.
            nodeViewFields.InnerXml = xml;

            return nodeViewFields;
        }

        /// <summary>
        /// Gets the query definitions.
        /// </summary>
        /// <returns>A <see cref="XmlNode"/> containing the query definition.</returns>
        public XmlNode GetQuery()
        {
            if (this.Query != null)
            {
                // The node belongs to a new XmlDocument on every call, so callers must import it
                // before appending it into another document.
                return this.Query.ToXml(new XmlDocument());
            }

            return null;
        }

        #endregion ISPListView Methods

        #region ISPListView Protected Methods

        /// <summary>
        /// Updates the properties.
        /// </summary>
        /// <param name="xmlView">The XML view.</param>
        /// <param name="list">The list.</param>
        public void UpdateProperties(XmlNode xmlView, ISPList list)
        {
            // Fields and HiddenFields are not cleared first; entries from this call are appended
            // to what they already hold.
            SetProperties(xmlView, list);
        }

        #endregion ISPListView Protected Methods

        #region ISPListView Private Methods

        private void SetProperties(XmlNode xmlView, ISPList list)
        {
            // xmlView must be non-null, because its attributes are read with no check.
            XmlAttributeCollection attributes = xmlView.Attributes;


            if (attributes["Name"] != null)
            {
                InternalName = attributes["Name"].Value;
            }

            if (attributes["DisplayName"] != null)
            {
                DisplayName = attributes["DisplayName"].Value;
            }

            if (attributes["DefaultView"] != null)
            {
                // Only "true" in any casing sets true. When the attribute is absent, the previous
                // value stays.
                DefaultView = System.String.Equals(attributes["DefaultView"].Value, bool.TrueString, System.StringComparison.InvariantCultureIgnoreCase);
            }

            if (attributes["Hidden"] != null)
            {
                Hidden = System.String.Equals(attributes["Hidden"].Value, bool.TrueString, System.StringComparison.InvariantCultureIgnoreCase);
            }

            if (attributes["Url"] != null)
            {
                Url = attributes["Url"].Value;
            }

            //Fields
            XmlNode nodeFieldRefs = xmlView["ViewFields"];
            if (nodeFieldRefs != null)
            {
                // Loaded is set whenever a ViewFields element exists, even an empty one.
                this.Loaded = true;
                XmlNodeList xmlFields = nodeFieldRefs.ChildNodes;

                if (xmlFields.Count > 0)
                {
                    foreach (XmlNode xmlField in xmlFields)
                    {
                        // Each child must carry a Name attribute. The field returned by the list
                        // lookup is added as is.
                        string fieldName = xmlField.Attributes["Name"].Value;
                        ISPField field = list.Fields[fieldName];
                        Fields.Add(field);
                    }
                }
                else
                {
                    // An empty ViewFields falls back to DocIcon and LinkFilename, and each is
                    // added only if the list defines it.
                    if (list.Fields["DocIcon"] != null)
                    {
                        Fields.Add(list.Fields["DocIcon"]);
                    }
                    if (list.Fields["LinkFilename"] != null)
                    {
                        Fields.Add(list.Fields["LinkFilename"]);
                    }
                }
            }

            //RowLimit Paged
            XmlNode nodeRowLimit = xmlView["RowLimit"];
            if (nodeRowLimit != null)
            {
                // int.Parse throws on empty or non-numeric text, so RowLimit must hold a plain
                // integer.
                RowLimit = int.Parse(nodeRowLimit.InnerText);

                // Paged changes only when the attribute is present; otherwise it keeps its prior
                // value.
                if (nodeRowLimit.Attributes["Paged"] != null && nodeRowLimit.Attributes["Paged"].Value != null)
                {
                    Paged = System.String.Equals(nodeRowLimit.Attributes["Paged"].Value, bool.TrueString, System.StringComparison.InvariantCultureIgnoreCase);
                }
            }

            //Query
            XmlNode nodeQuery = xmlView["Query"];
            if (nodeQuery != null)
            {
                // After this step Query is never null. With no Query element an empty SPQuery is
                // used, so GetQuery returns that query's XML rather than null.
                Query = new SPQuery(nodeQuery, list);
            }
            else
            {
                Query = new SPQuery();
            }

            //Style / Toolbar 
            XmlNode nodeStyle = xmlView["ViewStyle"];
            if (nodeStyle != null)
            {
                XmlAttribute AttrID = nodeStyle.Attributes["ID"];
                if (AttrID != null)
                {
                    StyleId = AttrID.Value;
                }
            }

            
            //Extra Hidden Fields for Document Libraries.
            if (list.IsDocumentLibrary)
            {
                            // Document libraries get up to three extra hidden fields, each added
                            // only if the list defines it.
                            ISPField field = list.Fields["FileSizeDisplay"];
                            if (field != null)
                            {
                                HiddenFields.Add(field);
                            }
                            field = list.Fields["FileLeafDisplay"];
                            if (field != null)
                            {
                                HiddenFields.Add(field);
                            }
                            field = list.Fields["FileRef"];
                            if (field != null)
                            {
                                HiddenFields.Add(field);
                            }
            }
        }

        #endregion ISPListView Private Methods
    }
}
