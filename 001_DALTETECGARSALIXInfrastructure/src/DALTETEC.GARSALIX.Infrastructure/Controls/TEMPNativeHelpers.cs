using System;
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Native helpers of the chrome-less <see cref="Window"/>: key state, window rectangles, message parameter packing and painting.
    /// </summary>
    internal static class TEMPNativeHelpers
    {
        /// <summary>
        /// Returns true while the virtual key (e.g. 0x01 VK_LBUTTON) is down.
        /// </summary>
        public static bool IsKeyPressed(int virtualKey)
        {
            return GetKeyState(virtualKey) < 0;
        }

        /// <summary>
        /// Signed x-coordinate of a mouse message lParam (GET_X_LPARAM).
        /// </summary>
        public static int GetXLParam(int lParam)
        {
            return (short)(lParam & 0xFFFF);
        }

        /// <summary>
        /// Signed y-coordinate of a mouse message lParam (GET_Y_LPARAM).
        /// </summary>
        public static int GetYLParam(int lParam)
        {
            return (short)((lParam >> 16) & 0xFFFF);
        }

        /// <summary>
        /// Packs two coordinates into a message parameter (MAKELPARAM: low word first).
        /// </summary>
        public static IntPtr MakeParam(int low, int high)
        {
            return new IntPtr((high << 16) | (low & 0xFFFF));
        }

        /// <summary>
        /// The system command of a WM_SYSCOMMAND wParam; the low four bits are used by the system (GET_SC_WPARAM).
        /// </summary>
        public static int GET_SC_WPARAM(IntPtr wParam)
        {
            return (int)wParam.ToInt64() & 0xFFF0;
        }

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

        [DllImport("user32.dll")]
        public static extern int FillRect(IntPtr hDC, [In] ref RECT lprc, IntPtr hbr);
    }
}
