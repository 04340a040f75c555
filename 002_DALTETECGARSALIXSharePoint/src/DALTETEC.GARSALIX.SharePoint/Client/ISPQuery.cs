using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a CAML query (where, order by and group by clauses).
    /// </summary>
    public interface ISPQuery
    {
        ISPQueryWhereFieldCollection WhereFields { get; set; }

        ISPQueryOrderByFieldCollection OrderByFields { get; set; }

        ISPQueryGroupByFieldCollection GroupByFields { get; set; }

        /// <summary>
        /// It takes the target document because an XmlNode can only join the document that created
        /// it.
        /// </summary>
        XmlNode ToXml(XmlDocument xmlDocument);
    }
}
