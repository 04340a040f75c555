/*
 * Publishes navigation changes as a NavigationChanged event that is always raised on the
 * dispatcher returned by DispatcherHelper.CurrentDispatcher. A caller on that thread raises the
 * event directly. Any other thread is marshalled with a blocking Invoke. Exceptions, including
 * those thrown by handlers, are logged as warnings and are not rethrown to the caller.
 */
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Events;
using System;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Services
{
    public class NavigationChangeNotificationService : INavigationChangeNotificationService
        
    {
        public event EventHandler<NavigationChangedEventArgs> NavigationChanged;

        public void NotifyChange(ISPNavigationElement spNavigation)
        {
            try
            {
                // A null element is ignored silently, so subscribers never receive event args
                // without an element.
                if (spNavigation != null)
                {
                    Dispatcher dispatcher = DispatcherHelper.CurrentDispatcher;
                    if (dispatcher.CheckAccess())
                    {
                        this.RaiseNavigationChangedEvent(spNavigation);
                    }
                    else
                    {
                        // Invoke is synchronous, so the calling thread waits until every handler
                        // has run on the dispatcher thread.
                        dispatcher.Invoke(new Action(() =>
                        {
                            this.RaiseNavigationChangedEvent(spNavigation);
                        }));
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception.ToString(), Category.Warn, Priority.Medium);
            }
        }

        private void RaiseNavigationChangedEvent(ISPNavigationElement spNavigation)
        {
            if (this.NavigationChanged != null)
            {
                this.NavigationChanged(this, new NavigationChangedEventArgs(spNavigation));
            }
        }
    }
}
