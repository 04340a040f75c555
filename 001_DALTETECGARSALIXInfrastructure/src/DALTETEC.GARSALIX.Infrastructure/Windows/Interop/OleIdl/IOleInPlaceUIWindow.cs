using System;
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.OleIdl
{
    /// <summary>
    /// IOleInPlaceUIWindow (oleidl.h): the document window of an in-place activation container.
    /// The IOleWindow members come first, as in the native vtable.
    /// </summary>
    [ComImport]
    [Guid("00000115-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceUIWindow
    {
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

        [PreserveSig]
        int SetActiveObject(IOleInPlaceActiveObject pActiveObject, [MarshalAs(UnmanagedType.LPWStr)] string pszObjName);
    }
}
