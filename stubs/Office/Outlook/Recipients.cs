// Stand-in for the Outlook interop type Recipients (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The recipients of an item (1-based).
    /// </summary>
    [ComImport, Guid("0006303B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Recipients
    {
        int Count { [DispId(80)] get; }

        Recipient this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)][DispId(81)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(111)]
        Recipient Add([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
