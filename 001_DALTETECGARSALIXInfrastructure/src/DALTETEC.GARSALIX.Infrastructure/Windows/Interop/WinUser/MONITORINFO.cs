/*
 * Receives a monitor's full bounds and work area, filled by GetMonitorInfo.
 */
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser
{
    /// <summary>
    /// Contains information about a display monitor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MONITORINFO
    {
        /// <summary>
        /// Must equal the structure size before the call.
        /// </summary>
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
    }
}
