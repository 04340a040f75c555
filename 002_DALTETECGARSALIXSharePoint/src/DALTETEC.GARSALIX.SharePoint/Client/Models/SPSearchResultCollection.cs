/*
 * Holds a list of search results and can fill it from a search response XML tree. The XML
 * constructor calls SetProperties, which reads Status under the Response element. Only when that
 * status says Success does it add one SPSearchResult per Document child of Range/Results. The
 * remaining members forward directly to the private list, so the collection stays mutable after
 * parsing and keeps results in the order they were added.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Class for returning a collection items.
    /// </summary>
    public class SPSearchResultCollection : ISPSearchResultCollection
    {
        #region Private Fields

        /// <summary>
        /// Collection of all the items.
        /// </summary>
        private List<ISPSearchResult> items;

        #endregion
        #region Public Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public SPSearchResultCollection()
        {
            items = new List<ISPSearchResult>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSearchResultCollection" /> class.
        /// </summary>
        /// <param name="xmlSearchResultCollection">xml serialized SPSearchResultCollection.</param>
        public SPSearchResultCollection(XmlNode xmlSearchResultCollection)
        {
            items = new List<ISPSearchResult>();
            // items must be created before this call, because SetProperties adds each parsed
            // result through Add.
            SetProperties(xmlSearchResultCollection);
        }

        #endregion

        
        #region Private Instance Methods

        /// <summary>
        /// Set all properties.
        /// </summary>
        /// <param name="xmlSearchResultCollection">Search Results.</param>
        private void SetProperties(XmlNode xmlSearchResultCollection)
        {
            // The node passed in is the parent: Response must be one of its direct child elements,
            // otherwise parsing stops with an exception before any result is added.
            XmlElement root = xmlSearchResultCollection["Response"];

            if (root == null)
            {
                throw new ArgumentException("xmlSearchResultCollection");
            }

            XmlElement statusElement = root["Status"];
            // The status text is trimmed and compared without regard to case, so " success "
            // counts as Success; any other text, or a missing Status element, leaves Status at its
            // unset value and no results are read.
            if (statusElement != null &&
                string.Equals(statusElement.InnerText.Trim(), SPSearchStatus.Success.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                this.Status = SPSearchStatus.Success;
            }

            if (Status == SPSearchStatus.Success)
            {
                XmlElement rangeElement = root["Range"];
                // A missing Range or Results element is not an error; the collection simply stays
                // empty.
                if (rangeElement != null)
                {
                    XmlElement resultsElement = rangeElement["Results"];
                    if (resultsElement != null)
                    {
                        foreach (XmlNode contentNode in resultsElement.ChildNodes)
                        {
                            // Only child nodes named Document, in any letter case, become results;
                            // other elements, text and comment nodes are skipped.
                            if (contentNode.Name.Equals("Document", StringComparison.InvariantCultureIgnoreCase)) 
                            {
                                this.Add(new SPSearchResult(contentNode));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ICollection<ISPSearchResult> Members
        /// <summary>
        /// Adds the specified new SearchResult.
        /// </summary>
        /// <param name="item">New Search Result.</param>
        public void Add(ISPSearchResult item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(ISPSearchResult item)
        {
            return items.Contains(item);
        }

        public void CopyTo(ISPSearchResult[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            // Always false; Add, Remove, Clear and the indexer setter all change the list.
            get { return false; }
        }

        public bool Remove(ISPSearchResult item)
        {
            return items.Remove(item);
        }

        #endregion

        #region IEnumerable<ISPSearchResult> Members

        public IEnumerator<ISPSearchResult> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
        #region ISPSearchResultCollection Members

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public SPSearchStatus Status { get; set; }

        #endregion
        #region IList<ISPSearchResult> Members

        public ISPSearchResult this[int index]
        {
            get
            {
                // An index outside 0 to Count-1 throws from the underlying list.
                return this.items[index];
            }
            set
            {
                this.items[index] = value;
            }
        }


        #endregion
    }
}
