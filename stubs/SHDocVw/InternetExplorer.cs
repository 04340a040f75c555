// Stand-in for SHDocVw.InternetExplorer (the IWebBrowser2 dispatch interface of Internet Explorer), not served here.
// Only the member the SharePoint part reads, called through IDispatch with the DISPID of exdisp.h, and the events it hooks.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [ComImport]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface InternetExplorer : DWebBrowserEvents2_Event
    {
        /// <summary>The parent of the browser object (DISPID 201).</summary>
        [DispId(201)]
        object Parent { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }
}
