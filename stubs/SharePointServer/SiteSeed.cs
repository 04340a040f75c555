// Stand-in for the SharePoint server: the in-memory site collection and the loader of its XML seed.
//
// Seed format (see sample-seed.xml beside this file):
//
// <Site Title="Contoso"                        the site collection
//       Authentication="Windows"               Windows (default): every request is answered (default credentials);
//                                              Forms: a forms site. OPTIONS answers with X-FORMS_BASED_AUTH_REQUIRED /
//                                              X-FORMS_BASED_AUTH_RETURN_URL, and every other request without the
//                                              FedAuth cookie of a successful authentication.asmx Login is refused
//                                              with 403 and those headers
//       FormsUser="alice" FormsPassword="secret"   the forms login (Authentication="Forms")
//       UserId="7" UserLogin="i:0#.w|contoso\alice" UserTitle="Alice Smith" UserAccount="contoso\alice"
//                                              the current user
//       ServerVersion="15.0.4569.1000" Lcid="1033">
//   <Followed Url="/sites/team" Name="Team" />   a site the user follows (SocialFollowingManager), URL server-relative
//   <Resource Url="/_layouts/15/images/icdocx.png" Base64="..." />   a plain file served by GET (icons, navigation XML);
//   <Resource Url="/_catalogs/masterpage/SharxXNavigation.xml"><Vertical>...</Vertical></Resource>  or inline XML/text
//   <Icon Extension="docx" Image="icdocx.png" />  what Web.MapToIcon answers for an extension (default "icgen.gif")
//   <Web Url="/" Title="Root" Template="STS#0" QuickLaunch="true" Id="{guid}">   the root web; Web nests sub-webs
//     <QuickLaunch><Node Title="Documents" Url="/Shared Documents/Forms/AllItems.aspx"><Node .../></Node></QuickLaunch>
//     <List Title="Documents" Url="Shared Documents" Template="101" Id="{guid}" Hidden="false"
//           EnableAttachments="false" Description="...">       Template 101 = library (BaseType 1), else a list (0)
//       <Field Name="Status" Type="Choice" DisplayName="Status" ...><CHOICES><CHOICE>Open</CHOICE></CHOICES></Field>
//                                              fields in SharePoint's own schema XML, handed out as written (ID, StaticName
//                                              are added when missing); the base fields (ID, Title, FileRef,
//                                              FileLeafRef, FSObjType, Modified, Created, Author, Editor, ...) are added
//       <View DisplayName="All Items" Url="Lists/Tasks/AllItems.aspx" DefaultView="TRUE">
//         <Query><Where>...</Where><OrderBy>...</OrderBy></Query><ViewFields><FieldRef Name="Title" /></ViewFields>
//         <RowLimit Paged="TRUE">30</RowLimit></View>          Views.asmx schema; Name (the view's GUID) added when missing
//       <ContentType ID="0x0101..." Name="Document" Description="" DocumentTemplate="template.dotx" />
//       <Folder Name="Reports" [field attributes]>             a folder; folders nest
//         <File Name="plan.docx" Title="Plan" CheckoutUser="7;#Alice Smith" _CheckinComment="first draft"
//               Content="text of the file" | Base64="..." />  a document; attributes are its field values
//       </Folder>
//       <Item ID="1" Title="Buy paper" Status="Open" DueDate="2024-03-01T00:00:00Z" Customer="2;#Fabrikam"
//             AssignedTo="7;#Alice Smith">                     an item; attributes are its field values, in the form
//                                              GetListItems hands them (lookup and user "id;#text", dates ISO 8601)
//         <Attachment Name="note.txt" Content="..." | Base64="..." />
//       </Item>
//     </List>
//     <Web Url="/sub" ...> ... </Web>
//   </Web>
// </Site>
//
// Item IDs, Created/Modified, Author/Editor and the GUIDs not given are filled in. File and folder URLs come from the
// list URL and the nesting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SharePointStandIn
{
    /// <summary>How the site authenticates its callers.</summary>
    public enum SiteAuthentication
    {
        Windows,
        Forms
    }

    /// <summary>The site collection held in memory.</summary>
    public class SiteModel
    {
        public SiteModel()
        {
            this.Followed = new List<KeyValuePair<string, string>>();
            this.Resources = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            this.Icons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string Title { get; set; }

        public SiteAuthentication Authentication { get; set; }

        public string FormsUser { get; set; }

        public string FormsPassword { get; set; }

        public int UserId { get; set; }

        public string UserLogin { get; set; }

        public string UserTitle { get; set; }

        public string UserAccount { get; set; }

        public string ServerVersion { get; set; }

        public int Lcid { get; set; }

        public WebModel RootWeb { get; set; }

        /// <summary>Followed sites: server-relative URL and name.</summary>
        public List<KeyValuePair<string, string>> Followed { get; private set; }

        /// <summary>Plain files by server-relative URL.</summary>
        public Dictionary<string, byte[]> Resources { get; private set; }

        /// <summary>Icon file names by extension.</summary>
        public Dictionary<string, string> Icons { get; private set; }

        /// <summary>The current user as a user field value ("id;#title").</summary>
        public string UserValue
        {
            get { return this.UserId + ";#" + this.UserTitle; }
        }

        /// <summary>All webs, the root first.</summary>
        public IEnumerable<WebModel> AllWebs
        {
            get { return this.RootWeb.Descendants(); }
        }

        /// <summary>The deepest web whose URL starts the given server-relative path (null: none).</summary>
        public WebModel FindWeb(string serverRelativePath)
        {
            WebModel found = null;
            foreach (WebModel web in this.AllWebs)
            {
                if (IsUnder(serverRelativePath, web.ServerRelativeUrl) && (found == null || web.ServerRelativeUrl.Length > found.ServerRelativeUrl.Length))
                {
                    found = web;
                }
            }

            return found;
        }

        /// <summary>The list or item at a server-relative URL (a file, folder or attachment).</summary>
        public ItemModel FindItem(string serverRelativeUrl, out ListModel list)
        {
            foreach (WebModel web in this.AllWebs)
            {
                foreach (ListModel candidate in web.Lists)
                {
                    ItemModel item = candidate.Items.FirstOrDefault(i => string.Equals(i.FileRef, serverRelativeUrl, StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        list = candidate;
                        return item;
                    }
                }
            }

            list = null;
            return null;
        }

        internal static bool IsUnder(string path, string parent)
        {
            parent = parent.TrimEnd('/');
            return parent.Length == 0 || string.Equals(path, parent, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(parent + "/", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>A web: its lists, sub-webs and Quick Launch.</summary>
    public class WebModel
    {
        public WebModel()
        {
            this.Lists = new List<ListModel>();
            this.Webs = new List<WebModel>();
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public string ServerRelativeUrl { get; set; }

        public string WebTemplate { get; set; }

        public bool QuickLaunchEnabled { get; set; }

        public WebModel Parent { get; set; }

        public List<ListModel> Lists { get; private set; }

        public List<WebModel> Webs { get; private set; }

        /// <summary>The Quick Launch nodes as the seed wrote them (Node elements with Title and Url).</summary>
        public XElement QuickLaunch { get; set; }

        public IEnumerable<WebModel> Descendants()
        {
            yield return this;
            foreach (WebModel web in this.Webs)
            {
                foreach (WebModel descendant in web.Descendants())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>A list by its GUID (with or without braces) or its title.</summary>
        public ListModel FindList(string listName)
        {
            if (string.IsNullOrEmpty(listName))
            {
                return null;
            }

            Guid id;
            if (Guid.TryParse(listName, out id))
            {
                return this.Lists.FirstOrDefault(l => l.Id == id);
            }

            return this.Lists.FirstOrDefault(l => string.Equals(l.Title, listName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A list or document library.</summary>
    public class ListModel
    {
        public ListModel()
        {
            this.Fields = new List<XElement>();
            this.Views = new List<XElement>();
            this.ContentTypes = new List<XElement>();
            this.Items = new List<ItemModel>();
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>Server-relative URL of the root folder.</summary>
        public string RootFolder { get; set; }

        public int BaseTemplate { get; set; }

        public int BaseType
        {
            get { return this.BaseTemplate == 101 || this.BaseTemplate == 109 || this.BaseTemplate == 119 ? 1 : 0; }
        }

        public bool Hidden { get; set; }

        public bool EnableAttachments { get; set; }

        public WebModel Web { get; set; }

        /// <summary>Field schema elements (Field).</summary>
        public List<XElement> Fields { get; private set; }

        /// <summary>View elements in the Views.asmx schema.</summary>
        public List<XElement> Views { get; private set; }

        /// <summary>ContentType elements (ID, Name, Description, DocumentTemplate).</summary>
        public List<XElement> ContentTypes { get; private set; }

        /// <summary>Items, folders and files in the order they were made.</summary>
        public List<ItemModel> Items { get; private set; }

        public int NextId { get; set; }

        public XElement DefaultView
        {
            get { return this.Views.FirstOrDefault(v => (string)v.Attribute("DefaultView") == "TRUE") ?? this.Views.FirstOrDefault(); }
        }

        public XElement FindField(string name)
        {
            return this.Fields.FirstOrDefault(f => string.Equals((string)f.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>An item, folder or file: its field values, content and attachments.</summary>
    public class ItemModel
    {
        public ItemModel()
        {
            this.Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.Attachments = new List<KeyValuePair<string, byte[]>>();
        }

        public int Id { get; set; }

        public bool IsFolder { get; set; }

        /// <summary>Server-relative URL (files and folders; items: {root folder}/{id}_.000).</summary>
        public string FileRef { get; set; }

        /// <summary>Field values by internal name, as GetListItems hands them.</summary>
        public Dictionary<string, string> Values { get; private set; }

        /// <summary>The file's bytes (documents only).</summary>
        public byte[] Content { get; set; }

        public List<KeyValuePair<string, byte[]>> Attachments { get; private set; }

        public string this[string name]
        {
            get
            {
                string value;
                return this.Values.TryGetValue(name, out value) ? value : null;
            }

            set
            {
                this.Values[name] = value;
            }
        }
    }

    /// <summary>Reads a seed into a <see cref="SiteModel"/>.</summary>
    public static class SiteSeed
    {
        /// <summary>The fields every list has, added to the seed's own.</summary>
        private static readonly string[][] BaseFields =
        {
            new[] { "ID", "Counter", "ID" },
            new[] { "Title", "Text", "Title" },
            new[] { "FileRef", "Lookup", "URL Path" },
            new[] { "FileLeafRef", "File", "Name" },
            new[] { "FileDirRef", "Lookup", "Path" },
            new[] { "FSObjType", "Lookup", "Item Type" },
            new[] { "Created", "DateTime", "Created" },
            new[] { "Modified", "DateTime", "Modified" },
            new[] { "Author", "User", "Created By" },
            new[] { "Editor", "User", "Modified By" },
            new[] { "ContentTypeId", "ContentTypeId", "Content Type ID" },
            new[] { "UniqueId", "Lookup", "Unique Id" },
            new[] { "Attachments", "Attachments", "Attachments" },
            new[] { "CheckoutUser", "User", "Checked Out To" },
            new[] { "_CheckinComment", "Lookup", "Check In Comment" },
            new[] { "_UIVersionString", "Text", "Version" },
            new[] { "File_x0020_Size", "Lookup", "File Size" },
            new[] { "DocIcon", "Computed", "Type" },
            new[] { "FileSizeDisplay", "Computed", "File Size" },
            new[] { "LinkTitle", "Computed", "Title" },
            new[] { "LinkFilename", "Computed", "Name" },
        };

        public static SiteModel Load(string seedXml)
        {
            XElement root = XDocument.Parse(seedXml).Root;
            SiteModel site = new SiteModel
            {
                Title = (string)root.Attribute("Title") ?? "Site",
                Authentication = string.Equals((string)root.Attribute("Authentication"), "Forms", StringComparison.OrdinalIgnoreCase) ? SiteAuthentication.Forms : SiteAuthentication.Windows,
                FormsUser = (string)root.Attribute("FormsUser"),
                FormsPassword = (string)root.Attribute("FormsPassword"),
                UserId = (int?)root.Attribute("UserId") ?? 1,
                UserLogin = (string)root.Attribute("UserLogin") ?? "i:0#.w|contoso\\user",
                UserTitle = (string)root.Attribute("UserTitle") ?? "User",
                UserAccount = (string)root.Attribute("UserAccount") ?? "contoso\\user",
                ServerVersion = (string)root.Attribute("ServerVersion") ?? "15.0.4569.1000",
                Lcid = (int?)root.Attribute("Lcid") ?? 1033,
            };

            foreach (XElement followed in root.Elements("Followed"))
            {
                site.Followed.Add(new KeyValuePair<string, string>((string)followed.Attribute("Url"), (string)followed.Attribute("Name")));
            }

            foreach (XElement resource in root.Elements("Resource"))
            {
                site.Resources[(string)resource.Attribute("Url")] = ReadContent(resource);
            }

            foreach (XElement icon in root.Elements("Icon"))
            {
                site.Icons[(string)icon.Attribute("Extension")] = (string)icon.Attribute("Image");
            }

            site.RootWeb = LoadWeb(site, root.Element("Web"), null);
            return site;
        }

        /// <summary>Bytes of a file, attachment or resource: Base64, Content, inline XML or text.</summary>
        internal static byte[] ReadContent(XElement element)
        {
            string base64 = (string)element.Attribute("Base64");
            if (base64 != null)
            {
                return Convert.FromBase64String(base64);
            }

            string content = (string)element.Attribute("Content");
            if (content == null)
            {
                XElement inline = element.Elements().FirstOrDefault();
                content = inline != null ? inline.ToString() : element.Value;
            }

            return Encoding.UTF8.GetBytes(content);
        }

        private static WebModel LoadWeb(SiteModel site, XElement element, WebModel parent)
        {
            WebModel web = new WebModel
            {
                Id = (Guid?)element.Attribute("Id") ?? Guid.NewGuid(),
                Title = (string)element.Attribute("Title") ?? string.Empty,
                ServerRelativeUrl = (string)element.Attribute("Url") ?? "/",
                WebTemplate = (string)element.Attribute("Template") ?? "STS",
                QuickLaunchEnabled = (bool?)element.Attribute("QuickLaunch") ?? true,
                QuickLaunch = element.Element("QuickLaunch"),
                Parent = parent,
            };

            foreach (XElement listElement in element.Elements("List"))
            {
                web.Lists.Add(LoadList(site, web, listElement));
            }

            foreach (XElement webElement in element.Elements("Web"))
            {
                web.Webs.Add(LoadWeb(site, webElement, web));
            }

            return web;
        }

        private static ListModel LoadList(SiteModel site, WebModel web, XElement element)
        {
            ListModel list = new ListModel
            {
                Id = (Guid?)element.Attribute("Id") ?? Guid.NewGuid(),
                Title = (string)element.Attribute("Title"),
                Description = (string)element.Attribute("Description") ?? string.Empty,
                RootFolder = web.ServerRelativeUrl.TrimEnd('/') + "/" + ((string)element.Attribute("Url") ?? (string)element.Attribute("Title")),
                BaseTemplate = (int?)element.Attribute("Template") ?? 100,
                Hidden = (bool?)element.Attribute("Hidden") ?? false,
                EnableAttachments = (bool?)element.Attribute("EnableAttachments") ?? true,
                Web = web,
                NextId = 1,
            };

            foreach (string[] baseField in BaseFields)
            {
                list.Fields.Add(new XElement("Field", new XAttribute("Name", baseField[0]), new XAttribute("Type", baseField[1]), new XAttribute("DisplayName", baseField[2])));
            }

            foreach (XElement field in element.Elements("Field"))
            {
                XElement existing = list.FindField((string)field.Attribute("Name"));
                if (existing != null)
                {
                    list.Fields.Remove(existing);
                }

                list.Fields.Add(new XElement(field));
            }

            foreach (XElement field in list.Fields)
            {
                if (field.Attribute("ID") == null)
                {
                    field.SetAttributeValue("ID", Guid.NewGuid().ToString("B"));
                }

                if (field.Attribute("StaticName") == null)
                {
                    field.SetAttributeValue("StaticName", (string)field.Attribute("Name"));
                }
            }

            foreach (XElement view in element.Elements("View"))
            {
                XElement copy = new XElement(view);
                if (copy.Attribute("Name") == null)
                {
                    copy.SetAttributeValue("Name", Guid.NewGuid().ToString("B").ToUpperInvariant());
                }

                list.Views.Add(copy);
            }

            foreach (XElement contentType in element.Elements("ContentType"))
            {
                list.ContentTypes.Add(new XElement(contentType));
            }

            LoadChildren(site, list, element, list.RootFolder);
            return list;
        }

        private static void LoadChildren(SiteModel site, ListModel list, XElement parent, string folderUrl)
        {
            foreach (XElement element in parent.Elements())
            {
                if (element.Name != "Folder" && element.Name != "File" && element.Name != "Item")
                {
                    continue;
                }

                ItemModel item = new ItemModel { IsFolder = element.Name == "Folder" };
                item.Id = (int?)element.Attribute("ID") ?? list.NextId;
                list.NextId = Math.Max(list.NextId, item.Id + 1);
                string name = (string)element.Attribute("Name") ?? item.Id + "_.000";
                item.FileRef = folderUrl + "/" + name;

                foreach (XAttribute attribute in element.Attributes())
                {
                    if (attribute.Name != "Name" && attribute.Name != "Content" && attribute.Name != "Base64" && attribute.Name != "ID")
                    {
                        item[attribute.Name.LocalName] = attribute.Value;
                    }
                }

                if (element.Name == "File")
                {
                    item.Content = ReadContent(element);
                }

                foreach (XElement attachment in element.Elements("Attachment"))
                {
                    item.Attachments.Add(new KeyValuePair<string, byte[]>((string)attachment.Attribute("Name"), ReadContent(attachment)));
                }

                Stamp(site, list, item, name, DateTime.UtcNow);
                list.Items.Add(item);

                if (item.IsFolder)
                {
                    LoadChildren(site, list, element, item.FileRef);
                }
            }
        }

        /// <summary>Fills the computed fields of an item (ID, FileRef, FSObjType, dates, users, icon) that are not set.</summary>
        internal static void Stamp(SiteModel site, ListModel list, ItemModel item, string name, DateTime now)
        {
            string stamp = now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            item["ID"] = item.Id.ToString(CultureInfo.InvariantCulture);
            item["FileLeafRef"] = name;
            item["FileRef"] = item.FileRef.TrimStart('/');
            item["FileDirRef"] = item.FileRef.Substring(0, item.FileRef.LastIndexOf('/')).TrimStart('/');
            item["FSObjType"] = item.IsFolder ? "1" : "0";
            if (item["Created"] == null)
            {
                item["Created"] = stamp;
            }

            if (item["Modified"] == null)
            {
                item["Modified"] = stamp;
            }

            if (item["Author"] == null)
            {
                item["Author"] = site.UserValue;
            }

            if (item["Editor"] == null)
            {
                item["Editor"] = site.UserValue;
            }

            if (item["UniqueId"] == null)
            {
                item["UniqueId"] = Guid.NewGuid().ToString("B");
            }

            if (item["ContentTypeId"] == null)
            {
                item["ContentTypeId"] = item.IsFolder ? "0x0120" : list.BaseType == 1 ? "0x0101" : "0x01";
            }

            if (item["_UIVersionString"] == null)
            {
                item["_UIVersionString"] = "1.0";
            }

            if (list.BaseType == 1 && item["Title"] == null && !item.IsFolder)
            {
                item["Title"] = System.IO.Path.GetFileNameWithoutExtension(name);
            }

            if (item.Content != null)
            {
                item["File_x0020_Size"] = item.Content.Length.ToString(CultureInfo.InvariantCulture);
                item["DocIcon"] = System.IO.Path.GetExtension(name).TrimStart('.');
            }

            item["Attachments"] = item.Attachments.Count > 0 ? "1" : "0";
        }
    }
}
