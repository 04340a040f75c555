/*
 * Creates Office custom task panes for Outlook explorers and remembers the pane's last dock side,
 * width, height and visibility in an ExplorerTaskPaneInfo. That info is loaded in the constructor
 * and saved on Dispose. Dock sides are stored as the strings "Left" and "Right"; any other
 * position, stored or set, becomes right. Sizes pass through DpiHelper: the getters convert stored
 * logical values to device values, and the setters convert the incoming device values back.
 * CreateTaskPane for an explorer applies the remembered side and width to each new pane.
 */
namespace DALTETEC.GARSALIX.Outlook.TaskPane.Service
{
    using System;
    using System.Windows;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using Microsoft.Office.Core;

    using DALTETEC.GARSALIX.Infrastructure;
    using DALTETEC.GARSALIX.Infrastructure.Office;
    using DALTETEC.GARSALIX.Infrastructure.Controls.Utilities;

    using Application = Microsoft.Office.Interop.Outlook.Application;
    using MessageBox = System.Windows.Forms.MessageBox;


    public class TaskPaneService : ITaskPaneService
    {
        #region Constants

        private const string Title = "GARSALIX";
        private const string ProgId = "DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes.TaskPane";

        private const string DockPositionLeftValue = "Left";
        private const string DockPositionRightValue = "Right";
        private const string DockPositionFloatingValue = "Floating";

        #endregion

        #region Fields

        /// <summary>
        /// Never null after the constructor, so the Recent properties read it without checks;
        /// Dispose writes it back.
        /// </summary>
        private ExplorerTaskPaneInfo cachedTaskPaneInfo;

        #endregion


        #region Constructor

