using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents the where clause of a query.
    /// </summary>
    public interface ISPQueryWhereFieldCollection : ICollection<ISPQueryWhereField>
    {
        ISPQueryWhereField this[int index] { get; set; }

        void SetProperties(XmlNode xmlWhere, ISPList list);

        /// <summary>
        /// It needs the target document, since a node can only be appended to the document that
        /// made it.
        /// </summary>
        XmlNode ToXml(XmlDocument xmlDocument);
    }
}
