// Stand-in for the Office interop types CustomTaskPane, _CustomTaskPane and the _CustomTaskPaneEvents source interface
// (Microsoft.Office.Core), declared as [ComImport] interfaces compiled into the Outlook assembly; only the members this add-in calls.
// The event provider joins handlers to a real Office task pane through its connection point.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000C033B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _CustomTaskPane
    {
        object ContentControl { [return: MarshalAs(UnmanagedType.IDispatch)][DispId(4)] get; }

        int Width { [DispId(6)] get; [param: In][DispId(6)] set; }

        bool Visible { [DispId(3)] get; [param: In][DispId(3)] set; }

        MsoCTPDockPosition DockPosition { [DispId(7)] get; [param: In][DispId(7)] set; }

        MsoCTPDockPositionRestrict DockPositionRestrict { [DispId(8)] get; [param: In][DispId(8)] set; }
    }

    /// <summary>
    /// The events a task pane raises (the source interface).
    /// </summary>
    [ComImport, Guid("000C033C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _CustomTaskPaneEvents
    {
        [DispId(1)]
        void VisibleStateChange([In, MarshalAs(UnmanagedType.Interface)] CustomTaskPane CustomTaskPaneInst);

        [DispId(2)]
        void DockPositionStateChange([In, MarshalAs(UnmanagedType.Interface)] CustomTaskPane CustomTaskPaneInst);
    }

    /// <summary>
    /// The events a task pane raises, as .NET events.
    /// </summary>
    [ComEventInterface(typeof(_CustomTaskPaneEvents), typeof(_CustomTaskPaneEvents_EventProvider))]
    public interface _CustomTaskPaneEvents_Event
    {
        event _CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;

        event _CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange;
    }

    /// <summary>
    /// An Office custom task pane: members of <see cref="_CustomTaskPane" /> and <see cref="_CustomTaskPaneEvents_Event" />.
    /// </summary>
    [ComImport, Guid("000C033B-0000-0000-C000-000000000046")]
    public interface CustomTaskPane : _CustomTaskPane, _CustomTaskPaneEvents_Event
    {
    }

    /// <summary>
    /// Joins .NET handlers to the <see cref="_CustomTaskPaneEvents" /> connection point of a task pane.
    /// </summary>
    internal sealed class _CustomTaskPaneEvents_EventProvider : _CustomTaskPaneEvents_Event
    {
        private static readonly Guid SourceInterfaceId = typeof(_CustomTaskPaneEvents).GUID;

        private readonly object taskPane;

        public _CustomTaskPaneEvents_EventProvider(object taskPane)
        {
            this.taskPane = taskPane;
        }

        public event _CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange
        {
            add { ComEventsHelper.Combine(this.taskPane, SourceInterfaceId, 1, value); }
            remove { ComEventsHelper.Remove(this.taskPane, SourceInterfaceId, 1, value); }
        }

        public event _CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange
        {
            add { ComEventsHelper.Combine(this.taskPane, SourceInterfaceId, 2, value); }
            remove { ComEventsHelper.Remove(this.taskPane, SourceInterfaceId, 2, value); }
        }
    }
}
