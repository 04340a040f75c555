/*
 * Drag-and-drop onto a list location: DragOver reports which effect to allow for the data, Drop
 * handles it, and ConvertDataObject turns the data into an object.
 */
using System.Windows;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List
{
    public interface IListDragDropService
    {
        DragDropEffects DragOver(ISPNavigationElement spNavigation, DataObject dataObject);

        void Drop(ISPNavigationElement spNavigation, DataObject dataObject, FrameworkElement originalSource);

        object ConvertDataObject(DataObject dataObject);
    }
}
