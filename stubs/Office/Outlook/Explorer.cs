// Stand-in for the Outlook interop types Explorer, _Explorer and the ExplorerEvents_10 source interface
// (Microsoft.Office.Interop.Outlook), declared as [ComImport] interfaces compiled into the Outlook assembly; only the members this add-in calls.
// Members without a DispId are bound by name through IDispatch. The event provider joins handlers to a real
// Outlook explorer through its connection point, as the primary interop assembly's provider does.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063003-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Explorer
    {
        string Caption { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// The events an explorer raises (the source interface).
    /// </summary>
    [ComImport, Guid("0006304F-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ExplorerEvents_10
    {
        [DispId(0xf001)]
        void Activate();
    }

    /// <summary>
    /// The events an explorer raises, as .NET events.
    /// </summary>
    [ComEventInterface(typeof(ExplorerEvents_10), typeof(ExplorerEvents_10_EventProvider))]
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
    }

    /// <summary>
    /// An Outlook explorer window: its members are those of <see cref="_Explorer" /> and <see cref="ExplorerEvents_10_Event" />.
    /// </summary>
    [ComImport, Guid("00063003-0000-0000-C000-000000000046")]
    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    /// <summary>
    /// Joins .NET handlers to the <see cref="ExplorerEvents_10" /> connection point of an explorer.
    /// </summary>
    internal sealed class ExplorerEvents_10_EventProvider : ExplorerEvents_10_Event
    {
        private static readonly Guid SourceInterfaceId = typeof(ExplorerEvents_10).GUID;

        private readonly object explorer;

        public ExplorerEvents_10_EventProvider(object explorer)
        {
            this.explorer = explorer;
        }

        public event ExplorerEvents_10_ActivateEventHandler Activate
        {
            add { ComEventsHelper.Combine(this.explorer, SourceInterfaceId, 0xf001, value); }
            remove { ComEventsHelper.Remove(this.explorer, SourceInterfaceId, 0xf001, value); }
        }
    }
}
