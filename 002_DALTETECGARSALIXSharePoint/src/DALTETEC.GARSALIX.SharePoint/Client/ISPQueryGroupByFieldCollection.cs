using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the group by clause of a query.
    /// </summary>
    public interface ISPQueryGroupByFieldCollection : ICollection<ISPQueryGroupByField>
    {
        ISPQueryGroupByField this[int index] { get; set; }

        /// <summary>
        /// Collapse and GroupLimit apply to the whole clause, not to single fields.
        /// </summary>
        bool Collapse { get; set; }

        int GroupLimit { get; set; }

        void SetProperties(XmlNode xmlGroupBy, ISPList list);

        XmlNode ToXml(XmlDocument xmlDocument);
    }
}
