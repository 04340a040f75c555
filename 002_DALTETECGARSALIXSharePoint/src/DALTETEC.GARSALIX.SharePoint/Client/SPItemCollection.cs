/*
 * Describes the item collection a list query yields. Items can be looked up by position, by a
 * field value, or by the values of one or two group-by fields. The returned item count and the
 * paging position for the next page are kept as strings.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    /// <summary>
    /// Represents a collection of items in the list or document library
    /// </summary>
    public interface ISPItemCollection : ICollection<ISPItem>
    {
        ISPItem this[int index] { get; set; }

        ISPItem this[ISPField field, object value] { get; }
        ISPItem this[ISPQueryGroupByField groupByField, object value] { get; }
        ISPItem this[ISPQueryGroupByField groupByField1, object value1, ISPQueryGroupByField groupByField2, object value2] { get; }

        string ItemCount { get; set; }
        string ListItemCollectionPositionNext { get; set; }
    }
}
