using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    /// <summary>
    /// Represents a CAML query: its where, order by and group by clauses.
    /// </summary>
    public class SPQuery : ISPQuery
    {
        /// <summary>
        /// Initializes a new empty instance of the <see cref="SPQuery"/> class.
        /// </summary>
        public SPQuery()
        {
            this.WhereFields = new SPQueryWhereFieldCollection();
            this.OrderByFields = new SPQueryOrderByFieldCollection();
            this.GroupByFields = new SPQueryGroupByFieldCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPQuery"/> class from the Query element of a view schema.
        /// </summary>
        /// <param name="xmlQuery">The Query element.</param>
        /// <param name="list">The list whose fields the query refers to.</param>
        public SPQuery(XmlNode xmlQuery, ISPList list)
        {
            // Each clause is read from its own child of Query. A missing child passes null, which
            // the where collection treats as having no filters.
            this.WhereFields = new SPQueryWhereFieldCollection(xmlQuery["Where"], list);
            this.OrderByFields = new SPQueryOrderByFieldCollection(xmlQuery["OrderBy"], list);
            this.GroupByFields = new SPQueryGroupByFieldCollection(xmlQuery["GroupBy"], list);
        }

        #region ISPQuery Members

        public ISPQueryWhereFieldCollection WhereFields { get; set; }

        public ISPQueryOrderByFieldCollection OrderByFields { get; set; }

        public ISPQueryGroupByFieldCollection GroupByFields { get; set; }

        /// <summary>
        /// Writes the query as a CAML Query element.
        /// </summary>
        /// <param name="xmlDocument">The document that owns the new nodes.</param>
        /// <returns>The Query element holding the GroupBy, OrderBy and Where clauses that are not empty.</returns>
        public XmlNode ToXml(XmlDocument xmlDocument)
        {
            XmlNode xmlQuery = xmlDocument.CreateElement("Query");

            // Clauses are appended in the order GroupBy, OrderBy, Where. A null collection, or a
            // clause whose ToXml returns null, is left out, so an empty query gives a bare Query
            // element.
            XmlNode[] clauses =
            {
                this.GroupByFields != null ? this.GroupByFields.ToXml(xmlDocument) : null,
                this.OrderByFields != null ? this.OrderByFields.ToXml(xmlDocument) : null,
                this.WhereFields != null ? this.WhereFields.ToXml(xmlDocument) : null
            };

            foreach (XmlNode clause in clauses)
            {
                if (clause != null)
                {
                    xmlQuery.AppendChild(clause);
                }
            }

            return xmlQuery;
        }

        #endregion
    }
}
