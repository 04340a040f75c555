/*
 * Declares a dispatch-only COM interface for an Outlook report item, bound to its GUID by
 * ComImport so the runtime can cast COM objects to it. Because it is dispatch-only, each call is
 * resolved through IDispatch by its DispId, not by member position. Strings are marshaled as BSTRs
 * and interface-typed members as COM interface pointers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Diagnostics.Tracing;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063026-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ReportItem
    {
        Attachments Attachments { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xf815)] get; }
        /// <summary>
        /// Each read-write property uses one DispId for both accessors. Properties with only a
        /// getter, such as EntryID, cannot be assigned.
        /// </summary>
        string Categories { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x9001)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0x9001)] set; }
        string ConversationIndex { [return: MarshalAs(UnmanagedType.BStr)][DispId(0xfac0)] get; }
        string ConversationTopic { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x70)] get; }
        DateTime CreationTime { [DispId(0x3007)] get; }
        string EntryID { [return: MarshalAs(UnmanagedType.BStr)][DispId(0xf01e)] get; }
        Inspector GetInspector { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xf03e)] get; }
        OlImportance Importance { [DispId(0x17)] get; [param: In][DispId(0x17)] set; }
        OlSensitivity Sensitivity { [DispId(0x36)] get; [param: In][DispId(0x36)] set; }
        string Subject { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x37)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0x37)] set; }
        bool UnRead { [DispId(0xf01c)] get; [param: In][DispId(0xf01c)] set; }

        /// <summary>
        /// Move hands back a raw IDispatch wrapped as object, and callers cast it to the item
        /// interface they expect.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(0xf034)]
        object Move([In, MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);
        [DispId(0xf048)]
        void Save();
        /// <summary>
        /// Type may be omitted, and UnmanagedType.Struct sends it as a VARIANT.
        /// </summary>
        [DispId(0xf051)]
        void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);

        PropertyAccessor PropertyAccessor { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xfafd)] get; }
    }
}
