/*
 * The same drag-over and drop pair as the list service, but for navigation elements and without
 * data conversion.
 */
using System.Windows;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation
{
    public interface INavigationDragDropService
    {
        DragDropEffects DragOver(ISPNavigationElement spNavigation, DataObject dataObject);

        void Drop(ISPNavigationElement spNavigation, DataObject dataObject, FrameworkElement originalSource);
   }
}
