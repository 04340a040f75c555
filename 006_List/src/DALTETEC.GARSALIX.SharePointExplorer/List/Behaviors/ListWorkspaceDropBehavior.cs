/*
 * Turns an element into a drop zone for a SharePoint list workspace. While data is dragged over
 * it, an overlay element (DropTarget) is shown if the list drag-drop service reports an allowed
 * effect. On drop, the dropped data is converted and handed to the workspace's upload dialog. The
 * drag-over and drop handlers apply the same gate, refusing when the enclosing ListWorkspace has
 * no list, has a dialog open, or shows a list that is not a document library. The overlay's
 * visibility is the state shared between the handlers: drag-over shows it, drag-leave hides it,
 * and the deferred drop action proceeds only while it is still visible.
 */
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views;
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Behaviors
{
    public class ListWorkspaceDropBehavior : Behavior<FrameworkElement>
    {
        #region Public Members

        /// <summary>
        /// Navigation element passed unchanged to ListDragDropService.DragOver, which decides the
        /// allowed drop effect.
        /// </summary>
        public static readonly DependencyProperty NavigationProperty =
           DependencyProperty.Register("Navigation", typeof(ISPNavigationElement), typeof(ListWorkspaceDropBehavior), new PropertyMetadata(null));
        /// <summary>
        /// Overlay element that is shown while a valid drag hovers and collapsed on drag leave or
        /// drop; it is also the starting point for finding the ListWorkspace ancestor used by the
        /// gating checks.
        /// </summary>
        public static readonly DependencyProperty DropTargetProperty =
           DependencyProperty.Register("DropTarget", typeof(FrameworkElement), typeof(ListWorkspaceDropBehavior), new PropertyMetadata(null));


        public ISPNavigationElement Navigation
        {
            get
            {
                return GetValue(NavigationProperty) as ISPNavigationElement;
            }
            set
            {
                SetValue(NavigationProperty, value);
            }
        }

        public FrameworkElement DropTarget
        {
            get
            {
                return GetValue(DropTargetProperty) as FrameworkElement;
            }
            set
            {
                SetValue(DropTargetProperty, value);
            }
        }

        /// <summary>
        /// Resolved from the service locator in OnAttached, so it is null until the behavior is
        /// attached.
        /// </summary>
        public IListDragDropService ListDragDropService { get; private set; }

        #endregion

        #region Protected Members

        protected override void OnAttached()
        {
            base.OnAttached();

            ListDragDropService = ServiceLocator.Current.GetInstance<IListDragDropService>();

            AssociatedObject.AllowDrop = true;
            // The Preview events tunnel, so this behavior sees drag events before descendant
            // elements do; all of these subscriptions are removed again in
            // AssociatedObject_Unloaded.
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
            AssociatedObject.PreviewDragOver += AssociatedObject_PreviewDragOver;
            AssociatedObject.PreviewDrop += AssociatedObject_PreviewDrop;

            // DropTarget must already be set when the behavior attaches, because it is
            // dereferenced here without a null check.
            DropTarget.AllowDrop = true;
            DropTarget.PreviewDragLeave += DropTarget_PreviewDragLeave;
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
            AssociatedObject.PreviewDragOver -= AssociatedObject_PreviewDragOver;
            AssociatedObject.PreviewDrop -= AssociatedObject_PreviewDrop;
            DropTarget.PreviewDragLeave -= DropTarget_PreviewDragLeave;
        }

        private void AssociatedObject_PreviewDragOver(object sender, DragEventArgs e)
        {
            bool dropEnabled = true;

            // When no ListWorkspace ancestor is found the gate below is skipped and the drop stays
            // enabled.
            ListWorkspace workspaceWindow = DropTarget.GetParent<ListWorkspace>();
            if (workspaceWindow != null)
            {
                // A null List disables the drop just as an open dialog does, while a List whose
                // SPList is null passes both checks and stays enabled.
                if (workspaceWindow.ViewModel.List == null || workspaceWindow.ViewModel.List.DialogName != null)
                {
                    // Dialog is open, don't handle drop event.
                    dropEnabled = false;
                }
                else if (workspaceWindow.ViewModel.List != null
                    && workspaceWindow.ViewModel.List.SPList != null
                    && workspaceWindow.ViewModel.List.SPList.IsDocumentLibrary == false)
                {
                    // Not a document library
                    dropEnabled = false;
                }
            }

            if (dropEnabled)
            {
                // The as-cast gives the service null when the drag data is not a DataObject.
                var dataObject = e.Data as DataObject;
                e.Effects = System.Windows.DragDropEffects.None;
                // Marking the event handled stops other elements from handling this drag-over, and
                // the effect returned by the service becomes the drag effect; any effect other
                // than None reveals the overlay.
                e.Handled = true;
                e.Effects = this.ListDragDropService.DragOver(this.Navigation, dataObject);
                if (e.Effects != System.Windows.DragDropEffects.None && DropTarget.Visibility != System.Windows.Visibility.Visible)
                {
                    DropTarget.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void AssociatedObject_PreviewDrop(object sender, DragEventArgs e)
        {
            bool dropEnabled = true;

            // Repeats the drag-over gate so that a drop is refused under exactly the same
            // conditions.
            ListWorkspace workspaceWindow = DropTarget.GetParent<ListWorkspace>();
            if (workspaceWindow != null)
            {
                if (workspaceWindow.ViewModel.List == null || workspaceWindow.ViewModel.List.DialogName != null)
                {
                    // Dialog is open, don't handle drop event.
                    dropEnabled = false;
                }
                else if (workspaceWindow.ViewModel.List != null
                    && workspaceWindow.ViewModel.List.SPList != null
                    && workspaceWindow.ViewModel.List.SPList.IsDocumentLibrary == false)
                {
                    // Not a document library
                    dropEnabled = false;
                }
            }

            if (dropEnabled)
            {
                e.Handled = true;
                // The upload work is posted to the dispatcher at Send priority and runs after this
                // handler returns; the lambda captures e and workspaceWindow, so e.Data is read at
                // that later time.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(delegate ()
                {
                    // The overlay's visibility is the go-ahead: it is only visible if an earlier
                    // drag-over got an effect other than None and no drag leave has collapsed it
                    // since.
                    if (DropTarget.Visibility == Visibility.Visible)
                    {
                        DropTarget.Visibility = Visibility.Collapsed;

                        if (workspaceWindow != null && workspaceWindow.ViewModel.List != null)
                        {
                            // DialogData is filled before ShowDialogCommand executes, so the
                            // converted data is already set when the upload dialog is requested.
                            workspaceWindow.ViewModel.List.DialogData = ListDragDropService.ConvertDataObject(e.Data as DataObject);
                            workspaceWindow.ViewModel.List.ShowDialogCommand.Execute(ViewNames.UploadDialog);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Hides the overlay when the drag leaves DropTarget; the deferred drop action then does
        /// nothing, because it requires a visible overlay.
        /// </summary>
        private void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (DropTarget.Visibility == Visibility.Visible)
            {
                DropTarget.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks up the logical tree from AssociatedObject through FrameworkElement.Parent and
        /// returns the first DataContext that implements IListContext, or null when the chain ends
        /// without one or any step throws.
        /// </summary>
        private IListContext GetListContext()
        {
            IListContext listContext = null;
            try
            {
                FrameworkElement element = this.AssociatedObject;
                while (element != null)
                {
                    object o = element.DataContext;
                    listContext = o as IListContext;
                    if (listContext != null)
                        break;

                    element = element.Parent as FrameworkElement;
                }
            }
            catch
            {
                listContext = null;
            }

            return listContext;
        }

        #endregion
    }
}
