// Stand-in for the SharePoint server: the SOAP services Lists.asmx, Views.asmx and sites.asmx, answered from the site.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SharePointStandIn
{
    /// <summary>Answers the SOAP operations the project's proxies call, from the site.</summary>
    internal static class SoapServices
    {
        private const string NoError = "0x00000000";

        private static readonly XNamespace Rs = "urn:schemas-microsoft-com:rowset";
        private static readonly XNamespace Z = "#RowsetSchema";

        /// <summary>The fields whose values GetListItems hands as "id;#value".</summary>
        private static readonly HashSet<string> IdPrefixed = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FileRef", "FileDirRef", "FSObjType", "FileLeafRef", "UniqueId", "File_x0020_Size", "_CheckinComment",
        };

        /// <summary>sites.asmx GetUpdatedFormDigestInformation: a fresh request digest.</summary>
        public static Reply GetUpdatedFormDigestInformation(SharePointServer server)
        {
            string digest = "0x" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " -0000";
            return Soap.Envelope("GetUpdatedFormDigestInformation",
                "<DigestValue>" + digest + "</DigestValue><TimeoutSeconds>1800</TimeoutSeconds><WebFullUrl>" + Soap.Escape(server.Url) + "</WebFullUrl><LibraryVersion>" + server.Site.ServerVersion + "</LibraryVersion>");
        }

        public static Reply Lists(SharePointServer server, WebModel web, string soapAction, string soap)
        {
            XElement operation = Plain(Soap.Operation(soap));
            string name = operation.Name.LocalName;
            Func<string, string> text = p => (string)operation.Element(p);

            switch (name)
            {
                case "CheckOutFile":
                case "CheckInFile":
                case "UndoCheckOut":
                    return CheckInOut(server, name, text("pageUrl"), text("comment"), text("CheckinType"));
            }

            ListModel list = web.FindList(text("listName"));
            if (list == null)
            {
                return Soap.Fault("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.", "0x82000006");
            }

            switch (name)
            {
                case "GetList":
                    return Soap.Envelope(name, ListSchema(server, list));
                case "GetListAndView":
                    return Soap.Envelope(name, new XElement("ListAndView", ListSchema(server, list), ViewSchema(list, list.DefaultView)));
                case "GetListItems":
                    return Soap.Envelope(name, GetListItems(server, list, operation));
                case "UpdateListItems":
                    return Soap.Envelope(name, UpdateListItems(server, list, operation.Element("updates").Elements().First()));
                case "GetAttachmentCollection":
                case "AddAttachment":
                case "DeleteAttachment":
                    return Attachments(server, list, operation);
                case "GetListContentTypes":
                    return Soap.Envelope(name, new XElement("ContentTypes", list.ContentTypes.Select(c => new XElement("ContentType", c.Attributes().Where(a => a.Name != "DocumentTemplate")))));
                case "GetListContentType":
                    XElement contentType = list.ContentTypes.FirstOrDefault(c => (string)c.Attribute("ID") == text("contentTypeId"));
                    if (contentType == null)
                    {
                        return Soap.Fault("Content type not found.", "0x80004005");
                    }

                    return Soap.Envelope(name, new XElement(
                        "ContentType",
                        contentType.Attributes().Where(a => a.Name != "DocumentTemplate"),
                        new XElement("Fields", list.Fields.Select(f => new XElement(f))),
                        contentType.Attribute("DocumentTemplate") == null ? null : new XElement("DocumentTemplate", new XAttribute("TargetName", (string)contentType.Attribute("DocumentTemplate")))));
            }

            // Other Lists.asmx operations that SharePoint answers, such as GetListCollection,
            // AddList or DeleteList, get this fault here.
            return Soap.Fault("Unknown operation " + name, "0x80004001");
        }

        public static Reply Views(SharePointServer server, WebModel web, string soapAction, string soap)
        {
            XElement operation = Plain(Soap.Operation(soap));
            ListModel list = web.FindList((string)operation.Element("listName"));
            if (list == null)
            {
                return Soap.Fault("List does not exist.", "0x82000006");
            }

            if (operation.Name.LocalName == "GetViewCollection")
            {
                return Soap.Envelope("GetViewCollection", new XElement("Views", list.Views.Select(v => new XElement("View", ViewSchema(list, v).Attributes()))));
            }

            // Every Views.asmx operation other than GetViewCollection is answered as GetView. That
            // includes AddView, UpdateView and DeleteView, which SharePoint carries out, so this
            // stub changes no view.
            XElement view = FindView(list, (string)operation.Element("viewName"));
            return view == null ? Soap.Fault("The view does not exist.", "0x82000005") : Soap.Envelope("GetView", ViewSchema(list, view));
        }

        /// <summary>A view in the Views.asmx schema (Name, DisplayName, Url, DefaultView, Query, ViewFields, RowLimit).</summary>
        internal static XElement ViewSchema(ListModel list, XElement view)
        {
            XElement schema = new XElement(view);
            schema.SetAttributeValue("DefaultView", view == list.DefaultView ? "TRUE" : null);
            schema.SetAttributeValue("Type", (string)view.Attribute("Type") ?? "HTML");
            if (schema.Element("Query") == null)
            {
                schema.Add(new XElement("Query"));
            }

            if (schema.Element("ViewFields") == null)
            {
                schema.Add(new XElement("ViewFields"));
            }

            if (schema.Element("RowLimit") == null)
            {
                schema.Add(new XElement("RowLimit", new XAttribute("Paged", "TRUE"), "30"));
            }

            return schema;
        }

        private static XElement FindView(ListModel list, string viewName)
        {
            if (string.IsNullOrEmpty(viewName))
            {
                return list.DefaultView;
            }

            Guid id;
            return Guid.TryParse(viewName, out id)
                ? list.Views.FirstOrDefault(v => Guid.Parse((string)v.Attribute("Name")) == id)
                : list.Views.FirstOrDefault(v => (string)v.Attribute("DisplayName") == viewName);
        }

        private static XElement ListSchema(SharePointServer server, ListModel list)
        {
            // The returned list reports EnableMinorVersion and RequireCheckout as always False and
            // EnableFolderCreation from BaseType alone, and its RegionalSettings have a fixed time
            // zone, clock format and sort order. SharePoint reports the list's and the web's
            // actual settings.
            return new XElement(
                "List",
                new XAttribute("ID", list.Id.ToString("B").ToUpperInvariant()),
                new XAttribute("Title", list.Title),
                new XAttribute("Description", list.Description),
                new XAttribute("ServerTemplate", list.BaseTemplate),
                new XAttribute("BaseType", list.BaseType),
                new XAttribute("DefaultViewUrl", list.DefaultView == null ? list.RootFolder : (string)list.DefaultView.Attribute("Url")),
                new XAttribute("RootFolder", list.RootFolder),
                new XAttribute("WebFullUrl", list.Web.ServerRelativeUrl),
                new XAttribute("EnableAttachments", list.EnableAttachments ? "True" : "False"),
                new XAttribute("EnableFolderCreation", list.BaseType == 1 ? "True" : "False"),
                new XAttribute("EnableMinorVersion", "False"),
                new XAttribute("RequireCheckout", "False"),
                new XAttribute("ItemCount", list.Items.Count),
                new XElement("Fields", list.Fields.Select(f => new XElement(f))),
                new XElement(
                    "RegionalSettings",
                    new XElement("Language", server.Site.Lcid),
                    new XElement("Locale", server.Site.Lcid),
                    new XElement("AdvanceHijri", 0),
                    new XElement("CalendarType", 1),
                    new XElement("Time24", "False"),
                    new XElement("TimeZone", 0),
                    new XElement("SortOrder", 1033),
                    new XElement("Presence", "True")),
                new XElement(
                    "ServerSettings",
                    new XElement("ServerVersion", server.Site.ServerVersion),
                    new XElement("RecycleBinEnabled", "True"),
                    new XElement("ServerRelativeUrl", list.Web.ServerRelativeUrl)));
        }

        /// <summary>GetListItems: the rows of the folder and scope asked, filtered and sorted by the CAML query, one page.</summary>
        private static XElement GetListItems(SharePointServer server, ListModel list, XElement operation)
        {
            XElement view = FindView(list, (string)operation.Element("viewName"));
            XElement query = Inner(operation.Element("query"), "Query") ?? (view == null ? null : view.Element("Query"));
            XElement options = Inner(operation.Element("queryOptions"), "QueryOptions") ?? new XElement("QueryOptions");
            XElement viewFields = Inner(operation.Element("viewFields"), "ViewFields") ?? (view == null ? null : view.Element("ViewFields"));

            string folder = ServerRelative((string)options.Element("Folder"));
            if (string.IsNullOrEmpty(folder))
            {
                folder = list.RootFolder;
            }

            XElement viewAttributes = options.Element("ViewAttributes");
            string scope = viewAttributes == null ? (view == null ? null : (string)view.Attribute("Scope")) : (string)viewAttributes.Attribute("Scope");
            IEnumerable<ItemModel> rows = list.Items.Where(i => InScope(i, folder, scope));

            XElement where = query == null ? null : query.Element("Where");
            if (where != null && where.Elements().Any())
            {
                rows = rows.Where(i => Caml.Matches(list, i, where.Elements().First()));
            }

            List<ItemModel> sorted = Caml.Sort(list, rows, query == null ? null : query.Element("OrderBy"));

            string rowLimitText = (string)operation.Element("rowLimit");
            int rowLimit;
            if (!int.TryParse(rowLimitText, NumberStyles.Integer, CultureInfo.InvariantCulture, out rowLimit) || rowLimit <= 0)
            {
                XElement viewRowLimit = view == null ? null : view.Element("RowLimit");
                rowLimit = viewRowLimit == null ? 100 : int.Parse(viewRowLimit.Value, CultureInfo.InvariantCulture);
            }

            // Paging: "Paged=TRUE&p_ID=n" continues after the row with ID n in this order.
            XElement paging = options.Element("Paging");
            int start = 0;
            if (paging != null && paging.Attribute("ListItemCollectionPositionNext") != null)
            {
                string position = (string)paging.Attribute("ListItemCollectionPositionNext");
                string lastId = position.Split('&').Select(p => p.Split('=')).Where(p => p[0] == "p_ID").Select(p => p[1]).FirstOrDefault();
                start = sorted.FindIndex(i => i.Id.ToString(CultureInfo.InvariantCulture) == lastId) + 1;
            }

            List<ItemModel> page = sorted.Skip(start).Take(rowLimit).ToList();
            List<string> names = viewFields == null ? new List<string>() : viewFields.Elements("FieldRef").Where(f => f.Attribute("Property") == null).Select(f => (string)f.Attribute("Name")).ToList();

            XElement data = new XElement(Rs + "data", new XAttribute("ItemCount", page.Count));
            if (start + page.Count < sorted.Count && page.Count > 0)
            {
                data.SetAttributeValue("ListItemCollectionPositionNext", "Paged=TRUE&p_ID=" + page[page.Count - 1].Id.ToString(CultureInfo.InvariantCulture));
            }

            data.Add(page.Select(i => Row(server, list, i, names)));
            return new XElement(
                "listitems",
                new XAttribute(XNamespace.Xmlns + "s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882"),
                new XAttribute(XNamespace.Xmlns + "dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882"),
                new XAttribute(XNamespace.Xmlns + "rs", Rs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "z", Z.NamespaceName),
                data);
        }

        /// <summary>Whether an item is in a folder for a view scope ("": direct children; Recursive: files below; RecursiveAll: all below).</summary>
        private static bool InScope(ItemModel item, string folder, string scope)
        {
            string parent = "/" + item["FileDirRef"];
            switch (scope ?? string.Empty)
            {
                case "RecursiveAll":
                    return SiteModel.IsUnder(parent, folder);
                case "Recursive":
                    return !item.IsFolder && SiteModel.IsUnder(parent, folder);
                case "FilesOnly":
                    return !item.IsFolder && string.Equals(parent, folder, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.Equals(parent, folder, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>A z:row: the fields asked (all when none are named) and the mandatory ones, as GetListItems writes them.</summary>
        private static XElement Row(SharePointServer server, ListModel list, ItemModel item, List<string> names)
        {
            IEnumerable<string> fields = names.Count == 0 ? list.Fields.Select(f => (string)f.Attribute("Name")) : names;
            XElement row = new XElement(Z + "row");
            foreach (string name in new[] { "ID", "FileRef", "FSObjType", "UniqueId", "Modified", "Created" }.Concat(fields))
            {
                string value = Caml.RowValue(list, item, name);
                if (value != null && row.Attribute("ows_" + name) == null)
                {
                    row.SetAttributeValue("ows_" + name, IdPrefixed.Contains(name) ? item.Id + ";#" + value : value);
                }
            }

            return row;
        }

        /// <summary>UpdateListItems: runs each Method of the batch (New, Update, Delete) and answers a Result with its error code.</summary>
        private static XElement UpdateListItems(SharePointServer server, ListModel list, XElement batch)
        {
            XElement results = new XElement("Results");
            string rootFolder = ServerRelative((string)batch.Attribute("RootFolder"));
            bool stopOnError = (string)batch.Attribute("OnError") == "Return";
            foreach (XElement method in batch.Elements("Method"))
            {
                string cmd = (string)method.Attribute("Cmd");
                XElement result = new XElement("Result", new XAttribute("ID", (string)method.Attribute("ID") + "," + cmd));
                // A field sent twice counts with its last value, as SharePoint takes it.
                Dictionary<string, string> fields = method.Elements("Field").GroupBy(f => (string)f.Attribute("Name"), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
                ItemModel[] touched = new ItemModel[1];
                string error = RunMethod(server, list, cmd, fields, string.IsNullOrEmpty(rootFolder) ? list.RootFolder : rootFolder, touched);
                ItemModel item = touched[0];
                result.Add(new XElement("ErrorCode", error ?? NoError));
                if (error != null)
                {
                    result.Add(new XElement("ErrorText", ErrorText(error)));
                }
                else if (item != null && cmd != "Delete")
                {
                    result.Add(Row(server, list, item, new List<string>()));
                }

                results.Add(result);
                if (error != null && stopOnError)
                {
                    break;
                }
            }

            return results;
        }

        private static string ErrorText(string error)
        {
            switch (error)
            {
                case "0x81020016": return "Item does not exist. It may have been deleted by another user.";
                case "0x8102000a": return "The file or folder name contains characters that are not permitted.";
                case "0x8107058a": return "A file or folder with the name already exists.";
                default: return "One or more field types are not installed properly.";
            }
        }

        private static string RunMethod(SharePointServer server, ListModel list, string cmd, Dictionary<string, string> fields, string folder, ItemModel[] touched)
        {
            ItemModel item;
            string id;
            fields.TryGetValue("ID", out id);
            string fileRef;
            fields.TryGetValue("FileRef", out fileRef);
            if (cmd == "New")
            {
                bool isFolder = fields.ContainsKey("FSObjType") && fields["FSObjType"] == "1";
                string name = fields.ContainsKey("BaseName") ? fields["BaseName"] : null;
                if (list.BaseType == 1 && !isFolder)
                {
                    return "0x81020073";
                }

                item = new ItemModel { Id = list.NextId, IsFolder = isFolder };
                name = name ?? item.Id + "_.000";
                item.FileRef = folder + "/" + name;
                string newFileRef = item.FileRef;
                if (list.Items.Any(i => string.Equals(i.FileRef, newFileRef, StringComparison.OrdinalIgnoreCase)))
                {
                    return "0x8107058a";
                }

                list.NextId++;
                string error = SetFields(list, item, fields);
                if (error != null)
                {
                    return error;
                }

                SiteSeed.Stamp(server.Site, list, item, name, DateTime.UtcNow);
                list.Items.Add(item);
                touched[0] = item;
                return null;
            }

            touched[0] = item = list.Items.FirstOrDefault(i => (id != null && id != "New" && i.Id.ToString(CultureInfo.InvariantCulture) == id)
                || ((id == null || id == "New") && fileRef != null && string.Equals(i.FileRef, ServerRelative(fileRef), StringComparison.OrdinalIgnoreCase)));
            if (item == null)
            {
                return "0x81020016";
            }

            if (cmd == "Delete")
            {
                string prefix = item.FileRef + "/";
                list.Items.RemoveAll(i => i == item || i.FileRef.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                return null;
            }

            if (cmd == "Update")
            {
                string error = SetFields(list, item, fields);
                if (error == null)
                {
                    item["Modified"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    item["Editor"] = server.Site.UserValue;
                }

                return error;
            }

            // A Cmd of Moderate, which SharePoint accepts in an UpdateListItems batch, gets this
            // error here, as does any Cmd other than New, Update or Delete.
            return "0x80070057";
        }

        /// <summary>Sets the batch's field values on an item; a field the list lacks fails the row.</summary>
        private static string SetFields(ListModel list, ItemModel item, Dictionary<string, string> fields)
        {
            foreach (KeyValuePair<string, string> field in fields)
            {
                if (field.Key == "ID" || field.Key == "FileRef" || field.Key == "FSObjType" || field.Key == "BaseName" || field.Key == "ContentType")
                {
                    continue;
                }

                if (list.FindField(field.Key) == null)
                {
                    return "0x80070057";
                }
            }

            foreach (KeyValuePair<string, string> field in fields)
            {
                if (list.FindField(field.Key) != null && field.Key != "ID" && field.Key != "FileRef" && field.Key != "FSObjType")
                {
                    item[field.Key] = field.Value;
                }
            }

            return null;
        }

        /// <summary>CheckOutFile / CheckInFile / UndoCheckOut of the document at an absolute URL.</summary>
        private static Reply CheckInOut(SharePointServer server, string operation, string pageUrl, string comment, string checkInType)
        {
            ListModel list;
            ItemModel item = server.Site.FindItem(ServerRelative(pageUrl), out list);
            if (item == null || item.Content == null)
            {
                return Soap.Fault("File Not Found.", "0x80070002");
            }

            bool checkedOut = !string.IsNullOrEmpty(item["CheckoutUser"]);
            if (operation == "CheckOutFile")
            {
                if (checkedOut && item["CheckoutUser"] != server.Site.UserValue)
                {
                    return Soap.Envelope(operation, "false");
                }

                item["CheckoutUser"] = server.Site.UserValue;
                return Soap.Envelope(operation, "true");
            }

            if (!checkedOut)
            {
                return Soap.Fault("The file \"" + item.FileRef.TrimStart('/') + "\" is not checked out.", "0x80131600");
            }

            item.Values.Remove("CheckoutUser");
            if (operation == "CheckInFile")
            {
                item["_CheckinComment"] = comment ?? string.Empty;
                double version = double.Parse(item["_UIVersionString"], CultureInfo.InvariantCulture);
                version = checkInType == "0" ? version + 0.1 : checkInType == "2" ? version : Math.Floor(version) + 1;
                item["_UIVersionString"] = version.ToString("0.0", CultureInfo.InvariantCulture);
                item["Modified"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            return Soap.Envelope(operation, "true");
        }

        /// <summary>GetAttachmentCollection / AddAttachment / DeleteAttachment of a list item.</summary>
        private static Reply Attachments(SharePointServer server, ListModel list, XElement operation)
        {
            string name = operation.Name.LocalName;
            ItemModel item = list.Items.FirstOrDefault(i => i.Id.ToString(CultureInfo.InvariantCulture) == (string)operation.Element("listItemID"));
            if (item == null)
            {
                return Soap.Fault("Item does not exist. It may have been deleted by another user.", "0x81020016");
            }

            string baseUrl = server.Host + list.RootFolder + "/Attachments/" + item.Id + "/";
            if (name == "AddAttachment")
            {
                string fileName = (string)operation.Element("fileName");
                if (item.Attachments.Any(a => string.Equals(a.Key, fileName, StringComparison.OrdinalIgnoreCase)))
                {
                    return Soap.Fault("The specified name is already in use.", "0x81020067");
                }

                item.Attachments.Add(new KeyValuePair<string, byte[]>(fileName, Convert.FromBase64String((string)operation.Element("attachment"))));
                item["Attachments"] = "1";
                return Soap.Envelope(name, Soap.Escape(baseUrl + fileName));
            }

            if (name == "DeleteAttachment")
            {
                string url = (string)operation.Element("url");
                string fileName = Uri.UnescapeDataString(url.Substring(url.LastIndexOf('/') + 1));
                item.Attachments.RemoveAll(a => string.Equals(a.Key, fileName, StringComparison.OrdinalIgnoreCase));
                item["Attachments"] = item.Attachments.Count > 0 ? "1" : "0";
                return Soap.Envelope(name, (string)null);
            }

            return Soap.Envelope(name, new XElement("Attachments", item.Attachments.Select(a => new XElement("Attachment", baseUrl + a.Key))));
        }

        /// <summary>The element named inside a parameter (or the parameter's own content when it is that element).</summary>
        private static XElement Inner(XElement parameter, string name)
        {
            if (parameter == null)
            {
                return null;
            }

            return parameter.Name.LocalName == name ? parameter : parameter.Element(name);
        }

        /// <summary>A server-relative path ("/a/b") from an absolute URL or a path with or without its leading slash.</summary>
        internal static string ServerRelative(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            Uri absolute;
            if (Uri.TryCreate(url, UriKind.Absolute, out absolute) && absolute.Scheme.StartsWith("http", StringComparison.Ordinal))
            {
                url = Uri.UnescapeDataString(absolute.AbsolutePath);
            }

            return "/" + url.Trim('/');
        }

        /// <summary>A copy of an element with every name stripped of its namespace.</summary>
        private static XElement Plain(XElement element)
        {
            return new XElement(
                element.Name.LocalName,
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
                element.Nodes().Select(n => n is XElement ? Plain((XElement)n) : (object)n));
        }
    }
}
