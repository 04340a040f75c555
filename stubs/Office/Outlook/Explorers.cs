// Stand-in for the Outlook interop types Explorers, _Explorers and the ExplorersEvents source interface
// (Microsoft.Office.Interop.Outlook), declared as [ComImport] interfaces compiled into the Outlook assembly; only the members this add-in calls.
// The event provider joins handlers to the real Outlook collection through its connection point.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("0006300A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Explorers
    {
        int Count { [DispId(80)] get; }

        Explorer this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)][DispId(81)] get; }
    }

    /// <summary>
    /// The events the explorers collection raises (the source interface).
    /// </summary>
    [ComImport, Guid("00063078-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ExplorersEvents
    {
        [DispId(0xf001)]
        void NewExplorer([In, MarshalAs(UnmanagedType.Interface)] Explorer Explorer);
    }

    /// <summary>
    /// The events the explorers collection raises, as .NET events.
    /// </summary>
    [ComEventInterface(typeof(ExplorersEvents), typeof(ExplorersEvents_EventProvider))]
    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    /// <summary>
    /// The open explorer windows (1-based): members of <see cref="_Explorers" /> and <see cref="ExplorersEvents_Event" />.
    /// </summary>
    [ComImport, Guid("0006300A-0000-0000-C000-000000000046")]
    public interface Explorers : _Explorers, ExplorersEvents_Event
    {
    }

    /// <summary>
    /// Joins .NET handlers to the <see cref="ExplorersEvents" /> connection point of the collection.
    /// </summary>
    internal sealed class ExplorersEvents_EventProvider : ExplorersEvents_Event
    {
        private static readonly Guid SourceInterfaceId = typeof(ExplorersEvents).GUID;

        private readonly object explorers;

        public ExplorersEvents_EventProvider(object explorers)
        {
            this.explorers = explorers;
        }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer
        {
            add { ComEventsHelper.Combine(this.explorers, SourceInterfaceId, 0xf001, value); }
            remove { ComEventsHelper.Remove(this.explorers, SourceInterfaceId, 0xf001, value); }
        }
    }
}
