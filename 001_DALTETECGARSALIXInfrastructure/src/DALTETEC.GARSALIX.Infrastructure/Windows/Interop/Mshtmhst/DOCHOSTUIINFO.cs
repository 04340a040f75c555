using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Mshtmhst
{
    /// <summary>
    /// DOCHOSTUIINFO (mshtmhst.h): the user interface capabilities the host gives to MSHTML.
    /// A class, so that it is marshalled by reference as the native DOCHOSTUIINFO pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DOCHOSTUIINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(DOCHOSTUIINFO));
        public DOCHOSTUIFLAG dwFlags;
        public DOCHOSTUIDBLCLK dwDoubleClick;
        public IntPtr pchHostCss;
        public IntPtr pchHostNS;
    }
}
