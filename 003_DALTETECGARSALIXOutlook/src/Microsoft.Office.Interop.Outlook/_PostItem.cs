/*
 * Declares the IDispatch interface for a post item, which is obtained by casting an Outlook COM
 * object so that QueryInterface runs on the Guid below. Its members and DispIds match the shared
 * ones on the other item interfaces. They cover text and flag properties, conversation data, Move,
 * Save and SaveAs, and a ReceivedTime that can only be read. It has no Recipients, SenderName,
 * Sent or SentOn.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [Guid("00063024-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _PostItem
    {
        [DispId(63509)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachments Attachments { get; } 
        
        [DispId(36865)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Categories { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; } 
        
        [DispId(64192)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ConversationIndex { get; } 
        
        [DispId(112)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ConversationTopic { get; }

        [DispId(61470)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string EntryID { get; }

        [DispId(61502)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Inspector GetInspector { get; }
       
        /// <summary>
        /// The enum value goes into COM by value, and [param: In] marks the setter argument as
        /// one-way.
        /// </summary>
        [DispId(23)]
        OlImportance Importance { get; [param: In]set; } 
        
        [DispId(54)]
        OlSensitivity Sensitivity { get; [param: In]set; }

        [DispId(55)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Subject { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; } 
        
        [DispId(61468)]
        bool UnRead { get; [param: In]set; }
        
        /// <summary>
        /// The moved item comes back as a bare IDispatch object, which must be cast to _PostItem
        /// before further use.
        /// </summary>
        [DispId(61492)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Move([In][MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr); 
        
        [DispId(61512)]
        void Save(); 
        
        /// <summary>
        /// Type is an optional VARIANT argument, so callers may pass just Path.
        /// </summary>
        [DispId(61521)]
        void SaveAs([In][MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional][MarshalAs(UnmanagedType.Struct)] object Type); 
        
        [DispId(3590)]
        DateTime ReceivedTime { get; }

        [DispId(64253)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PropertyAccessor PropertyAccessor { get; }
    }
}
