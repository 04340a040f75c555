/*
 * Declares the container frame's vtable so in-place objects can negotiate borders, menus, status
 * text and accelerators with it. The first seven slots repeat the IOleWindow and
 * IOleInPlaceUIWindow layout because calls bind by position. Every method returns its HRESULT
 * unchanged through PreserveSig.
 */
using System;
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.OleIdl
{
    /// <summary>
    /// IOleInPlaceFrame (oleidl.h): the frame window of an in-place activation container.
    /// The IOleWindow and IOleInPlaceUIWindow members come first, as in the native vtable.
    /// </summary>
    [ComImport]
    [Guid("00000116-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceFrame
    {
        /// <summary>
        /// These two members, with the five after them, mirror IOleInPlaceUIWindow slot for slot;
        /// reordering them breaks every later call.
        /// </summary>
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);

        [PreserveSig]
        int ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        [PreserveSig]
        int GetBorder(out RECT lprectBorder);

        [PreserveSig]
        int RequestBorderSpace([In] ref RECT pborderwidths);

        [PreserveSig]
        int SetBorderSpace([In] ref RECT pborderwidths);

        /// <summary>
        /// The name is marshalled as a null-terminated UTF-16 string.
        /// </summary>
        [PreserveSig]
        int SetActiveObject(IOleInPlaceActiveObject pActiveObject, [MarshalAs(UnmanagedType.LPWStr)] string pszObjName);

        /// <param name="lpMenuWidths">The six LONG widths of OLEMENUGROUPWIDTHS.</param>
        [PreserveSig]
        int InsertMenus(IntPtr hmenuShared, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] int[] lpMenuWidths);

        /// <summary>
        /// The three handles are passed through as raw pointer-sized values.
        /// </summary>
        [PreserveSig]
        int SetMenu(IntPtr hmenuShared, IntPtr holemenu, IntPtr hwndActiveObject);

        [PreserveSig]
        int RemoveMenus(IntPtr hmenuShared);

        [PreserveSig]
        int SetStatusText([MarshalAs(UnmanagedType.LPWStr)] string pszStatusText);

        [PreserveSig]
        int EnableModeless([MarshalAs(UnmanagedType.Bool)] bool fEnable);

        /// <summary>
        /// wID is a 16-bit WORD natively, so short keeps the argument the right size.
        /// </summary>
        [PreserveSig]
        int TranslateAccelerator([In] ref MSG lpmsg, short wID);
    }
}
