/*
 * Declares the vtable of the OLE in-place active object for calls through a COM wrapper.
 * InterfaceIsIUnknown binds each method by slot position, not by name, so the member order must
 * not change. PreserveSig makes each method return its raw HRESULT instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.OleIdl
{
    /// <summary>
    /// IOleInPlaceActiveObject (oleidl.h): the in-place active object as seen by its container.
    /// The IOleWindow members come first, as in the native vtable.
    /// </summary>
    [ComImport]
    [Guid("00000117-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleInPlaceActiveObject
    {
        /// <summary>
        /// GetWindow and ContextSensitiveHelp fill the first two slots after IUnknown; removing
        /// either would shift every later call onto the wrong native method.
        /// </summary>
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);

        [PreserveSig]
        int ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        /// <summary>
        /// The message is passed as a pointer to the caller's MSG, so its layout must match the
        /// native structure.
        /// </summary>
        [PreserveSig]
        int TranslateAccelerator([In] ref MSG lpmsg);

        [PreserveSig]
        int OnFrameWindowActivate([MarshalAs(UnmanagedType.Bool)] bool fActivate);

        [PreserveSig]
        int OnDocWindowActivate([MarshalAs(UnmanagedType.Bool)] bool fActivate);

        [PreserveSig]
        int ResizeBorder([In] ref RECT prcBorder, IOleInPlaceUIWindow pUIWindow, [MarshalAs(UnmanagedType.Bool)] bool fFrameWindow);

        [PreserveSig]
        int EnableModeless([MarshalAs(UnmanagedType.Bool)] bool fEnable);
    }
}
