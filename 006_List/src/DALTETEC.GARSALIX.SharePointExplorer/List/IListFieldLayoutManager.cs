/*
 * Proposes a table column width for a field within given bounds; handled tells whether the manager
 * supplied one.
 */
using System.Windows;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IListFieldLayoutManager
    {
        void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext, double minWidth, double maxWidth, out double desiredWidth, out bool handled);
    }
}
