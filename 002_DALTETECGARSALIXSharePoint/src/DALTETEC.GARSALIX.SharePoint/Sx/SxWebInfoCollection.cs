/*
 * Collection of web info items that adds lookup by URL on top of a list-backed ICollection. The
 * string indexer scans the items in insertion order, and the first match wins. Each item is tested
 * first on Url, ignoring case, and then on ServerRelativeUrl, matched exactly with case. No match
 * gives null rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.SharePoint.Sx
{
    public class SxWebInfoCollection: ICollection<SxWebInfo>, IEnumerable<SxWebInfo>, IEnumerable
    {
        private List<SxWebInfo> items;

        public SxWebInfoCollection()
        {
            items = new List<SxWebInfo>();
        }

        public SxWebInfo this[string url]
        {
            get 
            {
                SxWebInfo webInfo = null;

                foreach (var item in items)
                {
                    if (item.Url.Equals(url, StringComparison.OrdinalIgnoreCase))
                    {
                        webInfo = item;
                        break;
                    }
                    else if (item.ServerRelativeUrl != null && item.ServerRelativeUrl.Equals(url))
                    {
                        webInfo = item;
                        break;
                    }
                }

                return webInfo;
            }
        }

        #region ICollection<SxWebInfo> Members

        public int Count
        {
            get 
            { 
                return items.Count; 
            }
        }

        public bool IsReadOnly
        {
            get 
            { 
                return false; 
            }
        }

        /// <summary>
        /// Duplicates are not rejected, so the indexer returns the earlier of two items with the
        /// same URL.
        /// </summary>
        public void Add(SxWebInfo item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(SxWebInfo item)
        {
            return items.Contains(item);
        }

        public void CopyTo(SxWebInfo[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(SxWebInfo item)
        {
            return items.Remove(item);
        }

        public IEnumerator<SxWebInfo> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    }
}
