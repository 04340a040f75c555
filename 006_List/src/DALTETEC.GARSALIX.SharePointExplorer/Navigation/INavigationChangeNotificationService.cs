/*
 * Publish-subscribe point for navigation changes: NotifyChange reports an element, and
 * NavigationChanged is the event listeners subscribe to.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Events;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation
{
    public interface INavigationChangeNotificationService
    {
        event EventHandler<NavigationChangedEventArgs> NavigationChanged;
        void NotifyChange(ISPNavigationElement spNavigation);
    }
}
