using System;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Native;
using DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes;
using DALTETEC.GARSALIX.Outlook.TaskPane;
using DALTETEC.GARSALIX.Outlook.TaskPane.Service;

namespace DALTETEC.GARSALIX.Outlook.Core
{
    public sealed partial class SafeExplorer : ISafeExplorer, IDisposable
    {
        /// <summary>
        /// Created once a top-level window matching the Explorer's caption is found. It stays null
        /// until then, and InitializeNativeMsoControls never replaces it once it is set.
        /// </summary>
        internal NativeExplorer nativeExplorer;

        /// <summary>
        /// Set during teardown so that size changes raised while disposing do not overwrite the
        /// remembered pane width.
        /// </summary>
        bool disposing = false;
        /// <summary>
        /// Becomes true only after the child view step has run, even when no shell service was
        /// found, so that step is never retried.
        /// </summary>
        bool isTaskPaneAndTaskPaneChildInitialized = false;
        /// <summary>
        /// Guards the one-time state check in OutlookExplorer_Activate, which Outlook raises
        /// repeatedly.
        /// </summary>
        bool isActivatedFlag = false;

        #region Properties

        public ISafeApplication Application { get; private set; }

        public Explorer OutlookExplorer { get; private set; }
        
        /// <summary>This is the handle for the wnd that hosts the Explorer. Can be the Explorer itself or a child of the Explorer.</summary>
        public IntPtr OutlookExplorerHandle { get; private set; }

        /// <summary>
        /// True if the current TaskPane is Visible. False if TaskPane is Invisible/uninitialized.
        /// </summary>
        public bool IsTaskPaneVisible
        {
            get
            {
                // False while the pane has not been created yet.
                return (TaskPane != null && TaskPane.Visible);
            }
        }

        /// <summary>
        /// Environment.TickCount at the last mouse click, in milliseconds since system start. The
        /// value wraps to negative after about 24.9 days and stays zero until the first click.
        /// </summary>
        public int ActivationTimestamp { get; private set; }

        /// <summary>
        /// Can be null, so you will have to check for this.
        /// </summary>
        public CustomTaskPane TaskPane { get; private set; }

        /// <summary>
        /// This is the Root of TaskPane.
        /// Can be null, so you will have to check for this.
        /// </summary>
        public DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes.TaskPane TaskPaneControl { get; private set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Does nothing while the pane does not exist, so callers may invoke it before
        /// initialization.
        /// </summary>
        public void ShowTaskPane()
        {
            if (TaskPane != null && !TaskPane.Visible)
            {
                TaskPane.Visible = true;                
            }
        }

        public void HideTaskPane()
        {
            if (TaskPane != null && TaskPane.Visible)
            {
                TaskPane.Visible = false;                
            }
        }

        public void MoveTaskPane(MsoCTPDockPosition dockPosition)
        {
            // Only left, right and floating are accepted; top and bottom docking throw.
            if (dockPosition == MsoCTPDockPosition.msoCTPDockPositionTop || dockPosition == MsoCTPDockPosition.msoCTPDockPositionBottom) { throw new ArgumentOutOfRangeException("dockPosition"); }

            // Without a pane the position is only recorded on the service, and the following
            // ShowTaskPane call does nothing.
            if (TaskPane == null)
            {
                var safeTaskPaneSvc = (TaskPaneService)Application.TaskPaneService;
                safeTaskPaneSvc.RecentDockPosition = dockPosition;
            }
            else
            {                 
                TaskPane.DockPosition = dockPosition;
            }            
            this.ShowTaskPane();            
        }

        #endregion Methods

        #region private methods

        /// <summary>
        /// If the add-in is already loaded, its state-change event will not fire again. The handler
        /// is therefore invoked directly, then subscribed for later changes.
        /// </summary>
        void Initialize()
        {
            this.InitializeNativeMsoControls();

            if (Application.Addin.CurrentState == AddinState.Loaded)
            {
                this.Addin_CurrentStateChanged(this, EventArgs.Empty);
            }
            Application.Addin.CurrentStateChanged += this.Addin_CurrentStateChanged;
        }

        void InitializeNativeMsoControls()
        {
            // Succeeds at most once. Until the window is found, every activation tries again.
            if (OutlookExplorer != null && nativeExplorer == null)
            {
                IntPtr wnd = IntPtr.Zero;

                if (OutlookExplorer.Caption != null)
                {
                    // Searches top-level windows of the Explorer window class whose title equals
                    // the caption. If two Explorers show the same caption, the first match is
                    // returned.
                    wnd = SafeNativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "rctrl_renwnd32", OutlookExplorer.Caption);
                }

                // When nothing matches, the handle stays IntPtr.Zero and no window callbacks are
                // wired.
                if (wnd != System.IntPtr.Zero)
                {
                    nativeExplorer = new NativeExplorer(wnd)
                    {
                        OnActivatedAction = this.OnActivated,
                        OnDeactivatedAction = this.OnDeactivated,
                        OnMouseClickAction = this.OnMouseClick,
                        OnClosedAction = this.OnClosed
                    };

                    // The same handle is later passed to WindowManager on activation, click and
                    // destruction.
                    OutlookExplorerHandle = wnd;
                    WindowManager.OnHostWindowCreated(this.OutlookExplorerHandle);
                }
            }            
        }

