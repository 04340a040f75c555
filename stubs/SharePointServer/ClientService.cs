// Stand-in for the SharePoint server: client.svc/ProcessQuery in the CSOM stand-in's request format (XML in, JSON out).
// The object paths of the request are resolved to the site's objects, the actions (Query, Method, StaticMethod,
// SetProperty) run in order, and the answer is [header, actionId, result, ...] as CSOM reads it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace SharePointStandIn
{
    /// <summary>Runs the actions of a ProcessQuery request against the site and answers their results as JSON.</summary>
    internal static class ClientService
    {
        private static readonly XNamespace Q = "http://schemas.microsoft.com/sharepoint/clientquery/2009";

        public static Reply ProcessQuery(SharePointServer server, WebModel web, string requestXml)
        {
            var header = new Dictionary<string, object> { { "SchemaVersion", "15.0.0.0" }, { "LibraryVersion", server.Site.ServerVersion }, { "ErrorInfo", null } };
            var answer = new List<object> { header };
            var context = new Context(server, web, XElement.Parse(requestXml));
            try
            {
                foreach (XElement action in context.Request.Element(Q + "Actions").Elements())
                {
                    context.Run(action, answer);
                }
            }
            catch (ServerError error)
            {
                header["ErrorInfo"] = new Dictionary<string, object> { { "ErrorMessage", error.Message }, { "ErrorCode", error.Code }, { "ErrorTypeName", error.TypeName } };
                answer.RemoveRange(1, answer.Count - 1);
            }

            return new Reply(200, "application/json", new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(answer));
        }

        /// <summary>An error CSOM reports as a ServerException.</summary>
        internal sealed class ServerError : Exception
        {
            public ServerError(string message, string typeName, int code)
                : base(message)
            {
                this.TypeName = typeName;
                this.Code = code;
            }

            public string TypeName { get; private set; }

            public int Code { get; private set; }
        }

        /// <summary>The site's objects as CSOM names them.</summary>
        private sealed class RequestContext { }

        private sealed class Lists { public WebModel Web; }

        private sealed class Webs { public List<WebModel> Items; }

        private sealed class Fields { public ListModel List; }

        private sealed class FieldObject { public ListModel List; public XElement Schema; }

        private sealed class Views { public ListModel List; }

        private sealed class ViewObject { public ListModel List; public XElement Schema; }

        private sealed class FolderObject { public ListModel List; public string Url; public ItemModel Item; }

        private sealed class Folders { public List<FolderObject> Items; }

        private sealed class ItemObject { public ListModel List; public ItemModel Item; }

        private sealed class Items { public List<ItemObject> Rows; }

        private sealed class UserObject { }

        private sealed class Regional { }

        private sealed class TimeZoneObject { }

        private sealed class Navigation { public WebModel Web; }

        private sealed class NavNodes { public IEnumerable<XElement> Nodes; }

        private sealed class NavNode { public XElement Node; }

        private sealed class SearchExecutor { }

        private sealed class FollowingManager { }

        private sealed class Context
        {
            private readonly SharePointServer server;
            private readonly WebModel web;
            private readonly Dictionary<string, XElement> paths;
            private readonly Dictionary<string, object> resolved = new Dictionary<string, object>();

            public Context(SharePointServer server, WebModel web, XElement request)
            {
                this.server = server;
                this.web = web;
                this.Request = request;
                this.paths = request.Element(Q + "ObjectPaths").Elements().ToDictionary(e => (string)e.Attribute("Id"));
            }

            public XElement Request { get; private set; }

            private SiteModel Site
            {
                get { return this.server.Site; }
            }

            public void Run(XElement action, List<object> answer)
            {
                string id = (string)action.Attribute("Id");
                switch (action.Name.LocalName)
                {
                    case "Query":
                        object target = this.Resolve((string)action.Attribute("ObjectPathId"));
                        answer.Add(int.Parse(id, CultureInfo.InvariantCulture));
                        answer.Add(target == null ? null : this.Serialize(target, action.Element(Q + "Query"), action.Element(Q + "ChildItemQuery")));
                        break;
                    case "Method":
                        object result = this.Call(this.Resolve((string)action.Attribute("ObjectPathId")), (string)action.Attribute("Name"), this.Parameters(action));
                        if (result != null)
                        {
                            answer.Add(int.Parse(id, CultureInfo.InvariantCulture));
                            answer.Add(result);
                        }

                        break;
                    case "StaticMethod":
                        // SP.Web.WebUrlFromPageUrl: the URL of the web holding the page.
                        Uri page = new Uri((string)this.Parameters(action)[0]);
                        WebModel pageWeb = this.Site.FindWeb(Uri.UnescapeDataString(page.AbsolutePath));
                        answer.Add(int.Parse(id, CultureInfo.InvariantCulture));
                        answer.Add(pageWeb == null ? null : this.server.Host + pageWeb.ServerRelativeUrl.TrimEnd('/'));
                        break;
                    case "SetProperty":
                        FieldObject field = this.Resolve((string)action.Attribute("ObjectPathId")) as FieldObject;
                        if (field != null && (string)action.Attribute("Name") == "Title")
                        {
                            field.Schema.SetAttributeValue("DisplayName", (string)this.Value(action.Element(Q + "Parameter")));
                        }

                        break;
                }
            }

            /// <summary>The object an object path names (null: no such object).</summary>
            private object Resolve(string pathId)
            {
                object value;
                if (this.resolved.TryGetValue(pathId, out value))
                {
                    return value;
                }

                XElement path = this.paths[pathId];
                string name = (string)path.Attribute("Name");
                switch (path.Name.LocalName)
                {
                    case "StaticProperty":
                        value = new RequestContext();
                        break;
                    case "Constructor":
                        value = ((string)path.Attribute("TypeId")).EndsWith("SearchExecutor", StringComparison.Ordinal) ? (object)new SearchExecutor() : new FollowingManager();
                        break;
                    case "Property":
                        value = this.Property(this.Resolve((string)path.Attribute("ParentId")), name);
                        break;
                    case "Method":
                        value = this.Call(this.Resolve((string)path.Attribute("ParentId")), name, this.Parameters(path));
                        break;
                    case "Identity":
                        value = this.Identity(name);
                        break;
                }

                this.resolved[pathId] = value;
                return value;
            }

            private object Identity(string identity)
            {
                string[] parts = identity.Split(new[] { '|' }, 2);
                if (parts[0] == "web")
                {
                    return this.Site.AllWebs.FirstOrDefault(w => w.ServerRelativeUrl == parts[1]);
                }

                return this.Site.AllWebs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id.ToString() == parts[1]);
            }

            private List<object> Parameters(XElement element)
            {
                XElement parameters = element.Element(Q + "Parameters");
                return parameters == null ? new List<object>() : parameters.Elements().Select(this.Value).ToList();
            }

            /// <summary>A parameter value: string, Guid, Boolean, Enum/Int32, Null, an object path or a value object's properties.</summary>
            private object Value(XElement parameter)
            {
                if (parameter.Attribute("ObjectPathId") != null)
                {
                    return this.Resolve((string)parameter.Attribute("ObjectPathId"));
                }

                if (parameter.Attribute("TypeId") != null)
                {
                    return parameter.Elements(Q + "Property").ToDictionary(p => (string)p.Attribute("Name"), this.Value);
                }

                switch ((string)parameter.Attribute("Type"))
                {
                    case "Null":
                        return null;
                    case "Guid":
                        return Guid.Parse(parameter.Value);
                    case "Boolean":
                        return parameter.Value == "true";
                    case "Enum":
                    case "Int32":
                        return long.Parse(parameter.Value, CultureInfo.InvariantCulture);
                    case "Array":
                        return parameter.Elements(Q + "Object").Select(this.Value).ToList();
                    default:
                        return parameter.Value;
                }
            }

            private object Property(object target, string name)
            {
                if (target is RequestContext && name == "Web")
                {
                    return this.web;
                }

                WebModel web = target as WebModel;
                if (web != null)
                {
                    switch (name)
                    {
                        case "CurrentUser": return new UserObject();
                        case "Lists": return new Lists { Web = web };
                        case "Navigation": return new Navigation { Web = web };
                        case "RegionalSettings": return new Regional();
                    }
                }

                if (target is Regional && name == "TimeZone")
                {
                    return new TimeZoneObject();
                }

                Navigation navigation = target as Navigation;
                if (navigation != null && name == "QuickLaunch")
                {
                    return new NavNodes { Nodes = navigation.Web.QuickLaunch == null ? Enumerable.Empty<XElement>() : navigation.Web.QuickLaunch.Elements("Node") };
                }

                NavNode node = target as NavNode;
                if (node != null && name == "Children")
                {
                    return new NavNodes { Nodes = node.Node.Elements("Node") };
                }

                ListModel list = target as ListModel;
                if (list != null)
                {
                    switch (name)
                    {
                        case "Fields": return new Fields { List = list };
                        case "Views": return new Views { List = list };
                        case "DefaultView": return list.DefaultView == null ? null : new ViewObject { List = list, Schema = list.DefaultView };
                        case "RootFolder": return new FolderObject { List = list, Url = list.RootFolder };
                    }
                }

                FolderObject folder = target as FolderObject;
                if (folder != null)
                {
                    switch (name)
                    {
                        case "Folders":
                            return new Folders
                            {
                                Items = folder.List.Items.Where(i => i.IsFolder && string.Equals("/" + i["FileDirRef"], folder.Url, StringComparison.OrdinalIgnoreCase))
                                    .Select(i => new FolderObject { List = folder.List, Url = i.FileRef, Item = i }).ToList()
                            };
                        case "ListItemAllFields":
                            return folder.Item == null ? null : new ItemObject { List = folder.List, Item = folder.Item };
                    }
                }

                ItemObject item = target as ItemObject;
                if (item != null && name == "Folder")
                {
                    return item.Item.IsFolder ? new FolderObject { List = item.List, Url = item.Item.FileRef, Item = item.Item } : null;
                }

                throw new ServerError("Property '" + name + "' is not supported here.", "System.NotSupportedException", -1);
            }

            private object Call(object target, string name, List<object> parameters)
            {
                WebModel web = target as WebModel;
                if (web != null)
                {
                    switch (name)
                    {
                        case "GetSubwebsForCurrentUser":
                            return new Webs { Items = web.Webs };
                        case "GetFolderByServerRelativeUrl":
                            return this.FindFolder((string)parameters[0]);
                        case "MapToIcon":
                            string icon;
                            string extension = ((string)parameters[0]).TrimStart('.');
                            return this.Site.Icons.TryGetValue(extension, out icon) ? icon : "icgen.gif";
                    }
                }

                Lists lists = target as Lists;
                if (lists != null && name == "GetById")
                {
                    ListModel list = lists.Web.Lists.FirstOrDefault(l => l.Id == (Guid)parameters[0]);
                    if (list == null)
                    {
                        throw new ServerError("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.", "System.ArgumentException", -2147024809);
                    }

                    return list;
                }

                ListModel owner = target as ListModel;
                if (owner != null)
                {
                    switch (name)
                    {
                        case "GetItemById":
                            ItemModel item = owner.Items.FirstOrDefault(i => i.Id.ToString(CultureInfo.InvariantCulture) == Convert.ToString(parameters[0], CultureInfo.InvariantCulture));
                            if (item == null)
                            {
                                throw new ServerError("Item does not exist. It may have been deleted by another user.", "System.ArgumentException", -2147024809);
                            }

                            return new ItemObject { List = owner, Item = item };
                        case "Update":
                            return null;
                    }
                }

                Fields fields = target as Fields;
                if (fields != null && name == "AddFieldAsXml")
                {
                    return AddField(fields.List, XElement.Parse((string)parameters[0]), (bool)parameters[1]);
                }

                if (fields != null && name == "GetByInternalNameOrTitle")
                {
                    XElement schema = fields.List.Fields.FirstOrDefault(f => (string)f.Attribute("Name") == (string)parameters[0] || (string)f.Attribute("DisplayName") == (string)parameters[0]);
                    return schema == null ? null : new FieldObject { List = fields.List, Schema = schema };
                }

                if (target is FieldObject && name == "Update")
                {
                    return null;
                }

                ItemObject itemObject = target as ItemObject;
                if (itemObject != null && name == "GetWOPIFrameUrl")
                {
                    string listWeb = this.server.Host + itemObject.List.Web.ServerRelativeUrl.TrimEnd('/');
                    return listWeb + "/_layouts/15/WopiFrame.aspx?sourcedoc=" + Uri.EscapeDataString(itemObject.Item["UniqueId"]) + "&action=interactivepreview";
                }

                if (target is SearchExecutor && name == "ExecuteQuery")
                {
                    return this.Search((Dictionary<string, object>)parameters[0]);
                }

                if (target is FollowingManager && name == "GetFollowed")
                {
                    return this.Site.Followed.Select(f => new Dictionary<string, object>
                    {
                        { "ActorType", 2 }, { "Name", f.Value }, { "Uri", this.server.Host + f.Key }, { "Id", f.Key },
                    }).ToList();
                }

                throw new ServerError("Method '" + name + "' is not supported here.", "System.NotSupportedException", -1);
            }

            private FolderObject FindFolder(string serverRelativeUrl)
            {
                string url = serverRelativeUrl.TrimEnd('/');
                foreach (ListModel list in this.Site.AllWebs.SelectMany(w => w.Lists))
                {
                    if (string.Equals(list.RootFolder, url, StringComparison.OrdinalIgnoreCase))
                    {
                        return new FolderObject { List = list, Url = list.RootFolder };
                    }

                    ItemModel folder = list.Items.FirstOrDefault(i => i.IsFolder && string.Equals(i.FileRef, url, StringComparison.OrdinalIgnoreCase));
                    if (folder != null)
                    {
                        return new FolderObject { List = list, Url = folder.FileRef, Item = folder };
                    }
                }

                throw new ServerError("File Not Found.", "System.IO.FileNotFoundException", -2147024894);
            }

            /// <summary>AddFieldAsXml: the field joins the list (a free internal name from the hint), and its default view when asked.</summary>
            private static FieldObject AddField(ListModel list, XElement schema, bool addToDefaultView)
            {
                string name = (string)schema.Attribute("Name") ?? (string)schema.Attribute("DisplayName");
                string unique = name;
                for (int i = 0; list.FindField(unique) != null; i++)
                {
                    unique = name + i.ToString(CultureInfo.InvariantCulture);
                }

                schema.SetAttributeValue("Name", unique);
                schema.SetAttributeValue("StaticName", unique);
                if (schema.Attribute("ID") == null)
                {
                    schema.SetAttributeValue("ID", Guid.NewGuid().ToString("B"));
                }

                list.Fields.Add(schema);
                if (addToDefaultView && list.DefaultView != null)
                {
                    XElement viewFields = list.DefaultView.Element("ViewFields");
                    if (viewFields == null)
                    {
                        viewFields = new XElement("ViewFields");
                        list.DefaultView.Add(viewFields);
                    }

                    viewFields.Add(new XElement("FieldRef", new XAttribute("Name", unique)));
                }

                return new FieldObject { List = list, Schema = schema };
            }

            /// <summary>Keyword query: the site's documents that match its text, template terms and sort.</summary>
            private object Search(Dictionary<string, object> query)
            {
                string template = (Convert.ToString(query["QueryTemplate"]) ?? string.Empty).Replace("{User.AccountName}", this.Site.UserAccount);
                string text = Convert.ToString(query["QueryText"]);
                int rowLimit = Convert.ToInt32(query["RowLimit"], CultureInfo.InvariantCulture);
                var rows = SearchService.Match(this.Site, text, template, null)
                    .OrderByDescending(r => r.Item["Modified"], StringComparer.Ordinal)
                    .Take(rowLimit > 0 ? rowLimit : 50)
                    .Select(r => SearchService.Properties(this.server, r.List, r.Item))
                    .ToList();
                return new Dictionary<string, object>
                {
                    { "_Child_Items_", new List<object> { new Dictionary<string, object> { { "TableType", "RelevantResults" }, { "RowCount", rows.Count }, { "ResultRows", rows } } } },
                };
            }

            /// <summary>The JSON of an object for a Query: the scalar properties asked (or all), child objects and collection items.</summary>
            private Dictionary<string, object> Serialize(object target, XElement query, XElement childItemQuery)
            {
                var data = new Dictionary<string, object>();
                string identity = target is WebModel ? "web|" + ((WebModel)target).ServerRelativeUrl : target is ListModel ? "list|" + ((ListModel)target).Id : null;
                if (identity != null)
                {
                    data["_ObjectIdentity_"] = identity;
                }

                if (query != null)
                {
                    if ((string)query.Attribute("SelectAllProperties") == "true")
                    {
                        foreach (KeyValuePair<string, object> scalar in this.Scalars(target, null))
                        {
                            data[scalar.Key] = scalar.Value;
                        }
                    }

                    foreach (XElement property in query.Element(Q + "Properties").Elements(Q + "Property"))
                    {
                        string name = (string)property.Attribute("Name");
                        if ((string)property.Attribute("ScalarProperty") == "true")
                        {
                            data[name] = this.Scalars(target, name).Select(p => p.Value).FirstOrDefault();
                        }
                        else
                        {
                            object child = this.Property(target, name);
                            data[name] = child == null ? null : this.Serialize(child, property.Element(Q + "Query"), property.Element(Q + "ChildItemQuery"));
                        }
                    }
                }

                IEnumerable children = this.Children(target);
                if (children != null)
                {
                    data["_Child_Items_"] = children.Cast<object>().Select(c => this.Serialize(c, childItemQuery, null)).ToList();
                }

                return data;
            }

            private IEnumerable Children(object target)
            {
                if (target is Lists) return ((Lists)target).Web.Lists;
                if (target is Webs) return ((Webs)target).Items;
                if (target is Fields) return ((Fields)target).List.Fields.Select(f => new FieldObject { List = ((Fields)target).List, Schema = f }).ToList();
                if (target is Views) return ((Views)target).List.Views.Select(v => new ViewObject { List = ((Views)target).List, Schema = v }).ToList();
                if (target is Folders) return ((Folders)target).Items;
                if (target is Items) return ((Items)target).Rows;
                if (target is NavNodes) return ((NavNodes)target).Nodes.Select(n => new NavNode { Node = n }).ToList();
                return null;
            }

            /// <summary>The scalar properties of an object (one by name, or all).</summary>
            private IEnumerable<KeyValuePair<string, object>> Scalars(object target, string only)
            {
                var values = new Dictionary<string, Func<object>>();
                WebModel web = target as WebModel;
                if (web != null)
                {
                    values["Id"] = () => web.Id;
                    values["Title"] = () => web.Title;
                    values["ServerRelativeUrl"] = () => web.ServerRelativeUrl;
                    values["Url"] = () => this.server.Host + web.ServerRelativeUrl.TrimEnd('/');
                    values["WebTemplate"] = () => web.WebTemplate.Split('#')[0];
                    values["QuickLaunchEnabled"] = () => web.QuickLaunchEnabled;
                }

                if (target is UserObject)
                {
                    values["Id"] = () => this.Site.UserId;
                    values["LoginName"] = () => this.Site.UserLogin;
                    values["Title"] = () => this.Site.UserTitle;
                }

                if (target is Regional)
                {
                    values["LocaleId"] = () => this.Site.Lcid;
                    values["AdjustHijriDays"] = () => 0;
                    values["CalendarType"] = () => 1;
                    values["Time24"] = () => false;
                    values["Collation"] = () => 25;
                }

                if (target is TimeZoneObject)
                {
                    values["Id"] = () => 2;
                }

                ListModel list = target as ListModel;
                if (list != null)
                {
                    values["Id"] = () => list.Id;
                    values["Title"] = () => list.Title;
                    values["Hidden"] = () => list.Hidden;
                    values["BaseTemplate"] = () => list.BaseTemplate;
                    values["BaseType"] = () => list.BaseType;
                    values["DefaultViewUrl"] = () => list.DefaultView == null ? list.RootFolder : (string)list.DefaultView.Attribute("Url");
                    values["DocumentTemplateUrl"] = () => list.BaseType == 1 ? list.RootFolder + "/Forms/template.dotx" : null;
                    values["ImageUrl"] = () => list.BaseType == 1 ? "/_layouts/15/images/itdl.png" : "/_layouts/15/images/itgen.png";
                    values["ParentWebUrl"] = () => list.Web.ServerRelativeUrl;
                    values["ForceCheckout"] = () => false;
                    values["EnableAttachments"] = () => list.EnableAttachments;
                    values["EnableFolderCreation"] = () => list.BaseType == 1;
                    values["EnableMinorVersions"] = () => false;
                    values["EffectiveBasePermissions"] = () => new Dictionary<string, object> { { "High", 2147483647L }, { "Low", 4294967295L } };
                }

                FieldObject field = target as FieldObject;
                if (field != null)
                {
                    values["Id"] = () => Guid.Parse((string)field.Schema.Attribute("ID"));
                    values["InternalName"] = () => (string)field.Schema.Attribute("Name");
                    values["Title"] = () => (string)field.Schema.Attribute("DisplayName");
                    values["SchemaXml"] = () => field.Schema.ToString(SaveOptions.DisableFormatting);
                }

                ViewObject view = target as ViewObject;
                if (view != null)
                {
                    values["Id"] = () => Guid.Parse((string)view.Schema.Attribute("Name"));
                    values["Title"] = () => (string)view.Schema.Attribute("DisplayName");
                    values["DefaultView"] = () => view.Schema == view.List.DefaultView;
                    values["Hidden"] = () => (string)view.Schema.Attribute("Hidden") == "TRUE";
                    values["ServerRelativeUrl"] = () => (string)view.Schema.Attribute("Url");
                    values["HtmlSchemaXml"] = () => SoapServices.ViewSchema(view.List, view.Schema).ToString(SaveOptions.DisableFormatting);
                }

                FolderObject folder = target as FolderObject;
                if (folder != null)
                {
                    values["Exists"] = () => true;
                    values["Name"] = () => folder.Url.Substring(folder.Url.LastIndexOf('/') + 1);
                    values["ServerRelativeUrl"] = () => folder.Url;
                    values["ItemCount"] = () => folder.List.Items.Count(i => string.Equals("/" + i["FileDirRef"], folder.Url, StringComparison.OrdinalIgnoreCase));
                }

                NavNode node = target as NavNode;
                if (node != null)
                {
                    values["Title"] = () => (string)node.Node.Attribute("Title");
                    values["Url"] = () => (string)node.Node.Attribute("Url") ?? string.Empty;
                }

                ItemObject item = target as ItemObject;
                if (item != null)
                {
                    foreach (KeyValuePair<string, string> value in item.Item.Values)
                    {
                        string text = value.Value;
                        values[value.Key] = () => text;
                    }
                }

                foreach (KeyValuePair<string, Func<object>> value in values)
                {
                    if (only == null || value.Key == only)
                    {
                        yield return new KeyValuePair<string, object>(value.Key, value.Value());
                    }
                }
            }
        }
    }
}
