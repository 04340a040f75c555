// Stand-in for the mshtml interop interfaces IHTMLDocument2, IHTMLWindow2, IHTMLEventObj and IHTMLEventObj2
// (not served here). Only the members the SharePoint part reads, called through IDispatch with the DISPIDs of mshtmdid.h.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        /// <summary>The window of the document (DISPID_IHTMLDOCUMENT2_PARENTWINDOW).</summary>
        [DispId(1034)]
        IHTMLWindow2 parentWindow { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport]
    [Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLWindow2
    {
        /// <summary>The event being handled (DISPID_IHTMLWINDOW2_EVENT).</summary>
        [DispId(1152)]
        IHTMLEventObj @event { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLEventObj
    {
    }

    [ComImport]
    [Guid("3050F48B-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLEventObj2
    {
        /// <summary>An attribute of the event, e.g. "errorMessage" (DISPID_IHTMLEVENTOBJ2_GETATTRIBUTE).</summary>
        [DispId(-2147417610)]
        object getAttribute([MarshalAs(UnmanagedType.BStr)] string strAttributeName, int lFlags = 0);
    }
}
