using System;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Manages the clip region of a chrome-less <see cref="Window"/>. While maximized, the window's resize borders lie off the
    /// monitor; the region clips the window to its client area so that nothing shows on a neighbouring monitor.
    /// </summary>
    public class WindowRegion
    {
        private readonly Window window;
        private bool hasRegion;

        public WindowRegion(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            this.window = window;
        }

        /// <summary>
        /// Gets or sets whether the maximized window shares an edge with the monitor bounds (no taskbar or app bar on it);
        /// the window then keeps a 1 pixel line below its client area, painted in WM_NCPAINT.
        /// </summary>
        public bool HasFullScreenEdge { get; set; }

        /// <summary>
        /// Sets the clip region for the current window state: the client area (plus the full screen edge) while maximized,
        /// no region otherwise.
        /// </summary>
        public void UpdateClip()
        {
            IntPtr hWnd = window.InteropHelper.Handle;
            if (hWnd == IntPtr.Zero)
            {
                return;
            }

            if (User32.IsZoomed(hWnd))
            {
                RECT clientRect = Window.GetClientRectRelativeToWindowRect(hWnd);
                int bottom = HasFullScreenEdge ? clientRect.Bottom + 1 : clientRect.Bottom;

                IntPtr hRgn = Gdi32.CreateRectRgn(clientRect.Left, clientRect.Top, clientRect.Right, bottom);
                if (hRgn == IntPtr.Zero)
                {
                    return;
                }

                // on success the system owns the region; otherwise it is ours to delete
                if (User32.SetWindowRgn(hWnd, hRgn, true) != 0)
                {
                    hasRegion = true;
                }
                else
                {
                    Gdi32.DeleteObject(hRgn);
                }
            }
            else if (hasRegion)
            {
                User32.SetWindowRgn(hWnd, IntPtr.Zero, true);
                hasRegion = false;
            }
        }
    }
}
