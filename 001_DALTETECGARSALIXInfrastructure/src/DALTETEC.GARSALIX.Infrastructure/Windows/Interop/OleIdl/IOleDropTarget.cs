using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.OleIdl
{
    /// <summary>
    /// IDropTarget (oleidl.h): the OLE drop target of a window.
    /// </summary>
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleDropTarget
    {
        /// <param name="pt">The cursor position in screen coordinates (POINTL, passed by value).</param>
        [PreserveSig]
        int DragEnter(IDataObject pDataObj, int grfKeyState, POINT pt, ref int pdwEffect);

        [PreserveSig]
        int DragOver(int grfKeyState, POINT pt, ref int pdwEffect);

        [PreserveSig]
        int DragLeave();

        [PreserveSig]
        int Drop(IDataObject pDataObj, int grfKeyState, POINT pt, ref int pdwEffect);
    }
}
