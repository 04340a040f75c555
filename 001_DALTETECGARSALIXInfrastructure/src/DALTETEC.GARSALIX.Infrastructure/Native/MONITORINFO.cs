using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Native
{
    /// <summary>
    /// The MONITORINFO structure contains information about a display monitor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MONITORINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor = new RECT();
        public RECT rcWork = new RECT();
        public int dwFlags = 0;

        public MONITORINFO() { }
    }
}
