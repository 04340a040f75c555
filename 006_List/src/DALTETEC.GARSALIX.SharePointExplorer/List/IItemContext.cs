/*
 * Describes an item: its SharePoint item, folder flag, owning view context, and display values
 * looked up by field name.
 */
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IItemContext
    {
        bool IsFolder { get; }

        ISPItem SPItem { get; }

        IViewContext ViewContext { get; }

        object GetDisplayValue(string fieldName);
    }
}
