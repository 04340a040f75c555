/*
 * Declares the COM interface through which managed code reads and changes a mail item: its text
 * and address fields, flags, dates and related objects, plus Delete, Move, Save and SaveAs. It is
 * IDispatch-based, so every call goes through IDispatch::Invoke with the member's DispId. Those
 * numbers, not the order of declarations, decide which member runs. The hex DispIds here equal the
 * decimal ones in the other item interfaces; for example, 0xF815 is 63509.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{

    /// <summary>
    /// With ComImport and this Guid, casting an Outlook COM object to _MailItem does a
    /// QueryInterface for that IID, and objects that don't support it make the cast throw
    /// InvalidCastException.
    /// </summary>
    [ComImport]
    [Guid("00063034-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _MailItem
    {
        /// <summary>
        /// Object-typed properties such as this one return COM interface pointers, which the
        /// runtime wraps in managed objects.
        /// </summary>
        [DispId(0xF815)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachments Attachments { get; } 
        
        /// <summary>
        /// The setter marshals the string as a BSTR passed only into COM, and a null string crosses
        /// as a null BSTR.
        /// </summary>
        [DispId(0x9100)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Body { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x9001)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Categories { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xFAC0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ConversationIndex { get; }

        [DispId(0x70)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ConversationTopic { get; }

        [DispId(0xF01E)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string EntryID { get; }

        [DispId(0xF03E)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Inspector GetInspector { get; }

        [DispId(0x17)]
        OlImportance Importance { get; [param: In]set; }

        [DispId(0x36)]
        OlSensitivity Sensitivity { get; [param: In] set; }

        [DispId(0x37)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Subject { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xF01C)]
        bool UnRead { get; [param: In] set; }

        [DispId(0xF04A)]
        void Delete();

        /// <summary>
        /// Move returns the item as a bare IDispatch object, so callers must cast the result to an
        /// item interface such as this one before using it.
        /// </summary>
        [DispId(0xF034)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Move([In][MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);

        [DispId(0xF048)]
        void Save();

        /// <summary>
        /// Type is optional and is marshaled as a VARIANT, so callers can omit it and give just
        /// Path.
        /// </summary>
        [DispId(0xF051)]
        void SaveAs([In][MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional][MarshalAs(UnmanagedType.Struct)] object Type);

        [DispId(0xE02)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string BCC { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; } 

        [DispId(0xE03)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CC { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xF404)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string HTMLBody { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xE06)]
        DateTime ReceivedTime { get; }

        [DispId(0xF814)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recipients Recipients { get; }

        [DispId(0xC1A)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string SenderName { get; }

        [DispId(0xF402)]
        bool Sent { get; }

        [DispId(0x39)]
        DateTime SentOn { get; }

        [DispId(0xE04)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string To { get; [param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0xFA0B)]
        void ShowCategoriesDialog();

        [DispId(0xC1F)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string SenderEmailAddress { get; }

        [DispId(0xC1E)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string SenderEmailType { get; }

        [DispId(0xFAFD)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PropertyAccessor PropertyAccessor { get; }

        /// <summary>
        /// Sender is the one object-valued property here that can also be set, and the AddressEntry
        /// it returns is the type _NameSpace.CreateContactCard accepts.
        /// </summary>
        [DispId(0xFC7B)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AddressEntry Sender { get; [param: In][param: MarshalAs(UnmanagedType.Interface)] set; }
    }
}
