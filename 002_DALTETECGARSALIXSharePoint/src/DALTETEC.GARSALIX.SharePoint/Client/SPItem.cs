/*
 * Describes a list or library item as an indexable bag of field values, with file and folder
 * details. Items can also form a tree through Parent and SubItems, where IsGroup marks grouping
 * nodes rather than real rows.
 */
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePoint.Client
{
    public interface ISPItem
    {
        string Id { get; set; }

        string Title { get; set; }

        string DocIcon { get; set; }

        ISPResource DocIconResource { get; set; }

        ISPResource DocIconOverlayResource { get; set; }

        bool IsGroup { get; set; }

        ISPItemCollection SubItems { get; set; }

        ISPItem Parent { get; set; }

        string FileRef { get; set; }
        string FileLeafRef { get; set; }
        string FileSize { get; set; }
        bool CheckedOut { get; set; }

        ISPFieldCollection Fields { get; set; }

        /// <summary>
        /// Values are looked up by field name and typed only as object, so callers must know what
        /// each field yields.
        /// </summary>
        object this[string fieldName] { get; set; }

        bool IsFolder { get; set; }
    }
}
