// Stand-in for the Outlook interop type Application (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Application
    {
        Explorers Explorers { [return: MarshalAs(UnmanagedType.Interface)] get; }

        NameSpace Session { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xf00b)] get; }

        string Version { [return: MarshalAs(UnmanagedType.BStr)] get; }

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);
    }

    /// <summary>
    /// The Outlook Application object: its members are those of <see cref="_Application" />.
    /// </summary>
    [ComImport, Guid("00063001-0000-0000-C000-000000000046")]
    public interface Application : _Application
    {
    }
}
