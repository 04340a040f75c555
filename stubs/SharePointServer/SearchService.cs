// Stand-in for the SharePoint server: keyword search over the site's items and documents, for /_api/search/query
// (Atom/OData XML) and for the CSOM SearchExecutor (recent documents).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace SharePointStandIn
{
    /// <summary>Keyword search over the documents and items of the site.</summary>
    internal static class SearchService
    {
        private static readonly XNamespace D = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static readonly XNamespace M = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        /// <summary>GET _api/search/query?querytext='..'&amp;HiddenConstraints='Path:"../*"'&amp;selectproperties='..'&amp;rowlimit='n'.</summary>
        public static Reply Query(SharePointServer server, WebModel web, string queryString)
        {
            var parameters = HttpUtility.ParseQueryString(queryString);
            Func<string, string> text = name => (parameters[name] ?? string.Empty).Trim('\'').Replace("''", "'");
            string constraint = text("HiddenConstraints");
            string path = constraint.StartsWith("Path:\"", StringComparison.Ordinal) ? constraint.Substring(6).TrimEnd('"').TrimEnd('*') : null;
            int rowLimit;
            if (!int.TryParse(text("rowlimit"), NumberStyles.Integer, CultureInfo.InvariantCulture, out rowLimit) || rowLimit <= 0)
            {
                rowLimit = 10;
            }

            string[] select = text("selectproperties").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<Hit> hits = Match(server.Site, text("querytext"), string.Empty, path == null ? null : server.Host + "|" + path).Take(rowLimit).ToList();
            XElement rows = new XElement(D + "Rows");
            int rank = hits.Count;
            foreach (Hit hit in hits)
            {
                Dictionary<string, object> properties = Properties(server, hit.List, hit.Item);
                // Rank here only counts down with the position of the hit, not a relevance score
                // as SharePoint computes it.
                properties["Rank"] = rank--;
                // Every cell is typed Edm.String here, whereas SharePoint gives types such as
                // Edm.Int64 or Edm.DateTime to numeric and date properties.
                rows.Add(new XElement(
                    D + "element",
                    new XAttribute(M + "type", "SP.SimpleDataRow"),
                    new XElement(D + "Cells", select.Where(properties.ContainsKey).Select(key => new XElement(
                        D + "element",
                        new XAttribute(M + "type", "SP.KeyValue"),
                        new XElement(D + "Key", key),
                        new XElement(D + "Value", Convert.ToString(properties[key], CultureInfo.InvariantCulture)),
                        new XElement(D + "ValueType", "Edm.String"))))));
            }

            // ElapsedTime is fixed at 1, and TotalRows repeats the number of rows returned after
            // rowlimit, whereas SharePoint reports the total of all matches; startrow is never
            // read here.
            XElement answer = new XElement(
                D + "query",
                new XAttribute(XNamespace.Xmlns + "d", D.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "m", M.NamespaceName),
                new XElement(D + "ElapsedTime", 1),
                new XElement(D + "PrimaryQueryResult", new XElement(D + "RelevantResults",
                    new XElement(D + "RowCount", hits.Count),
                    new XElement(D + "Table", rows),
                    new XElement(D + "TotalRows", hits.Count))));
            return new Reply(200, "application/atom+xml;type=entry;charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + answer.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// The items that contain every word of the query text (in title, name or content; "*" matches all) and meet the
        /// template's terms: IsDocument:1, AuthorOwsUser/EditorOwsUser of an account, -Title:x, NOT(FileExtension:a OR ...);
        /// hostAndPath ("host|/path/") keeps the items below that path.
        /// </summary>
        public static IEnumerable<Hit> Match(SiteModel site, string queryText, string template, string hostAndPath)
        {
            // Each space-separated word, operators and property:value terms included, must occur
            // as a plain substring of the haystack; SharePoint parses the query text as KQL, so
            // AND, OR, NOT and property restrictions there do not behave as on the server.
            string[] words = (queryText ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(w => w != "*").ToArray();
            bool documentsOnly = template.Contains("IsDocument:1");
            Match user = Regex.Match(template, @"(?:Author|Editor)OwsUser:(\S+?)\)?\s");
            string notNot = Regex.Match(template, @"NOT\(([^)]*)\)").Groups[1].Value;
            HashSet<string> excludedExtensions = new HashSet<string>(Regex.Matches(notNot, @"FileExtension:(\w+)").Cast<Match>().Select(m => m.Groups[1].Value), StringComparer.OrdinalIgnoreCase);
            HashSet<string> excludedTitles = new HashSet<string>(Regex.Matches(template, @"-Title:(\S+)").Cast<Match>().Select(m => m.Groups[1].Value), StringComparer.OrdinalIgnoreCase);
            string path = hostAndPath == null ? null : Uri.UnescapeDataString(new Uri(hostAndPath.Split('|')[1]).AbsolutePath);

            foreach (WebModel web in site.AllWebs)
            {
                foreach (ListModel list in web.Lists)
                {
                    foreach (ItemModel item in list.Items)
                    {
                        string name = item["FileLeafRef"] ?? string.Empty;
                        string haystack = (item["Title"] ?? string.Empty) + " " + name + " " + (item.Content == null ? string.Empty : Encoding.UTF8.GetString(item.Content));
                        if (item.IsFolder || (documentsOnly && item.Content == null)
                            || (path != null && !item.FileRef.StartsWith(path, StringComparison.OrdinalIgnoreCase))
                            || (user.Success && user.Groups[1].Value == site.UserAccount && item["Author"] != site.UserValue && item["Editor"] != site.UserValue)
                            || (user.Success && user.Groups[1].Value != site.UserAccount)
                            || excludedExtensions.Contains(System.IO.Path.GetExtension(name).TrimStart('.'))
                            || excludedTitles.Contains(item["Title"] ?? string.Empty)
                            || !words.All(w => haystack.IndexOf(w, StringComparison.OrdinalIgnoreCase) > -1))
                        {
                            continue;
                        }

                        yield return new Hit { List = list, Item = item };
                    }
                }
            }
        }

        /// <summary>The managed properties of an item as search hands them.</summary>
        public static Dictionary<string, object> Properties(SharePointServer server, ListModel list, ItemModel item)
        {
            string name = item["FileLeafRef"] ?? string.Empty;
            string url = server.Host + item.FileRef;
            string modified = DateTime.Parse(item["Modified"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            string editor = item["Editor"] ?? string.Empty;
            return new Dictionary<string, object>
            {
                { "Title", item["Title"] ?? name },
                { "Description", string.Empty },
                { "Path", url },
                { "Filename", name },
                { "FileExtension", System.IO.Path.GetExtension(name).TrimStart('.') },
                { "Modified", modified },
                { "Write", modified },
                { "ModifiedBy", editor.Substring(editor.IndexOf(";#", StringComparison.Ordinal) + 2) },
                { "LinkingUrl", url },
                { "Size", item.Content == null ? 0 : item.Content.Length },
                { "WorkId", item["UniqueId"] },
                { "IsDocument", item.Content != null ? "true" : "false" },
                { "Location", server.Host + list.RootFolder },
            };
        }

        /// <summary>One item found.</summary>
        internal sealed class Hit
        {
            public ListModel List { get; set; }

            public ItemModel Item { get; set; }
        }
    }
}
