namespace Microsoft.Office.Interop.Outlook 
{
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;
    using System.Collections;
    using AxInterop = System.Runtime.InteropServices;
    using System.Collections.Generic;

    /// <summary>
    /// Dispatch-only, so the properties resolve by DispId.
    /// </summary>
    [ComImport, Guid("00063007-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Attachment
    {
        string FileName { [DispId(14084)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        OlAttachmentType Type { [DispId(14085)] get; }

        PropertyAccessor PropertyAccessor { [DispId(0xfafd)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("0006303C-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Attachments : IEnumerable
    {
        /// <summary>
        /// Zero when the item has no attachments.
        /// </summary>
        int Count { [DispId(80)] get; }

        /// <summary>
        /// Optional arguments that are left out reach Outlook as missing VARIANTs.
        /// </summary>
        [DispId(101)] [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add([In, MarshalAs(UnmanagedType.Struct)] object Source, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Position, [In, Optional, MarshalAs(UnmanagedType.Struct)] object DisplayName);

        /// <summary>
        /// The index is 1-based, as in other Outlook collections. It is passed as a VARIANT, so a
        /// number or a name object fits.
        /// </summary>
        Attachment this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Values 2 and 3 are not declared, so a value read from Outlook may still fall outside these
    /// names.
    /// </summary>
    public enum OlAttachmentType
    {
        /// <summary>
        /// By value - the attachment is a copy of the file.
        /// </summary>
        olByValue = 1, // 0x00000001
        /// <summary>
        /// By reference - the attachment is a shortcut to the file.
        /// </summary>
        olByReference = 4, // 0x00000004
        /// <summary>
        /// Embedded Outlook item (.msg file).
        /// </summary>
        olEmbeddeditem = 5, // 0x00000005
        /// <summary>
        /// Native "Structured Storage" OLE document.
        /// </summary>
        olOLE = 6, // 0x00000006
    }
}
