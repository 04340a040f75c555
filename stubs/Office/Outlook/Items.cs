// Stand-in for the Outlook interop type Items (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063041-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Items
    {
        int Count { [DispId(80)] get; }

        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.IDispatch)][DispId(81)] get; }
    }

    /// <summary>
    /// The Items collection of a folder (1-based): its members are those of <see cref="_Items" />.
    /// </summary>
    [ComImport, Guid("00063041-0000-0000-C000-000000000046")]
    public interface Items : _Items
    {
    }
}
