// Stand-in for the Outlook interop type Folders (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063040-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Folders
    {
        int Count { [DispId(80)] get; }

        MAPIFolder this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)][DispId(81)] get; }
    }

    /// <summary>
    /// The Folders collection (by 1-based index or by name): its members are those of <see cref="_Folders" />.
    /// </summary>
    [ComImport, Guid("00063040-0000-0000-C000-000000000046")]
    public interface Folders : _Folders
    {
    }
}
