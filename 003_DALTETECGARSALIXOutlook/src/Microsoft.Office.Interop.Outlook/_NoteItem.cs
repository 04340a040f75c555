/*
 * Declares the IDispatch interface for a note item, which is reached by casting an Outlook COM
 * object to it through its Guid; calls resolve by DispId. It has fewer members than the other item
 * interfaces here: no Attachments, Recipients, Importance or UnRead. Like _RemoteItem, it has a
 * read-only CreationTime.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{

    [ComImport]
    [Guid("00063025-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _NoteItem
    {
        [DispId(36865)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Categories { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(12295)]
        DateTime CreationTime { get; }
        
        [DispId(61470)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string EntryID { get; }

        [DispId(61502)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Inspector GetInspector { get; } 
        
        /// <summary>
        /// Subject uses DispId 63392 here, not the 55 the other item interfaces use for Subject. It
        /// has no setter, so a note's subject cannot be changed through this interface.
        /// </summary>
        [DispId(63392)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Subject { get; }

        /// <summary>
        /// Move returns a bare IDispatch object that must be cast back to _NoteItem before it is
        /// used.
        /// </summary>
        [DispId(61492)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Move([In][MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);

        [DispId(61512)]
        void Save();

        [DispId(61521)]
        void SaveAs([In][MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional][MarshalAs(UnmanagedType.Struct)] object Type);

        [DispId(64253)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PropertyAccessor PropertyAccessor { get; } 
    }
}
