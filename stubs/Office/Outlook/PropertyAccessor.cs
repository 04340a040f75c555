// Stand-in for the Outlook interop type PropertyAccessor (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Reads MAPI properties of an item, attachment, recipient or address entry by schema name.
    /// </summary>
    [ComImport, Guid("0006302D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface PropertyAccessor
    {
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(0xfa9a)]
        object GetProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName);
    }
}
