/*
 * A list view: its names, visible and grouping fields, paging and row limit, query, and the sort
 * and filters applied to it; UpdateProperties fills these from a View element, using the given
 * list to find the fields that element refers to.
 */
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a list view.
    /// </summary>
    public interface ISPView
    {
        bool DefaultView { get; set; }

        string DisplayName { get; set; }

        ISPFieldCollection Fields { get; set; }

        ISPFieldCollection GroupByFields { get; set; }

        bool Hidden { get; set; }

        string InternalName { get; set; }

        bool Paged { get; set; }

        int RowLimit { get; set; }

        string Url { get; set; }

        ISPQuery Query { get; set; }

        bool Loaded { get; set; }

        ISPResourceProvider ResourceProvider { get; set; }

        ISPQueryOrderByField Sort { get; set; }

        ISPQueryWhereFieldCollection Filters { get; set; }

        void UpdateProperties(XmlNode xmlView, ISPList list);
    }
}
