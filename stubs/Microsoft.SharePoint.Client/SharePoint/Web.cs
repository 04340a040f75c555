// Stand-in for the CSOM site objects (Microsoft.SharePoint.Client: Web, User, List, Field, View, ListItem, Folder,
// navigation, permissions), with the members the SharePoint part calls. Values come from the ProcessQuery answer.
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint.Client.Utilities;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Mirrors the CSOM object model. Property getters read named values through GetProperty, and
    /// child objects come from GetChildObject. Methods that return another object wrap an
    /// ObjectPathMethod built on the caller's Path. MapToIcon, GetWOPIFrameUrl, the two Update
    /// methods and the Field.Title setter queue actions on the Context; a returned ClientResult
    /// gets its value later through the SetJson callback. WebUrlFromPageUrlDirect instead calls
    /// ExecuteDirect, and turns a null answer into a ServerException.
    /// </summary>
    public enum BaseType
    {
        None = -1,
        GenericList = 0,
        DocumentLibrary = 1,
        Unused = 2,
        DiscussionBoard = 3,
        Survey = 4,
        Issue = 5
    }

    public enum AddFieldOptions
    {
        DefaultValue = 0,
        AddToDefaultContentType = 1,
        AddToNoContentType = 2,
        AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8,
        AddFieldToDefaultView = 16,
        AddFieldCheckDisplayName = 32
    }

    public enum PermissionKind
    {
        EmptyMask = 0,
        ViewListItems = 1,
        AddListItems = 2,
        EditListItems = 3,
        DeleteListItems = 4,
        ApproveItems = 5,
        OpenItems = 6,
        ViewVersions = 7,
        DeleteVersions = 8,
        CancelCheckout = 9,
        ManagePersonalViews = 10,
        ManageLists = 12,
        ViewFormPages = 13,
        AnonymousSearchAccessList = 14,
        Open = 17,
        ViewPages = 18,
        AddAndCustomizePages = 19,
        ApplyThemeAndBorder = 20,
        ApplyStyleSheets = 21,
        ViewUsageData = 22,
        CreateSSCSite = 23,
        ManageSubwebs = 24,
        CreateGroups = 25,
        ManagePermissions = 26,
        BrowseDirectories = 27,
        BrowseUserInfo = 28,
        AddDelPrivateWebParts = 29,
        UpdatePersonalWebParts = 30,
        ManageWeb = 31,
        AnonymousSearchAccessWebLists = 32,
        UseClientIntegration = 37,
        UseRemoteAPIs = 38,
        ManageAlerts = 39,
        CreateAlerts = 40,
        EditMyUserInfo = 41,
        EnumeratePermissions = 63,
        FullMask = 65
    }

    /// <summary>The permission mask of a list or web ({"High": ..., "Low": ...} in the answer).</summary>
    public class BasePermissions : IClientValueLoader
    {
        private ulong high;
        private ulong low;

        public void Set(PermissionKind perm)
        {
            if (perm == PermissionKind.FullMask)
            {
                this.high = uint.MaxValue;
                this.low = uint.MaxValue;
                return;
            }

            int bit = (int)perm - 1;
            if (bit < 0)
            {
                return;
            }

            if (bit < 32)
            {
                this.low |= 1UL << bit;
            }
            else
            {
                this.high |= 1UL << (bit - 32);
            }
        }

        public bool Has(PermissionKind perm)
        {
            if (perm == PermissionKind.EmptyMask)
            {
                return true;
            }

            if (perm == PermissionKind.FullMask)
            {
                return (this.high & 0x7FFFFFFF) == 0x7FFFFFFF && this.low == uint.MaxValue;
            }

            int bit = (int)perm - 1;
            return bit < 32 ? (this.low & (1UL << bit)) != 0 : (this.high & (1UL << (bit - 32))) != 0;
        }

        void IClientValueLoader.Load(object json)
        {
            Dictionary<string, object> data = json as Dictionary<string, object>;
            if (data == null)
            {
                return;
            }

            object value;
            if (data.TryGetValue("High", out value) && value != null)
            {
                this.high = Convert.ToUInt64(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (data.TryGetValue("Low", out value) && value != null)
            {
                this.low = Convert.ToUInt64(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    public class Web : ClientObject
    {
        public Web(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public Guid Id { get { return this.GetProperty<Guid>("Id"); } }

        public string Title { get { return this.GetProperty<string>("Title"); } }

        public string ServerRelativeUrl { get { return this.GetProperty<string>("ServerRelativeUrl"); } }

        public string Url { get { return this.GetProperty<string>("Url"); } }

        public string WebTemplate { get { return this.GetProperty<string>("WebTemplate"); } }

        public bool QuickLaunchEnabled { get { return this.GetProperty<bool>("QuickLaunchEnabled"); } }

        public User CurrentUser { get { return this.GetChildObject<User>("CurrentUser"); } }

        public ListCollection Lists { get { return this.GetChildObject<ListCollection>("Lists"); } }

        public Navigation Navigation { get { return this.GetChildObject<Navigation>("Navigation"); } }

        public RegionalSettings RegionalSettings { get { return this.GetChildObject<RegionalSettings>("RegionalSettings"); } }

        public WebCollection GetSubwebsForCurrentUser(SubwebQuery query)
        {
            return new WebCollection(this.Context, new ObjectPathMethod(this.Context, this.Path, "GetSubwebsForCurrentUser", query));
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return new Folder(this.Context, new ObjectPathMethod(this.Context, this.Path, "GetFolderByServerRelativeUrl", serverRelativeUrl));
        }

        /// <summary>The icon file name the server maps to a file name (e.g. "icdocx.png").</summary>
        public ClientResult<string> MapToIcon(string fileName, string progId, IconSize size)
        {
            ClientResult<string> result = new ClientResult<string>();
            this.Context.AddAction(new MethodAction(this.Path, "MapToIcon", new object[] { fileName, progId, size }, result.SetJson));
            return result;
        }

        /// <summary>Asks the server at once for the URL of the web that holds the given page.</summary>
        public static Uri WebUrlFromPageUrlDirect(ClientContext context, Uri pageFullUrl)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (pageFullUrl == null)
            {
                throw new ArgumentNullException("pageFullUrl");
            }

            object result = context.ExecuteDirect(new StaticMethodAction("SP.Web", "WebUrlFromPageUrl", pageFullUrl.ToString()));
            if (result == null)
            {
                throw new ServerException("The page does not belong to a web.", "System.IO.FileNotFoundException", -2147024894);
            }

            return new Uri(result.ToString(), UriKind.Absolute);
        }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        public WebCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }
    }

    /// <summary>Filter of GetSubwebsForCurrentUser (null: all subwebs).</summary>
    public class SubwebQuery : ClientValueObject
    {
        public int ConfigurationFilter { get; set; }

        public int WebTemplateFilter { get; set; }

        internal override string TypeId { get { return "SP.SubwebQuery"; } }

        internal override void WriteProperties(XmlWriter writer)
        {
            WriteProperty(writer, "ConfigurationFilter", this.ConfigurationFilter);
            WriteProperty(writer, "WebTemplateFilter", this.WebTemplateFilter);
        }
    }

    public class RegionalSettings : ClientObject
    {
        public RegionalSettings(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public uint LocaleId { get { return this.GetProperty<uint>("LocaleId"); } }

        public short AdjustHijriDays { get { return this.GetProperty<short>("AdjustHijriDays"); } }

        public short CalendarType { get { return this.GetProperty<short>("CalendarType"); } }

        public bool Time24 { get { return this.GetProperty<bool>("Time24"); } }

        public ushort Collation { get { return this.GetProperty<ushort>("Collation"); } }

        public TimeZone TimeZone { get { return this.GetChildObject<TimeZone>("TimeZone"); } }
    }

    public class TimeZone : ClientObject
    {
        public TimeZone(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public int Id { get { return this.GetProperty<int>("Id"); } }
    }

    public class Principal : ClientObject
    {
        public Principal(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public int Id { get { return this.GetProperty<int>("Id"); } }

        public string LoginName { get { return this.GetProperty<string>("LoginName"); } }

        public string Title { get { return this.GetProperty<string>("Title"); } }
    }

    public class User : Principal
    {
        public User(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        public ListCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public List GetById(Guid id)
        {
            return new List(this.Context, new ObjectPathMethod(this.Context, this.Path, "GetById", id));
        }
    }

    public class List : ClientObject
    {
        public List(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public Guid Id { get { return this.GetProperty<Guid>("Id"); } }

        public string Title { get { return this.GetProperty<string>("Title"); } }

        public bool Hidden { get { return this.GetProperty<bool>("Hidden"); } }

        public int BaseTemplate { get { return this.GetProperty<int>("BaseTemplate"); } }

        public BaseType BaseType { get { return this.GetProperty<BaseType>("BaseType"); } }

        public string DefaultViewUrl { get { return this.GetProperty<string>("DefaultViewUrl"); } }

        public string DocumentTemplateUrl { get { return this.GetProperty<string>("DocumentTemplateUrl"); } }

        public string ImageUrl { get { return this.GetProperty<string>("ImageUrl"); } }

        public string ParentWebUrl { get { return this.GetProperty<string>("ParentWebUrl"); } }

        public bool ForceCheckout { get { return this.GetProperty<bool>("ForceCheckout"); } }

        public bool EnableAttachments { get { return this.GetProperty<bool>("EnableAttachments"); } }

        public bool EnableFolderCreation { get { return this.GetProperty<bool>("EnableFolderCreation"); } }

        public bool EnableMinorVersions { get { return this.GetProperty<bool>("EnableMinorVersions"); } }

        public BasePermissions EffectiveBasePermissions { get { return this.GetProperty<BasePermissions>("EffectiveBasePermissions"); } }

        public FieldCollection Fields { get { return this.GetChildObject<FieldCollection>("Fields"); } }

        public ViewCollection Views { get { return this.GetChildObject<ViewCollection>("Views"); } }

        public View DefaultView { get { return this.GetChildObject<View>("DefaultView"); } }

        public Folder RootFolder { get { return this.GetChildObject<Folder>("RootFolder"); } }

        public ListItem GetItemById(string id)
        {
            return new ListItem(this.Context, new ObjectPathMethod(this.Context, this.Path, "GetItemById", id));
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(this.Context, new ObjectPathMethod(this.Context, this.Path, "GetItems", query));
        }

        public void Update()
        {
            this.Context.AddAction(new MethodAction(this.Path, "Update", null, null));
        }
    }

    public class Field : ClientObject
    {
        public Field(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public Guid Id { get { return this.GetProperty<Guid>("Id"); } }

        public string InternalName { get { return this.GetProperty<string>("InternalName"); } }

        public string SchemaXml { get { return this.GetProperty<string>("SchemaXml"); } }

        public string Title
        {
            get { return this.GetProperty<string>("Title"); }
            set
            {
                this.SetData("Title", value);
                this.Context.AddAction(new SetPropertyAction(this.Path, "Title", value));
            }
        }

        public void Update()
        {
            this.Context.AddAction(new MethodAction(this.Path, "Update", null, null));
        }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        public FieldCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            return new Field(this.Context, new ObjectPathMethod(this.Context, this.Path, "AddFieldAsXml", schemaXml, addToDefaultView, options));
        }

        public Field GetByInternalNameOrTitle(string strName)
        {
            return new Field(this.Context, new ObjectPathMethod(this.Context, this.Path, "GetByInternalNameOrTitle", strName));
        }
    }

    public class View : ClientObject
    {
        public View(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public Guid Id { get { return this.GetProperty<Guid>("Id"); } }

        public string Title { get { return this.GetProperty<string>("Title"); } }

        public bool DefaultView { get { return this.GetProperty<bool>("DefaultView"); } }

        public bool Hidden { get { return this.GetProperty<bool>("Hidden"); } }

        public string HtmlSchemaXml { get { return this.GetProperty<string>("HtmlSchemaXml"); } }
    }

    public class ViewCollection : ClientObjectCollection<View>
    {
        public ViewCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }
    }

    public class ListItem : ClientObject
    {
        public ListItem(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public Folder Folder { get { return this.GetChildObject<Folder>("Folder"); } }

        public Dictionary<string, object> FieldValues
        {
            get
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (string name in this.FieldNames)
                {
                    values[name] = this.GetProperty<object>(name);
                }
                return values;
            }
        }

        private IEnumerable<string> FieldNames
        {
            get { return this.LoadedNames; }
        }

        /// <summary>
        /// In this stub the indexer can only be read. CSOM's ListItem indexer also has a setter,
        /// which stores a field value for a later Update, so assigning item fields does not compile
        /// against this stub.
        /// </summary>
        public object this[string fieldName]
        {
            get { return this.GetProperty<object>(fieldName); }
        }

        public ClientResult<string> GetWOPIFrameUrl(SPWOPIFrameAction action)
        {
            ClientResult<string> result = new ClientResult<string>();
            this.Context.AddAction(new MethodAction(this.Path, "GetWOPIFrameUrl", new object[] { action }, result.SetJson));
            return result;
        }

        internal List<string> LoadedNames = new List<string>();

        internal override void LoadFromJson(object json)
        {
            base.LoadFromJson(json);
            Dictionary<string, object> data = json as Dictionary<string, object>;
            if (data != null)
            {
                foreach (string key in data.Keys)
                {
                    if (!key.StartsWith("_", StringComparison.Ordinal) && key != "Folder" && !this.LoadedNames.Contains(key))
                    {
                        this.LoadedNames.Add(key);
                    }
                }
            }
        }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        public ListItemCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public ListItemCollectionPosition ListItemCollectionPosition
        {
            get { return this.IsPropertyAvailable("ListItemCollectionPosition") ? this.GetProperty<ListItemCollectionPosition>("ListItemCollectionPosition") : null; }
        }
    }

    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }

    /// <summary>A CAML query for List.GetItems.</summary>
    public class CamlQuery : ClientValueObject
    {
        public string ViewXml { get; set; }

        public string FolderServerRelativeUrl { get; set; }

        public bool DatesInUtc { get; set; }

        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }

        internal override string TypeId { get { return "SP.CamlQuery"; } }

        internal override void WriteProperties(XmlWriter writer)
        {
            WriteProperty(writer, "DatesInUtc", this.DatesInUtc);
            WriteProperty(writer, "FolderServerRelativeUrl", this.FolderServerRelativeUrl);
            WriteProperty(writer, "ListItemCollectionPosition", this.ListItemCollectionPosition == null ? null : this.ListItemCollectionPosition.PagingInfo);
            WriteProperty(writer, "ViewXml", this.ViewXml);
        }
    }

    public class Folder : ClientObject
    {
        public Folder(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public bool Exists { get { return this.GetProperty<bool>("Exists"); } }

        public string Name { get { return this.GetProperty<string>("Name"); } }

        public string ServerRelativeUrl { get { return this.GetProperty<string>("ServerRelativeUrl"); } }

        public int ItemCount { get { return this.GetProperty<int>("ItemCount"); } }

        public FolderCollection Folders { get { return this.GetChildObject<FolderCollection>("Folders"); } }

        public ListItem ListItemAllFields { get { return this.GetChildObject<ListItem>("ListItemAllFields"); } }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        public FolderCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }
    }

    public class Navigation : ClientObject
    {
        public Navigation(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public NavigationNodeCollection QuickLaunch { get { return this.GetChildObject<NavigationNodeCollection>("QuickLaunch"); } }
    }

    public class NavigationNode : ClientObject
    {
        public NavigationNode(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public string Title { get { return this.GetProperty<string>("Title"); } }

        public string Url { get { return this.GetProperty<string>("Url"); } }

        public NavigationNodeCollection Children { get { return this.GetChildObject<NavigationNodeCollection>("Children"); } }
    }

    public class NavigationNodeCollection : ClientObjectCollection<NavigationNode>
    {
        public NavigationNodeCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }
    }

    /// <summary>Sets a property of a server object.</summary>
    internal sealed class SetPropertyAction : ClientAction
    {
        private readonly ObjectPath path;
        private readonly string name;
        private readonly object value;

        public SetPropertyAction(ObjectPath path, string name, object value)
        {
            this.path = path;
            this.name = name;
            this.value = value;
        }

        internal override void CollectPaths(Dictionary<int, ObjectPath> paths)
        {
            this.path.Collect(paths);
        }

        internal override void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement("SetProperty", ClientRuntimeContext.ClientQueryNamespace);
            writer.WriteAttributeString("Id", this.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ObjectPathId", this.path.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Name", this.name);
            writer.WriteStartElement("Parameter", ClientRuntimeContext.ClientQueryNamespace);
            ClientValueWriter.WriteValue(writer, this.value);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}

namespace Microsoft.SharePoint.Client.Utilities
{
    public enum IconSize
    {
        Size16 = 0,
        Size32 = 1,
        Size256 = 2
    }

    public enum SPWOPIFrameAction
    {
        View = 0,
        Edit = 1,
        MobileView = 2,
        InteractivePreview = 3
    }
}
