/*
 * Declares the IDispatch interface of the Outlook session namespace, the starting point for
 * reaching folders and items. Code either walks the folder tree, lets the user choose a folder, or
 * reopens a stored folder or item from the EntryID strings that the item interfaces expose. It
 * also builds a contact card from an AddressEntry such as _MailItem.Sender.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [Guid("00063002-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _NameSpace
    {
        [DispId(8451)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Folders Folders { get; }

        [DispId(8456)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetFolderFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryIDFolder, [In, Optional, MarshalAs(UnmanagedType.Struct)] object EntryIDStore);
        
        /// <summary>
        /// The result is a bare IDispatch object that callers cast to _MailItem, _MeetingItem or
        /// another item interface, and a cast to an interface the object lacks throws
        /// InvalidCastException. EntryIDStore is optional and can be omitted.
        /// </summary>
        [DispId(8457)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetItemFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryIDItem, [In, Optional, MarshalAs(UnmanagedType.Struct)] object EntryIDStore);
        
        [DispId(8462)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder PickFolder();

        /// <summary>
        /// ContactCard comes from the Microsoft.Office.Core namespace, not this one, so it is
        /// written with its full name.
        /// </summary>
        [DispId(64645)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Core.ContactCard CreateContactCard([In, MarshalAs(UnmanagedType.Interface)] AddressEntry AddressEntry);
    }
}
