// Stand-in for the Outlook interop type StorageItem (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("000630CB-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _StorageItem
    {
        DateTime CreationTime { [DispId(0x3007)] get; }
        string EntryID { [return: MarshalAs(UnmanagedType.BStr)][DispId(0xf01e)] get; }
        string Subject { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x37)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0x37)] set; }
    }

    /// <summary>
    /// The StorageItem object: its members are those of <see cref="_StorageItem" />.
    /// </summary>
    [ComImport, Guid("000630CB-0000-0000-C000-000000000046")]
    public interface StorageItem : _StorageItem
    {
    }
}
