/*
 * Declares the COM interface IDocHostUIHandler for a managed host to implement and hand to the
 * browser control. Members follow the native vtable order, so reordering or removing one makes the
 * native caller invoke the wrong slot. PreserveSig makes each method return its HRESULT directly
 * instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.DocObj;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.OleIdl;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Mshtmhst
{
    /// <summary>
    /// IDocHostUIHandler (mshtmhst.h): lets the host of the MSHTML/WebBrowser control change its user interface.
    /// </summary>
    [ComImport]
    [Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        [PreserveSig]
        int ShowContextMenu(int dwID, [In] POINT pt, [In, MarshalAs(UnmanagedType.Interface)] object pcmdtReserved, [In, MarshalAs(UnmanagedType.Interface)] object pdispReserved);

        /// <summary>
        /// DOCHOSTUIINFO is a class, so it is marshalled as a pointer and [In, Out] carries the
        /// flags the implementation sets back to the caller.
        /// </summary>
        [PreserveSig]
        int GetHostInfo([In, Out] DOCHOSTUIINFO info);

        [PreserveSig]
        int ShowUI(int dwID, [In] IOleInPlaceActiveObject activeObject, [In] IOleCommandTarget commandTarget, [In] IOleInPlaceFrame frame, [In] IOleInPlaceUIWindow doc);

        [PreserveSig]
        int HideUI();

        [PreserveSig]
        int UpdateUI();

        [PreserveSig]
        int EnableModeless([MarshalAs(UnmanagedType.Bool)] bool fEnable);

        [PreserveSig]
        int OnDocWindowActivate([MarshalAs(UnmanagedType.Bool)] bool fActivate);

        [PreserveSig]
        int OnFrameWindowActivate([MarshalAs(UnmanagedType.Bool)] bool fActivate);

        [PreserveSig]
        int ResizeBorder([In] RECT rect, [In] IOleInPlaceUIWindow doc, [MarshalAs(UnmanagedType.Bool)] bool fFrameWindow);

        [PreserveSig]
        int TranslateAccelerator([In] ref MSG msg, [In] ref Guid group, int nCmdID);

        [PreserveSig]
        int GetOptionKeyPath([MarshalAs(UnmanagedType.LPWStr)] out string pbstrKey, uint dw);

        [PreserveSig]
        int GetDropTarget([In, MarshalAs(UnmanagedType.Interface)] IOleDropTarget pDropTarget, [MarshalAs(UnmanagedType.Interface)] out IOleDropTarget ppDropTarget);

        /// <summary>
        /// IDispatch marshalling exposes the returned object to page script as window.external.
        /// </summary>
        [PreserveSig]
        int GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);

        [PreserveSig]
        int TranslateUrl(int dwTranslate, [MarshalAs(UnmanagedType.LPWStr)] string strURLIn, [MarshalAs(UnmanagedType.LPWStr)] out string pstrURLOut);

        /// <summary>
        /// IDataObject here is the System.Runtime.InteropServices.ComTypes interface, brought in by
        /// the using directives, not the Windows Forms type.
        /// </summary>
        [PreserveSig]
        int FilterDataObject(IDataObject pDO, out IDataObject ppDORet);
    }
}
