// Stand-in for the SharePoint server: files by URL (download, upload with PUT, attachments, layouts images, resources).
using System;
using System.Linq;

namespace SharePointStandIn
{
    /// <summary>GET and PUT of files at their server-relative URLs.</summary>
    internal static class Files
    {
        public static Reply Get(SharePointServer server, string path)
        {
            SiteModel site = server.Site;
            byte[] resource;
            if (site.Resources.TryGetValue(path, out resource))
            {
                // Every resource, file and attachment is answered as application/octet-stream,
                // while SharePoint sends a content type that follows the file's extension.
                return new Reply(200, "application/octet-stream", resource);
            }

            ListModel list;
            ItemModel item = site.FindItem(path, out list);
            if (item != null && item.Content != null)
            {
                return new Reply(200, "application/octet-stream", item.Content);
            }

            // {list root}/Attachments/{id}/{name}
            foreach (WebModel web in site.AllWebs)
            {
                foreach (ListModel candidate in web.Lists)
                {
                    string prefix = candidate.RootFolder + "/Attachments/";
                    if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        string[] parts = path.Substring(prefix.Length).Split(new[] { '/' }, 2);
                        ItemModel owner = candidate.Items.FirstOrDefault(i => i.Id.ToString() == parts[0]);
                        if (owner != null && parts.Length == 2)
                        {
                            foreach (var attachment in owner.Attachments.Where(a => string.Equals(a.Key, parts[1], StringComparison.OrdinalIgnoreCase)))
                            {
                                return new Reply(200, "application/octet-stream", attachment.Value);
                            }
                        }
                    }
                }
            }

            return new Reply(404, "text/plain", "404 NOT FOUND");
        }

        /// <summary>Creates or replaces the file at the URL, in a library folder that exists.</summary>
        public static Reply Put(SharePointServer server, string path, byte[] content)
        {
            SiteModel site = server.Site;
            ListModel list;
            ItemModel item = site.FindItem(path, out list);
            if (item == null)
            {
                int slash = path.LastIndexOf('/');
                string folder = path.Substring(0, slash);
                string name = path.Substring(slash + 1);
                list = site.AllWebs.SelectMany(w => w.Lists).Where(l => l.BaseType == 1 && SiteModel.IsUnder(folder, l.RootFolder))
                    .OrderByDescending(l => l.RootFolder.Length).FirstOrDefault();
                if (list == null || (!string.Equals(folder, list.RootFolder, StringComparison.OrdinalIgnoreCase)
                    && !list.Items.Any(i => i.IsFolder && string.Equals(i.FileRef, folder, StringComparison.OrdinalIgnoreCase))))
                {
                    return new Reply(409, "text/plain", "409 CONFLICT");
                }

                item = new ItemModel { Id = list.NextId++, FileRef = path, Content = content };
                SiteSeed.Stamp(site, list, item, name, DateTime.UtcNow);
                list.Items.Add(item);
                return new Reply(201, null, (byte[])null);
            }

            if (item.IsFolder)
            {
                return new Reply(409, "text/plain", "409 CONFLICT");
            }

            item.Content = content;
            item["Modified"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            item["Editor"] = site.UserValue;
            SiteSeed.Stamp(site, list, item, item["FileLeafRef"], DateTime.UtcNow);
            return new Reply(200, null, (byte[])null);
        }
    }
}
