/*
 * Ties an Outlook explorer window to the add-in. The constructor checks its arguments, stores the
 * application and explorer, records a tick timestamp, hooks the explorer's Activate event and then
 * calls Initialize. InitializeTaskPane asks the application's task pane service for a pane for
 * this explorer, hooks its dock and visibility events and places the shell's view inside it.
 * Dispose reverses this work once: it unhooks every handler, releases the COM wrappers, disposes
 * the native explorer and finally removes the wrapper from the application's explorers collection.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Outlook;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Outlook.TaskPane;
using DALTETEC.GARSALIX.Outlook.TaskPane.Service;

namespace DALTETEC.GARSALIX.Outlook.Core
{
    public sealed partial class SafeExplorer
    {
        #region Constructors

        /// <summary>
        /// Wraps an Outlook explorer window: tracks its activation and gives it the add-in's task pane once the add-in is loaded.
        /// </summary>
        public SafeExplorer(ISafeApplication application, Explorer outlookExplorer)
        {
            // Both arguments are checked before any field is set, so a failed construction leaves
            // no event hooked.
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (outlookExplorer == null)
            {
                throw new ArgumentNullException("outlookExplorer");
            }

            Application = application;
            OutlookExplorer = outlookExplorer;
            // Environment.TickCount counts milliseconds since system start in an int. It wraps to
            // negative after about 24.9 days, so the stored value is only meaningful relative to
            // other TickCount readings.
            ActivationTimestamp = Environment.TickCount;

            // Dispose detaches this same handler. Without that step, the COM event source would
            // keep this wrapper reachable after the window closes.
            OutlookExplorer.Activate += this.OutlookExplorer_Activate;

            this.Initialize();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Unhooks the explorer, its task pane and its window, and leaves the explorers collection.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before any cleanup step. A repeated or re-entrant call therefore
            // returns at once instead of unhooking and releasing the same objects twice.
            if (disposing)
            {
                return;
            }

            disposing = true;

            try
            {
                if (Application != null && Application.Addin != null)
                {
                    Application.Addin.CurrentStateChanged -= this.Addin_CurrentStateChanged;
                }

                // Detaching SizeChanged before the reference is dropped stops the pane control
                // from calling back into a disposed wrapper.
                if (TaskPaneControl != null)
                {
                    TaskPaneControl.SizeChanged -= this.TaskPaneControl_SizeChanged;
                    TaskPaneControl = null;
                }

                if (TaskPane != null)
                {
                    TaskPane.DockPositionStateChange -= this.TaskPane_DockPositionStateChange;
                    TaskPane.VisibleStateChange -= this.TaskPane_VisibleStateChange;
                    // ReleaseComObject decrements the wrapper's reference count. The field is
                    // cleared right afterwards, so no later code touches a released wrapper.
                    if (Marshal.IsComObject(TaskPane)) Marshal.ReleaseComObject(TaskPane);
                    TaskPane = null;
                }

                if (nativeExplorer != null)
                {
                    nativeExplorer.Dispose();
                    nativeExplorer = null;
                }

                if (OutlookExplorer != null)
                {
                    OutlookExplorer.Activate -= this.OutlookExplorer_Activate;
                    if (Marshal.IsComObject(OutlookExplorer)) Marshal.ReleaseComObject(OutlookExplorer);
                    OutlookExplorer = null;
                }

                // Removal from the collection comes last. If any earlier step throws, the catch
                // block logs it and this wrapper stays in the collection.
                if (Application != null && Application.Explorers != null)
                {
                    Application.Explorers.Remove(this);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so Dispose never throws. Because disposing
                // is already true, a partly finished cleanup is not retried.
                Logger.Current.Log(ex);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Creates the explorer's task pane, hooks its events and puts the task-pane shell's view into it.
        /// </summary>
        void InitializeTaskPane()
        {
            // The cast to the concrete service throws InvalidCastException if the registered
            // service is a different implementation.
            var taskPaneService = (TaskPaneService)Application.TaskPaneService;

            TaskPane = taskPaneService.CreateTaskPane(OutlookExplorer);
            // A null pane means no events are hooked and the visibility step is skipped. Dispose
            // then finds TaskPane null and does nothing for it.
            if (TaskPane == null)
            {
                return;
            }

            TaskPane.DockPositionStateChange += this.TaskPane_DockPositionStateChange;
            TaskPane.VisibleStateChange += this.TaskPane_VisibleStateChange;

            // The "as" cast yields null when the pane's content is another control type. In that
            // case no child view is set, but the pane still gets its visibility below.
            TaskPaneControl = TaskPane.ContentControl as DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes.TaskPane;
            if (TaskPaneControl != null)
            {
                TaskPaneControl.SizeChanged += this.TaskPaneControl_SizeChanged;

                ITaskPaneShell taskPaneShell = null;
                // Any failure to resolve the shell is swallowed. The pane then stays empty and
                // isTaskPaneAndTaskPaneChildInitialized stays false.
                try
                {
                    taskPaneShell = ServiceLocator.Current.GetInstance<ITaskPaneShell>();
                }
                catch {}

                if (taskPaneShell != null)
                {
                    TaskPaneControl.Child = taskPaneShell.CreateView();
                    isTaskPaneAndTaskPaneChildInitialized = true;
                }
            }

            // A new pane starts with the visibility the service last recorded, rather than the
            // pane's own default.
            TaskPane.Visible = taskPaneService.RecentVisibility;
        }

        #endregion
    }
}
