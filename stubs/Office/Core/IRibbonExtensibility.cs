// Stand-in for the Office interop types IRibbonExtensibility and ICustomTaskPaneConsumer (Microsoft.Office.Core), which
// Office asks a COM add-in for to get its ribbon XML and to hand it the task-pane factory; declared as [ComImport]
// interfaces compiled into the Outlook assembly.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomUI([In, MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }

    /// <summary>
    /// Receives Office's custom task-pane factory.
    /// </summary>
    [ComImport, Guid("000C033E-0000-0000-C000-000000000046")]
    public interface ICustomTaskPaneConsumer
    {
        [DispId(1)]
        void CTPFactoryAvailable([In, MarshalAs(UnmanagedType.Interface)] ICTPFactory CTPFactoryInst);
    }
}
