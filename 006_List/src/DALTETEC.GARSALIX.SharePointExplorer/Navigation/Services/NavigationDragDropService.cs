/*
 * Exported through MEF as the navigation drag-and-drop service. It passes drag-over and drop
 * requests on to the injected list service, but only for navigation elements that are lists or
 * folders.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Services
{
    [Export(typeof(INavigationDragDropService))]
    public class NavigationDragDropService : INavigationDragDropService
    {
        [ImportingConstructor]
        public NavigationDragDropService(IListDragDropService listDragDropService)
        {
            this.ListDragDropService = listDragDropService;
        }

        private IListDragDropService ListDragDropService { get; set; }

        public DragDropEffects DragOver(DALTETEC.GARSALIX.SharePoint.Client.ISPNavigationElement spNavigation, DataObject dataObject)
        {
            // Any other element type reports None and Drop below ignores it, so only lists and
            // folders accept dropped data.
            if (spNavigation.Type == SPNavigationElementType.List || spNavigation.Type == SPNavigationElementType.Folder)
                return this.ListDragDropService.DragOver(spNavigation, dataObject);
            else
                return DragDropEffects.None;
        }

        public void Drop(DALTETEC.GARSALIX.SharePoint.Client.ISPNavigationElement spNavigation, DataObject dataObject, FrameworkElement originalSource)
        {
            if (spNavigation.Type == SPNavigationElementType.List || spNavigation.Type == SPNavigationElementType.Folder)
            {
                ListDragDropService.Drop(spNavigation, dataObject, originalSource);
            }
        }
    }
}
