using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.DocObj
{
    /// <summary>
    /// IOleCommandTarget (docobj.h): dispatches commands (e.g. OLECMDID_SHOWSCRIPTERROR) between a document and its host.
    /// </summary>
    [ComImport]
    [Guid("B722BCCB-4E68-101B-A2BC-00AA00404770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleCommandTarget
    {
        /// <param name="prgCmds">The first OLECMD of the array of <paramref name="cCmds"/> commands.</param>
        /// <param name="pCmdText">An OLECMDTEXT pointer, or null.</param>
        [PreserveSig]
        int QueryStatus(ref Guid pguidCmdGroup, int cCmds, [In, Out] OLECMD prgCmds, [In, Out] IntPtr pCmdText);

        /// <param name="pvaIn">The input VARIANT.</param>
        /// <param name="pvaOut">The output VARIANT pointer (not used by the host).</param>
        [PreserveSig]
        int Exec(ref Guid pguidCmdGroup, int nCmdID, int nCmdexecopt, [In, MarshalAs(UnmanagedType.LPArray)] object[] pvaIn, int pvaOut);
    }
}
