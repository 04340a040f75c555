/*
 * Exposes user32 for window placement, position, monitor, menu and message calls. Plain imports
 * sit in Standard or directly on the class. The three wrappers each size a structure, call the
 * matching Standard import, and turn a false result into a Win32Exception built from the thread's
 * last error. This works only because those imports declare SetLastError. The wrappers return the
 * filled structure by value, so callers never handle the size field.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;

namespace DALTETEC.GARSALIX.Infrastructure.Windows.Interop
{
    /// <summary>
    /// User32 functions. The members of <see cref="Standard"/> are the plain exports; the members of this class
    /// wrap them where a structure must be filled or an error turned into a <see cref="Win32Exception"/>.
    /// </summary>
    public class User32
    {
        /// <summary>
        /// Zero, so passing it to EnableMenuItem sets neither the gray nor the disabled bit.
        /// </summary>
        public const int MF_ENABLED = 0x0000;

        /// <summary>
        /// Makes MonitorFromWindow return the closest monitor rather than a null handle when the
        /// window lies on none.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 0x0002;

        /// <summary>
        /// Called for each window of a thread by <see cref="EnumThreadWindows"/>; return false to stop.
        /// </summary>
        public delegate bool EnumThreadWindowsCallback(IntPtr hWnd, IntPtr lParam);

        #region Plain exports

        /// <summary>
        /// The plain user32 exports.
        /// </summary>
        public static class Standard
        {
            /// <summary>
            /// The W entry point with CharSet.Unicode keeps the export and the string marshalling
            /// both wide.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "DefWindowProcW", CharSet = CharSet.Unicode)]
            public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern IntPtr GetWindowDC(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

            /// <summary>
            /// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error
            /// right after a false return.
            /// </summary>
            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);

            /// <summary>
            /// This overload calls the same export as the one above; the enum marshals as a plain
            /// int, so both pass identical bits.
            /// </summary>
            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool IsProcessDPIAware();

            /// <summary>
            /// Internal: outside code reaches it only through the wrapper, which fills the length
            /// field first.
            /// </summary>
            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool GetWindowInfo(IntPtr hWnd, ref WINDOWINFO pwi);

            [DllImport("user32.dll")]
            internal static extern IntPtr MonitorFromWindow(IntPtr hWnd, int dwFlags);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
        }

        #endregion

        #region Window state

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsZoomed(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Returns the 32-bit value stored at nIndex; with SetLastError, a zero result can be told
        /// apart from a failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Once the call succeeds, the system owns hRgn, so the caller must not delete it or use it
        /// again.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, [MarshalAs(UnmanagedType.Bool)] bool bRedraw);

        /// <summary>
        /// Retrieves the show state and the restored, minimized and maximized positions of a window.
        /// </summary>
        public static WINDOWPLACEMENT GetWindowPlacement(IntPtr hWnd)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            // The call fails unless length holds the structure size, so it is set before the call.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));

            if (!Standard.GetWindowPlacement(hWnd, ref placement))
            {
                // The error is read immediately, before any other interop call can overwrite the
                // thread's last error.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return placement;
        }

        /// <summary>
        /// Retrieves information about a window (bounds, styles, border sizes).
        /// </summary>
        public static WINDOWINFO GetWindowInfo(IntPtr hWnd)
        {
            WINDOWINFO info = new WINDOWINFO();
            // GetWindowInfo reads cbSize to know the structure size, so it is set before the call.
            info.cbSize = (uint)Marshal.SizeOf(typeof(WINDOWINFO));

            if (!Standard.GetWindowInfo(hWnd, ref info))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return info;
        }

        /// <summary>
        /// Retrieves the bounds and work area of the monitor nearest to a window.
        /// </summary>
        public static MONITORINFO GetMonitorInfoFromWindow(IntPtr hWnd)
        {
            // The nearest-monitor flag yields a handle even for a minimized or off-screen window,
            // so GetMonitorInfo is not fed a null monitor.
            IntPtr hMonitor = Standard.MonitorFromWindow(hWnd, MONITOR_DEFAULTTONEAREST);

            MONITORINFO info = new MONITORINFO();
            // cbSize must be set before the call; this size selects plain MONITORINFO, without the
            // device name.
            info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            if (!Standard.GetMonitorInfo(hMonitor, ref info))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return info;
        }

        #endregion

        #region Window relations and coordinates

        /// <summary>
        /// The callback runs synchronously once per non-child window of the thread, and enumeration
        /// stops when it returns false.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadWindowsCallback lpfn, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        /// <summary>
        /// Same export as the overload above; the command is typed as DwFlag here instead of a raw
        /// int.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, DwFlag uCmd);

        /// <summary>
        /// Converts the point in place; the same POINT is both input and result.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

        #endregion

        #region Menus, metrics and messages

        /// <summary>
        /// With bRevert false, it returns the window menu handle for changing; with true, it resets
        /// the menu.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bRevert);

        /// <summary>
        /// Returns the item's previous state, or -1 when the item does not exist.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int EnableMenuItem(IntPtr hMenu, int uIDEnableItem, int uEnable);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll")]
        public static extern int TrackPopupMenuEx(IntPtr hmenu, int fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

        /// <summary>
        /// Queues the message and returns at once; false with SetLastError means the post failed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessageW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Blocks until the target window's procedure has handled the message, then returns its
        /// result.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        #endregion
    }
}