        /// <summary>
        /// This can make GARSALIX. Hangup for some reason. Doing this only once to make sure we lower this effect.
        /// </summary>
        void InitializeTaskPaneView()
        {
            try
            {
                // Each call does one step: an earlier call creates the pane, and a later call
                // creates its child view.
                if (!isTaskPaneAndTaskPaneChildInitialized)
                {
                    if (Application.Addin.CurrentState == AddinState.Loaded)
                    {
                        if (this.TaskPane == null) // initialize this because it can be null
                        {
                            InitializeTaskPane();
                        }
                        
                        else if (this.TaskPaneControl.Child == null) // initialize the taskpane child.
                        {
                            ITaskPaneShell taskPaneShell = null;

                            try
                            {
                                taskPaneShell =  ServiceLocator.Current.GetInstance<ITaskPaneShell>();
                            }
                            catch {}

                            if (taskPaneShell != null)
                            {
                                this.TaskPaneControl.Child = taskPaneShell.CreateView();
                            }
                            isTaskPaneAndTaskPaneChildInitialized = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so no exception leaves this method.
                Logger.Current.Log(ex);
            }
        }

        void OnActivated()
        {
            WindowManager.OnHostWindowActivated(this.OutlookExplorerHandle);
        }

        public void OnDeactivated()
        {
        }

        void OnMouseClick()
        {
            // Only a click updates this timestamp; window activation alone does not.
            this.ActivationTimestamp = Environment.TickCount;
            WindowManager.OnHostWindowActivated(this.OutlookExplorerHandle);
        }

        void OnClosed()
        {
            try
            {
                // Any exception from either step is swallowed, so a failing cleanup never escapes
                // the close callback.
                WindowManager.OnHostWindowDestroyed(this.OutlookExplorerHandle);
                this.Dispose();
            }
            catch {}
        }

        void Addin_CurrentStateChanged(object sender, EventArgs e)
        {
            // Initialization Logic             
            if (Application.Addin.CurrentState == AddinState.Loaded && TaskPane == null && TaskPaneControl == null)
            {
                // Reached only while neither pane nor control exists, so from here
                // InitializeTaskPaneView only ever takes the pane-creation step.
                this.InitializeTaskPaneView();
            }
        }

        private void TaskPane_DockPositionStateChange(Microsoft.Office.Core.CustomTaskPane customTaskPaneInst)
        {
            try
            {
                if (TaskPane != null)
                {
                    // update task pane dock position
                    var safeTaskPaneSvc = (TaskPaneService)Application.TaskPaneService;
                    // Keeps the service's remembered position in step with docking changes made by
                    // the user.
                    safeTaskPaneSvc.RecentDockPosition = TaskPane.DockPosition;

                    // update ribbon toggle button states
                    var safeRibbonSvc = (DALTETEC.GARSALIX.Outlook.Ribbon.RibbonService)Application.RibbonService;
                    // Invalidating the toggle buttons makes Office ask again for their pressed
                    // state.
                    safeRibbonSvc.InvalidateNavigationToggleButtons();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        private void TaskPane_VisibleStateChange(Microsoft.Office.Core.CustomTaskPane customTaskPaneInst)
        {
            try
            {
                if (TaskPane != null)
                {
                    // update task pane visibility state
                    var safeTaskPaneSvc = (TaskPaneService)Application.TaskPaneService;
                    // Mirrors every show and hide of the pane into the service.
                    safeTaskPaneSvc.RecentVisibility = TaskPane.Visible;

                    // update ribbon toggle button states
                    var safeRibbonSvc = (DALTETEC.GARSALIX.Outlook.Ribbon.RibbonService)Application.RibbonService;
                    safeRibbonSvc.InvalidateNavigationToggleButtons();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        private void TaskPaneControl_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Remember the last width. It should be implicit that once a user has resized the Taskpane again, that we
                // remember the latest taskpane width.
                if (this.IsTaskPaneVisible && !disposing)
                {
                    // Remember the width of the left/right dockpanes, top/bottom docking do not honour the width
                    var dockPosition = TaskPane.DockPosition;
                    // Only left and right docking store a width. Floating, top and bottom fall
                    // through and leave the remembered width unchanged.
                    switch (dockPosition)
                    {
                        case Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft:
                        case Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight:
                            var safeTaskPaneSvc = (TaskPaneService)Application.TaskPaneService;
                            safeTaskPaneSvc.RecentWidth = TaskPane.Width;
                            break;
                        // default: none for initial value, top and bottom
                        // If we are a float, i.e Floating (done for initial value), then do not remember the dimensions.
                        // If we are "top or bottom, do not remember the dimensions because it doesn't apply for top/bottom (possible side-effect). 
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex);
            }
        }

        // This will be used to do all the necessary initialization of Wnds and WndEvents
        void OutlookExplorer_Activate()
        {
            // Called on every activation, before the flag check, so a window not found on an
            // earlier activation can still be bound later.
            InitializeNativeMsoControls();

            // the event is fired even for child wnds for example. We only intercept the first one to complete the initialization.
            // then we ignore further invocations.
            if (!isActivatedFlag)
            {
                isActivatedFlag = true;

                if (Application.Addin.CurrentState == AddinState.Loaded)
                {
                    // Runs the same path as a load event, at most once per Explorer.
                    this.Addin_CurrentStateChanged(this, EventArgs.Empty);                    
                }
            }  
        }

        #endregion private methods
    }
}
