/*
 * Holds the settings of one SharePoint list or folder, filled once at construction from either a
 * list XML node or an SxList object, and derives form, upload and layout URLs from them. Both
 * paths require a navigation element of type List or Folder. They set the web URL, server version,
 * flags, regional settings and fields, and compute FormsUrl as the folder of the default view. The
 * URL properties are rebuilt on each read from FormsUrl, ParentWebUrl, ImageUrl and the navigation
 * URL, so they follow later changes to those values.
 */
using System;
using System.Xml;
using System.Web;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPList : ISPList
    {
        public SPList(ISPNavigationElement navigationElement, ISPFieldProvider fieldProvider, XmlNode xmlList)
        {
            if (navigationElement == null)
            {
                throw new ArgumentNullException("navigationElement");
            }

            // Only List and Folder elements are accepted; any other type throws
            // ArgumentOutOfRangeException.
            if (navigationElement.Type != SPNavigationElementType.List && navigationElement.Type != SPNavigationElementType.Folder)
            {
                throw new ArgumentOutOfRangeException("navigationElement");
            }

            this.NavigationModel = navigationElement;

            this.InternalName = this.NavigationModel.InternalName;
           
            // SetProperties resolves DefaultViewUrl and builds LayoutsFolderUrl from ParentWebUrl,
            // so this assignment has to come before that call.
            this.ParentWebUrl = navigationElement.WebServiceContract.ServiceUrl;

            this.SetProperties(navigationElement, fieldProvider, xmlList);
        }

        /// <summary>
        /// Same checks as the XML constructor. Here SetProperties itself assigns NavigationModel,
        /// InternalName and ParentWebUrl before using them.
        /// </summary>
        public SPList(ISPNavigationElement navigationElement, ISPFieldProvider fieldProvider, SharePoint.Sx.SxList sxList)
        {
            if (navigationElement == null)
            {
                throw new ArgumentNullException("navigationElement");
            }

            if (navigationElement.Type != SPNavigationElementType.List && navigationElement.Type != SPNavigationElementType.Folder)
            {
                throw new ArgumentOutOfRangeException("navigationElement");
            }

            this.SetProperties(navigationElement, fieldProvider, sxList);
        }

        /// <summary>
        /// Stays Guid.Empty when the list XML has no ID attribute.
        /// </summary>
        public Guid Id { get; set; }

        public ISPNavigationElement NavigationModel { get; set; }

        public int BaseType { get; set; }

        public ISPView DefaultView { get; set; }

        public string DefaultViewUrl { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string DocTemplateUrl { get; set; }

        public string DisplayFormUrl
        {
            get
            {
                // Ends with "ID=", so callers append the item ID; EditFormUrl and CheckInFormUrl
                // follow the same pattern.
                return this.FormsUrl + "/DispForm.aspx?ID=";
            }
        }

        public string EditFormUrl
        {
            get
            {
                return this.FormsUrl + "/EditForm.aspx?ID=";
            }
        }

        public string CheckInFormUrl
        {
            get
            {
                return this.FormsUrl + "/EditForm.aspx?Mode=Upload&CheckInComment=&ID=";
            }
        }

        public SPListType Type { get; set; }

        /// <summary>
        /// To display Add new File link or not
        /// </summary>
        public bool EnableAttachments { get; set; }

        /// <summary>
        /// To display Add new Folder button or not
        /// </summary>
        public bool EnableFolderCreation { get; set; }

        /// <summary>
        /// To display Version control link
        /// </summary>
        public bool EnableMinorVersion { get; set; }

        public ISPFieldCollection Fields { get; set; }

        public string FormsUrl { get; set; }

        public bool IsDocumentLibrary
        {
            get
            {
                // True for the document, page and picture library templates, or for any template
                // whose base type is the document library base type.
                if (this.Type == SPListType.DocumentLibrary || this.Type == SPListType.PageLibrary || this.Type == SPListType.PictureLibrary || this.BaseType == (int)SPListBaseType.DocumentLibrary)
                {
                    return true;
                }

                return false;
            }
        }

        public string InternalName { get; set; }

        /// <summary>
        /// Kept as the text read from the list data; null when the attribute is absent.
        /// </summary>
        public string ItemCount { get; set; }

        public string NewFormUrl
        { get 
            {
                // Document libraries get no "&garsalix=1" marker, while other lists do. The
                // navigation URL is appended as given, without URL encoding.
                if (this.IsDocumentLibrary)
                {
                    return this.FormsUrl + "/NewForm.aspx?RootFolder=" + this.NavigationModel.Url + "&Source=" + this.ImageUrl;
                }
                else
                {
                    return this.FormsUrl + "/NewForm.aspx?RootFolder=" + this.NavigationModel.Url + "&Source=" + this.ImageUrl + "&garsalix=1";
                }
            }
        }

        /// <summary>
        /// To display Add new Folder button or not
        /// </summary>
        public string NewFolderUrl
        {
            get
            {
                // Document libraries create folders through Upload.aspx and other lists through
                // NewForm.aspx. Both pass Type=1 and the URL-encoded navigation URL as RootFolder.
                if (this.IsDocumentLibrary)
                {
                    return this.FormsUrl + "/Upload.aspx?RootFolder=" + HttpUtility.UrlEncode(this.NavigationModel.Url) + "&Type=1&Source=" + this.ImageUrl + "&garsalix=1";
                }
                else
                {
                    return this.FormsUrl + "/NewForm.aspx?RootFolder=" + HttpUtility.UrlEncode(this.NavigationModel.Url) + "&Type=1&Source=" + this.ImageUrl + "&garsalix=1";
                }
            }
        }

        public string AbsoluteUrl
        {
            get
            {
                // Resolves the navigation URL against ParentWebUrl; a path starting with "/"
                // replaces the base path and keeps only scheme and host. ParentWebUrl must be an
                // absolute URI, or the Uri constructor throws.
                var uri = new Uri(this.ParentWebUrl);
                Uri.TryCreate(uri, this.NavigationModel.Url, out uri);
                return uri.ToString();
            }
        }

        public string ParentWebUrl { get; set; }

        /// <summary>
        /// Used as the Source parameter of NewFormUrl and NewFolderUrl.
        /// </summary>
        public string ImageUrl { get; set; }

        public string LayoutsFolderUrl { get; set; }

        public bool RequireCheckOut { get; set; }

        public string RootFolder { get; set; }

        public ISPViewCollection Views { get; set; }

        public string WebFullUrl { get; set; }

        public ISPRegionalSettings RegionalSettings { get; set; }

        public ISPServerSettings ServerSettings { get; set; }

        /// <summary>
        /// Reads the list attributes and the ServerSettings, RegionalSettings and Fields child
        /// elements. ServerTemplate, BaseType, RootFolder and the RegionalSettings element are read
        /// without null checks, so they must be present. Other attributes leave their properties at
        /// defaults when absent.
        /// </summary>
        private void SetProperties(ISPNavigationElement spNavigation, ISPFieldProvider fieldProvider, XmlNode xmlList)
        {
            XmlAttributeCollection xmlListAttributes = xmlList.Attributes;
            XmlNode xmlServerSettings = xmlList["ServerSettings"];

            this.ServerSettings = new SPServerSettings(xmlServerSettings);
            // The template number is cast to SPListType without a range check, so an unknown
            // number still yields a value.
            this.Type = (SPListType)int.Parse(xmlListAttributes["ServerTemplate"].Value);
            this.BaseType = int.Parse(xmlListAttributes["BaseType"].Value);

            if (xmlListAttributes["ID"] != null)
            {
                this.Id = new Guid(xmlListAttributes["ID"].Value);
            }

            if (xmlListAttributes["RequireCheckout"] != null)
            {
                // Only the text "True", in any letter case, sets the flag; any other value sets it
                // to false.
                this.RequireCheckOut = bool.TrueString.Equals(xmlListAttributes["RequireCheckout"].Value, System.StringComparison.InvariantCultureIgnoreCase);
            }

            if (xmlListAttributes["EnableAttachments"] != null)
            {
                this.EnableAttachments = bool.TrueString.Equals(xmlListAttributes["EnableAttachments"].Value, System.StringComparison.InvariantCultureIgnoreCase);
            }

            // Folder creation defaults to true when the attribute is missing, unlike the other
            // flags, which stay false.
            this.EnableFolderCreation = true;
            if (xmlListAttributes["EnableFolderCreation"] != null)
            {
                this.EnableFolderCreation = bool.TrueString.Equals(xmlListAttributes["EnableFolderCreation"].Value, StringComparison.InvariantCultureIgnoreCase);
            }

            if (xmlListAttributes["EnableMinorVersion"] != null)
            {
                this.EnableMinorVersion = bool.TrueString.Equals(xmlListAttributes["EnableMinorVersion"].Value, System.StringComparison.InvariantCultureIgnoreCase);
            }

            if (xmlListAttributes["DefaultViewUrl"] != null)
            {
                this.DefaultViewUrl = xmlListAttributes["DefaultViewUrl"].Value;
            }

            if (xmlListAttributes["DocTemplateUrl"] != null)
            {
                this.DocTemplateUrl = xmlListAttributes["DocTemplateUrl"].Value;
            }

            // Example: a default view URL ending in .../Lists/Tasks/AllItems.aspx resolves to an
            // absolute URL. Cutting at the last slash leaves .../Lists/Tasks as FormsUrl, the base
            // for the form URL properties.
            Uri tmpUri = new Uri(this.ParentWebUrl);
            Uri.TryCreate(tmpUri, this.DefaultViewUrl, out tmpUri);
            
            string viewUrl = tmpUri.ToString();
            this.FormsUrl = viewUrl.Remove(viewUrl.LastIndexOf("/"));

            this.WebFullUrl = "/";
            if (xmlListAttributes["WebFullUrl"] != null)
            {
                this.WebFullUrl = xmlListAttributes["WebFullUrl"].Value;
            }

            // ImageUrl gets the web's URL as a prefix unless the web is the root "/", where the
            // attribute value is used unchanged.
            if (xmlListAttributes["ImageUrl"] != null)
            {
                if (this.WebFullUrl != "/")
                {
                    this.ImageUrl =  this.WebFullUrl + xmlListAttributes["ImageUrl"].Value;
                }
                else
                {
                    this.ImageUrl = xmlListAttributes["ImageUrl"].Value;
                }
            }

            // Server versions with major number 15 or higher use the "/_layouts/15" folder; older
            // ones use "/_layouts".
            if (this.ServerSettings.ServerVersion.Major >= 15)
            {
                LayoutsFolderUrl = this.ParentWebUrl + "/_layouts/15";
            }
            else
            {
                LayoutsFolderUrl = this.ParentWebUrl + "/_layouts";
            }

            this.RootFolder = xmlListAttributes["RootFolder"].Value;

            if (xmlListAttributes["Description"] != null)
            {
                this.Description = xmlListAttributes["Description"].Value;
            }

            if (xmlListAttributes["ItemCount"] != null)
            {
                this.ItemCount = xmlListAttributes["ItemCount"].Value;
            }

            XmlNode xmlRegionalSettings = xmlList["RegionalSettings"];
            this.RegionalSettings = new SPRegionalSettings(xmlRegionalSettings);

            // Fields is always a new collection, left empty when the Fields element is missing or
            // has no children.
            this.Fields = new SPFieldCollection();

            XmlNode xmlFields = xmlList["Fields"];
            if (xmlFields != null && xmlFields.ChildNodes.Count > 0)
            {
                for (int i = 0; i < xmlFields.ChildNodes.Count; i++)
                {
                    XmlNode xmlField = xmlFields.ChildNodes[i];
                    
                    // Each child of Fields goes through the field factory, and a null result skips
                    // that node.
                    ISPField newField = SPField.CreateFieldFromXml(this, fieldProvider, xmlField);
                    
                    if (newField != null)
                    {
                        // Any required field turns RequireCheckOut on, overriding the
                        // RequireCheckout attribute read above.
                        if (newField.Required)
                        {
                            this.RequireCheckOut = true;
                        }

                        this.Fields.Add(newField);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the XML version but takes values from an SxList and the navigation element.
        /// Fields arrive as schema XML strings that are parsed one at a time.
        /// </summary>
        private void SetProperties(ISPNavigationElement spNavigation, ISPFieldProvider fieldProvider, SharePoint.Sx.SxList sxList)
        {
            this.NavigationModel = spNavigation;

            this.InternalName = spNavigation.InternalName;
           
            this.ParentWebUrl = spNavigation.WebServiceContract.ServiceUrl;

            this.ServerSettings = new SPServerSettings { ServerVersion = sxList.ServerVersion };

            SPListType listType = SPListType.GenericList;

            // If BaseTemplate does not parse as an SPListType name or number, Type keeps its
            // current value.
            if (Enum.TryParse(spNavigation.BaseTemplate, out listType))
            {
                this.Type = listType;
            }

            this.BaseType = sxList.BaseType;

            // InternalName must be in a GUID format, or Guid.Parse throws FormatException.
            this.Id = Guid.Parse(spNavigation.InternalName);

            this.RequireCheckOut = sxList.ForceCheckout;

            this.EnableAttachments = sxList.EnableAttachments;

            this.EnableFolderCreation = sxList.EnableFolderCreation;

            this.EnableMinorVersion = sxList.EnableMinorVersions;

            this.DefaultViewUrl = sxList.DefaultViewUrl;

            this.DocTemplateUrl = sxList.DocTemplateUrl;

            Uri tmpUri = new Uri(this.ParentWebUrl);
            Uri.TryCreate(tmpUri, this.DefaultViewUrl, out tmpUri);
            
            string viewUrl = tmpUri.ToString();
            this.FormsUrl = viewUrl.Remove(viewUrl.LastIndexOf("/"));

            // Same WebFullUrl, ImageUrl and layouts rules as the XML version.
            this.WebFullUrl = "/";
            if (sxList.WebFullUrl != null)
            {
                this.WebFullUrl = sxList.WebFullUrl;
            }

            if (sxList.ImageUrl != null)
            {
                if (this.WebFullUrl != "/")
                {
                    this.ImageUrl =  this.WebFullUrl + sxList.ImageUrl;
                }
                else
                {
                    this.ImageUrl = sxList.ImageUrl;
                }
            }

            if (this.ServerSettings.ServerVersion.Major >= 15)
            {
                LayoutsFolderUrl = this.ParentWebUrl + "/_layouts/15";
            }
            else
            {
                LayoutsFolderUrl = this.ParentWebUrl + "/_layouts";
            }

            // The root folder comes from the navigation element here, not from the list data.
            this.RootFolder = spNavigation.RootFolderUrl;

            this.RegionalSettings = new SPRegionalSettings(sxList.RegionalSettings);

            this.Fields = new SPFieldCollection();

            if (sxList.Fields != null && sxList.Fields.Count > 0)
            {
                // One XmlDocument is reused, and each LoadXml replaces its content. The schema's
                // root element must be named Field, or null reaches the factory.
                XmlDocument xDocument = new XmlDocument();

                foreach (var sxField in sxList.Fields)
                {
                    xDocument.LoadXml(sxField.SchemaXml);
                    XmlElement element = xDocument["Field"];

                    ISPField newField = SPField.CreateFieldFromXml(this, fieldProvider, element);
                    
                    if (newField != null)
                    {
                        // The display name from the SxField overrides whatever the schema XML
                        // gave.
                        newField.DisplayName = sxField.DisplayName;

                        if (newField.Required)
                        {
                            this.RequireCheckOut = true;
                        }

                        this.Fields.Add(newField);
                    }
                }
            }
        }
    }
}
