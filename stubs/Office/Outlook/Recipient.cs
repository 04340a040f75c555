// Stand-in for the Outlook interop type Recipient (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls. Members without a DispId are bound by name through IDispatch.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// One recipient of an item; <see cref="Type" /> holds an <see cref="OlMailRecipientType" /> value.
    /// </summary>
    [ComImport, Guid("00063045-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Recipient
    {
        AddressEntry AddressEntry { [return: MarshalAs(UnmanagedType.Interface)][DispId(121)] get; }

        PropertyAccessor PropertyAccessor { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xfafd)] get; }

        bool Resolved { [DispId(100)] get; }

        int Type { [DispId(3093)] get; [param: In][DispId(3093)] set; }

        [DispId(113)]
        bool Resolve();
    }
}
