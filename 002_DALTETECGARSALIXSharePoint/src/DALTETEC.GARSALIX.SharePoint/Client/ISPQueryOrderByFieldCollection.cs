using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the order by clause of a query.
    /// </summary>
    public interface ISPQueryOrderByFieldCollection : ICollection<ISPQueryOrderByField>
    {
        /// <summary>
        /// Unlike the where and group by collections, this one has no index accessor.
        /// </summary>
        void SetProperties(XmlNode xmlOrderBy, ISPList list);

        XmlNode ToXml(XmlDocument xmlDocument);
    }
}
