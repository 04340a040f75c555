// Stand-in for SHDocVw.DWebBrowserEvents2 (the event dispinterface of the WebBrowser control, exdisp.h), not served here.
// Only the two events the SharePoint part's browser control hooks, with the DISPIDs of exdispid.h.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [ComImport]
    [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DWebBrowserEvents2
    {
        /// <summary>Fired before a navigation occurs in the window or a frame (DISPID_BEFORENAVIGATE2).</summary>
        [DispId(250)]
        void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object Flags, [In] ref object TargetFrameName, [In] ref object PostData, [In] ref object Headers, [In, Out] ref bool Cancel);

        /// <summary>Fired when a new window is to be created (DISPID_NEWWINDOW3).</summary>
        [DispId(273)]
        void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel, [In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
    }

    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    public delegate void DWebBrowserEvents2_NewWindow3EventHandler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);

    /// <summary>
    /// The events of <see cref="DWebBrowserEvents2"/> as .NET events. The runtime serves this interface on a
    /// WebBrowser COM object through <see cref="DWebBrowserEvents2_EventProvider"/>.
    /// </summary>
    [ComEventInterface(typeof(DWebBrowserEvents2), typeof(DWebBrowserEvents2_EventProvider))]
    [ComVisible(false)]
    public interface DWebBrowserEvents2_Event
    {
        event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;

        event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3;
    }
}
