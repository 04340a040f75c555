/*
 * String helpers for view URLs and claims-encoded user names, together with small supporting
 * types: a search result property bag, navigation node type name constants, a list-backed
 * collection of SxField with lookup by internal name, and an empty internal class.
 */
using DALTETEC.GARSALIX.SharePoint.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public static class SxUtility
    {
        /// <summary>
        /// Example: "/sites/a/Docs/Forms/AllItems.aspx" gives "/sites/a/Docs", and
        /// "/sites/a/Lists/Tasks/My.aspx" gives "/sites/a/Lists/Tasks"; a URL with neither part is
        /// only HTML-decoded. A null viewUrl throws.
        /// </summary>
        public static string GetFolderUrlFromViewUrl(string viewUrl)
        {
            string folderUrl = viewUrl;

            string lowerCaseViewUrl = folderUrl.ToLower();
            if (lowerCaseViewUrl.Contains("/forms/"))
            {
                // Positions are found in the lower-case copy but removed from the original, so the
                // remaining path keeps its casing.
                folderUrl = viewUrl.Remove(lowerCaseViewUrl.IndexOf("/forms/"));
            }
            else if (lowerCaseViewUrl.Contains(".aspx"))
            {
                folderUrl = folderUrl.Remove(lowerCaseViewUrl.LastIndexOf("/"));
            }

            // Decodes HTML entities, so "&amp;" in the URL becomes "&".
            folderUrl = HttpUtility.HtmlDecode(folderUrl);

            return folderUrl;
        }

        public static string DecodeClaimsUserName(string userName)
        {
            string processedUserName = userName;
            if (userName.Contains("|"))
            {
                string[] userNameItems = userName.Split('|');
                if (userNameItems.Length > 0)
                {
                    processedUserName = userNameItems[userNameItems.Length - 1];
                }
            }

            return processedUserName.ToLower();
        }
    }

    public class SxSearchResultItem
    {
        public SxSearchResultItem()
        {
        }

        public Dictionary<string, object> Properties { get; set; }
    }

    public class SxNavigationNodeTypeNames
    {
        public const string Web = "Web";
        public const string Link = "Link";
        public const string List = "List";
        public const string Folder = "Folder";
    }

    public class SxFieldCollection : ICollection<SxField>
    {
        #region Fields
        private List<SxField> items;
        #endregion

        public SxFieldCollection()
        {
            this.items = new List<SxField>();
        }

        #region ICollection<SxField> Members

        public SxField this[int index]
        {
            get { return this.items[index]; }
            set { this.items[index] = value; }
        }

        /// <summary>
        /// Read-only lookup that scans in order and returns the first field whose InternalName
        /// matches ignoring case, or null when none does.
        /// </summary>
        public SxField this[string internalName]
        {
            get
            {
                return this.GetByInternalName(internalName);
            }
        }

        public void Add(SxField item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(SxField item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(SxField[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(SxField item)
        {
            return this.items.Remove(item);
        }

        #endregion

        #region IEnumerable<SxField> Members

        public IEnumerator<SxField> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Linear search; every stored item must have a non-null InternalName, or the comparison
        /// throws.
        /// </summary>
        private SxField GetByInternalName(string internalName)
        {
            SxField searchSxField = null;
            foreach (var item in this.items)
            {
                if (item.InternalName.Equals(internalName, StringComparison.InvariantCultureIgnoreCase))
                {
                    searchSxField = item;
                    break;
                }
            }
            return searchSxField;
        }
        #endregion
    }

    internal class SxCacheLocker
    {
    }
}
