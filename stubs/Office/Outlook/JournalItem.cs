// Stand-in for the Outlook interop type JournalItem (Microsoft.Office.Interop.Outlook), declared as a [ComImport] interface compiled into the Outlook assembly;
// only the members this add-in calls.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063022-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _JournalItem
    {
        /// <summary>
        /// The real JournalItem has many more members, such as Type, Start and Duration. This stub
        /// declares only a few. The interface is IDispatch-only, so each call binds by its DispId,
        /// and leaving members out shifts nothing.
        /// </summary>
        Attachments Attachments { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xf815)] get; }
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
        PropertyAccessor PropertyAccessor { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xfafd)] get; }
        Recipients Recipients { [return: MarshalAs(UnmanagedType.Interface)][DispId(0xf814)] get; }

        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(0xf034)]
        object Move([In, MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);
        [DispId(0xf048)]
        void Save();
        [DispId(0xf051)]
        void SaveAs([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);
    }

    /// <summary>
    /// The JournalItem object: its members are those of <see cref="_JournalItem" />.
    /// </summary>
    [ComImport, Guid("00063022-0000-0000-C000-000000000046")]
    public interface JournalItem : _JournalItem
    {
    }
}
