/*
 * Receives window and client bounds, styles and border sizes from GetWindowInfo.
 */
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser
{
    /// <summary>
    /// Contains window information.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWINFO
    {
        /// <summary>
        /// Must hold the structure size before the call, or the native side rejects it.
        /// </summary>
        public uint cbSize;
        public RECT rcWindow;
        public RECT rcClient;
        public uint dwStyle;
        public uint dwExStyle;
        public uint dwWindowStatus;
        public uint cxWindowBorders;
        public uint cyWindowBorders;
        public ushort atomWindowType;
        public ushort wCreatorVersion;
    }
}
