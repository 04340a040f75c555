/*
 * Declares a dispatch-only view of an Outlook folder that exposes its entry ID, its subfolders,
 * the items it contains, its name and its full folder path.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using AxInterop = System.Runtime.InteropServices;

    [ComImport, Guid("00063006-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface MAPIFolder
    {
        string EntryID { [DispId(0xf01e)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        Folders Folders { [DispId(0x2103)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Items Items { [DispId(0x3100)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Name is the only property here with a setter; EntryID, Folders, Items and FolderPath are
        /// read-only through this interface.
        /// </summary>
        string Name { [DispId(0x3001)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x3001)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        string FolderPath { [DispId(0xfa78)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