        public TaskPaneService(ICTPFactory officeCustomTaskPaneFactory)
        {
            if (officeCustomTaskPaneFactory == null)
            {
                throw new ArgumentNullException("officeCustomTaskPaneFactory");
            }

            this.OfficeCustomTaskPaneFactory = officeCustomTaskPaneFactory;

            // Loading here lets the Recent properties work before any pane is created.
            this.EnsureCachedTaskPaneInfo();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Reading maps only "Left" and "Right", so setting a floating or top position and reading
        /// it back returns right.
        /// </summary>
        public MsoCTPDockPosition RecentDockPosition
        {
            get
            {
                return TaskPaneService.GetTaskPaneDockPositionFromString(this.cachedTaskPaneInfo.DockPosition);
            }
            set
            {
                this.cachedTaskPaneInfo.DockPosition = TaskPaneService.GetStringFromTaskPaneDockPosition(value);
            }
        }

        public bool RecentVisibility
        {
            get
            {
                return this.cachedTaskPaneInfo.Visibility;
            }
            set
            {
                this.cachedTaskPaneInfo.Visibility = value;
            }
        }

        public int RecentWidth
        {
            get
            {
                // Both dimensions go into the conversion, but only the width is taken from the
                // result.
                Size size = new Size(this.cachedTaskPaneInfo.Width, this.cachedTaskPaneInfo.Height);

                return (int)DpiHelper.LogicalSizeToDevice(size).Width;
            }
            set
            {
                // The new width is paired with the stored height, and only the converted width is
                // kept.
                Size size = new Size(value, this.cachedTaskPaneInfo.Height);

                Size dipScaledSize = DpiHelper.DeviceSizeToLogical(size);

                this.cachedTaskPaneInfo.Width = (int)dipScaledSize.Width;
            }
        }

        public int RecentHeight
        {
            get
            {
                Size size = new Size(this.cachedTaskPaneInfo.Width, this.cachedTaskPaneInfo.Height);

                return (int)DpiHelper.LogicalSizeToDevice(size).Height;
            }
            set
            {
                // The mirror of RecentWidth: only the converted height is stored.
                Size size = new Size(this.cachedTaskPaneInfo.Width, value);

                Size dipScaledSize = DpiHelper.DeviceSizeToLogical(size);

                this.cachedTaskPaneInfo.Height = (int)dipScaledSize.Height;
            }
        }

        #endregion

        #region Properties (IDispose Members)

        public bool Disposing { get; private set; }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Properties (ITaskPaneService Members)

        /// <summary>
        /// Set to null by Dispose, so creating panes after disposal fails.
        /// </summary>
        public ICTPFactory OfficeCustomTaskPaneFactory { get; private set; }

        #endregion


        #region Methods (ITaskPaneService Members)

        /// <summary>
        /// Creates a pane for an explorer with the remembered side and width. On any failure it
        /// shows the exception text in a message box and returns null, so callers must check for
        /// null.
        /// </summary>
        public CustomTaskPane CreateTaskPane(object outlookExplorer)
        {
            try
            {
                CustomTaskPane customTaskPane = this.OfficeCustomTaskPaneFactory.CreateCTP(TaskPaneService.ProgId, TaskPaneService.Title, outlookExplorer);

                // Panes cannot dock at the top or bottom, in line with only left and right being
                // remembered.
                customTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;

                customTaskPane.DockPosition = RecentDockPosition;

                // RecentDockPosition only ever returns left or right, so this switch always
                // applies the remembered width.
                switch (RecentDockPosition)
                {
                    case MsoCTPDockPosition.msoCTPDockPositionLeft:
                    case MsoCTPDockPosition.msoCTPDockPositionRight:
                        {
                            customTaskPane.Width = RecentWidth;
                            break;
                        }
                }

                return customTaskPane;
            }
            catch (COMException exception)
            {
                MessageBox.Show(exception.ToString());
                return null;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
                return null;
            }
        }

        public CustomTaskPane CreateTaskPane(string axControlId, string title, object parentWindow)
        {
            // Has no error handling: exceptions from the factory reach the caller.
            return this.OfficeCustomTaskPaneFactory.CreateCTP(axControlId, title, parentWindow);
        }

        public CustomTaskPane CreateTaskPane(string axControlId, string title, MsoCTPDockPosition dockPosition, MsoCTPDockPositionRestrict dockPositionRestrict, object parentWindow)
        {
            // Position and restriction are set after creation; a null from the factory would throw
            // here.
            var customTaskPane = this.CreateTaskPane(axControlId, title, parentWindow);

            customTaskPane.DockPosition = dockPosition;
            customTaskPane.DockPositionRestrict = dockPositionRestrict;

            return customTaskPane;
        }

        #endregion

        #region Methods (IDispose Members)

        public void Dispose()
        {
            // The Disposing flag blocks re-entry while cleanup runs, and IsDisposed makes later
            // calls do nothing.
            if (!this.IsDisposed && !this.Disposing)
            {
                this.Disposing = true;

                try
                {
                    if (this.OfficeCustomTaskPaneFactory != null)
                    {
                        // Releases this wrapper's hold on the COM factory before the reference is
                        // dropped.
                        if (Marshal.IsComObject(this.OfficeCustomTaskPaneFactory)) Marshal.ReleaseComObject(this.OfficeCustomTaskPaneFactory);
                        this.OfficeCustomTaskPaneFactory = null;
                    }

                    if (this.cachedTaskPaneInfo != null)
                    {
                        // Persists the remembered layout. Any failure here or in the release is
                        // swallowed, and the service is still marked disposed.
                        ExplorerTaskPaneInfo.Save(this.cachedTaskPaneInfo);
                    }

                }
                catch
                {
                }

                this.IsDisposed = true;
                this.Disposing = false;
            }
        }

        #endregion


        #region Functions

        private void EnsureCachedTaskPaneInfo()
        {
            this.cachedTaskPaneInfo = ExplorerTaskPaneInfo.Load();

            if (this.cachedTaskPaneInfo == null)
            {
                // With nothing saved, it starts on the right with the values 280, 640 and true.
                this.cachedTaskPaneInfo = new ExplorerTaskPaneInfo(TaskPaneService.DockPositionRightValue, 280, 640, true);
            }
        }

        private static MsoCTPDockPosition GetTaskPaneDockPositionFromString(string dockPositionString)
        {
            switch (dockPositionString)
            {
                case (TaskPaneService.DockPositionLeftValue):
                    {
                        return MsoCTPDockPosition.msoCTPDockPositionLeft;
                    }
                case (TaskPaneService.DockPositionRightValue):
                    {
                        return MsoCTPDockPosition.msoCTPDockPositionRight;
                    }
            }

            // Null, "Floating" and any unknown string fall back to right.
            return MsoCTPDockPosition.msoCTPDockPositionRight;
        }

        private static string GetStringFromTaskPaneDockPosition(MsoCTPDockPosition dockPosition)
        {
            switch (dockPosition)
            {
                case MsoCTPDockPosition.msoCTPDockPositionLeft:
                    {
                        return TaskPaneService.DockPositionLeftValue;
                    }
                case MsoCTPDockPosition.msoCTPDockPositionRight:
                    {
                        return TaskPaneService.DockPositionRightValue;
                    }
            }

            // Top, bottom, floating and any other position are saved as "Right".
            return TaskPaneService.DockPositionRightValue;
        }

        #endregion
    }
}
