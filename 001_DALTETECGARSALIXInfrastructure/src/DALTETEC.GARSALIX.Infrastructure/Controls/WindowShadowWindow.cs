/*
 * Draws the drop shadow along one side of a target window in its own popup HWND, hosted by an
 * HwndSource whose root visual is a Border filled with a gradient. Callers record changes through
 * the Invalidate methods, which only set bits in a pending mask. Update then applies render,
 * bounds and visibility in that order and clears the mask. Update has no effect until EnsureHandle
 * has created the window, so changes stay pending until then, and creating the window marks all
 * three as pending again. Colour and visibility are read from the owning WindowShadow each time
 * Update applies them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// One layered, click-through HWND that draws the drop shadow along one side of the <see cref="WindowShadow"/>'s target window.
    /// Changes are collected by the Invalidate methods and applied by <see cref="Update"/>.
    /// </summary>
    public class WindowShadowWindow : IDisposable
    {
        /// <summary>
        /// Thickness of the shadow in device pixels.
        /// </summary>
        private const int ShadowSize = 8;

        /// <summary>
        /// Style bits for the HwndSource: a bare popup, and extended styles that let mouse input
        /// pass through, keep it off the taskbar as a tool window and stop it from taking
        /// activation.
        /// </summary>
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        /// <summary>
        /// The shadow supplies the colours and the active and visible state; the side picks both
        /// the gradient direction and where the strip sits around the target.
        /// </summary>
        private readonly WindowShadow shadow;
        private readonly WindowShadowSide side;

        private HwndSource hwndSource;
        private Border surface;
        private RECT targetRect;
        /// <summary>
        /// Bits set by the Invalidate methods and consumed by Update.
        /// </summary>
        private Changes pendingChanges;

        /// <summary>
        /// A flags enum, so several changes add up in one value, e.g. Render | Bounds = 3.
        /// </summary>
        [Flags]
        private enum Changes
        {
            None = 0,
            Render = 1,
            Bounds = 2,
            Visibility = 4
        }

        public WindowShadowWindow(WindowShadow shadow, WindowShadowSide side)
        {
            if (shadow == null)
            {
                throw new ArgumentNullException("shadow");
            }

            this.shadow = shadow;
            this.side = side;
            // Everything starts pending, so the first Update after EnsureHandle paints, places and
            // shows or hides the window.
            this.pendingChanges = Changes.Render | Changes.Bounds | Changes.Visibility;
        }

        /// <summary>
        /// Gets the HWND of the shadow window, or <see cref="IntPtr.Zero"/> before <see cref="EnsureHandle"/>.
        /// </summary>
        public IntPtr Handle
        {
            get { return hwndSource != null ? hwndSource.Handle : IntPtr.Zero; }
        }

        /// <summary>
        /// Creates the shadow window (hidden) if it does not exist yet.
        /// </summary>
        public void EnsureHandle()
        {
            if (hwndSource != null)
            {
                return;
            }

            // The class name carries the side, e.g. "WindowShadowLeft". The window starts at 0,0
            // with zero size; UpdateBounds gives it its real place.
            HwndSourceParameters parameters = new HwndSourceParameters("WindowShadow" + side);
            parameters.WindowStyle = WS_POPUP;
            parameters.ExtendedWindowStyle = WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
            // Per-pixel opacity lets the gradient's alpha show what lies behind the strip.
            parameters.UsesPerPixelOpacity = true;
            parameters.SetPosition(0, 0);
            parameters.SetSize(0, 0);

            hwndSource = new HwndSource(parameters);
            surface = new Border();
            hwndSource.RootVisual = surface;

            // A new HWND has no background, position or visibility yet, so all three are marked
            // pending again.
            pendingChanges = Changes.Render | Changes.Bounds | Changes.Visibility;
        }

        /// <summary>
        /// Applies the pending changes (colour, bounds, visibility) to the window.
        /// </summary>
        public void Update()
        {
            // This also covers a source that has been disposed.
            if (hwndSource == null || hwndSource.IsDisposed)
            {
                // kept pending until the handle exists
                return;
            }

            // The mask is copied and cleared before the steps run, so an invalidation raised while
            // they run stays pending for the next Update.
            Changes changes = pendingChanges;
            pendingChanges = Changes.None;

            if ((changes & Changes.Render) != 0)
            {
                UpdateRender();
            }

            if ((changes & Changes.Bounds) != 0)
            {
                UpdateBounds();
            }

            if ((changes & Changes.Visibility) != 0)
            {
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Both colour invalidations set the same Render bit as InvalidateRender, because
        /// UpdateRender picks the active or inactive colour at apply time.
        /// </summary>
        public void InvalidateActiveColor()
        {
            pendingChanges |= Changes.Render;
        }

        public void InvalidateInactiveColor()
        {
            pendingChanges |= Changes.Render;
        }

        public void InvalidateRender()
        {
            pendingChanges |= Changes.Render;
        }

        public void InvalidateVisibility()
        {
            pendingChanges |= Changes.Visibility;
        }

        /// <summary>
        /// Sets the bounds of the target window (device pixels, screen coordinates) that the shadow surrounds.
        /// </summary>
        public void InvalidateBounds(RECT windowRect)
        {
            // Only a changed rectangle marks Bounds. targetRect starts all zero, so an all-zero
            // first rectangle marks nothing.
            if (targetRect.left != windowRect.left || targetRect.top != windowRect.top
                || targetRect.right != windowRect.right || targetRect.bottom != windowRect.bottom)
            {
                targetRect = windowRect;
                pendingChanges |= Changes.Bounds;
            }
        }

        public void Dispose()
        {
            // After the first call the source is null, so later calls do nothing and Handle reads
            // as zero.
            if (hwndSource != null)
            {
                hwndSource.Dispose();
                hwndSource = null;
                surface = null;
            }
        }

        private void UpdateRender()
        {
            Color color = shadow.IsActive ? shadow.ActiveColor : shadow.InactiveColor;
            // Same RGB with zero alpha, so the gradient fades only in opacity and does not drift
            // toward black.
            Color transparent = Color.FromArgb(0, color.R, color.G, color.B);

            // the gradient fades from the window edge outwards
            Point start, end;
            // Gradient points are relative to the Border (0 to 1), and start is the edge that
            // touches the window. For Left, start (1, 0.5) is the strip's right edge. Bottom falls
            // to the default branch.
            switch (side)
            {
                case WindowShadowSide.Left:
                    start = new Point(1, 0.5);
                    end = new Point(0, 0.5);
                    break;
                case WindowShadowSide.Top:
                    start = new Point(0.5, 1);
                    end = new Point(0.5, 0);
                    break;
                case WindowShadowSide.Right:
                    start = new Point(0, 0.5);
                    end = new Point(1, 0.5);
                    break;
                default:
                    start = new Point(0.5, 0);
                    end = new Point(0.5, 1);
                    break;
            }

            LinearGradientBrush brush = new LinearGradientBrush(color, transparent, start, end);
            brush.Freeze();
            surface.Background = brush;
        }

        private void UpdateBounds()
        {
            int x, y, width, height;
            // Left and Right strips reach ShadowSize above and below the target to cover the
            // corners, while Top and Bottom span only its width. With a target of left 100, top
            // 50, right 500, bottom 350, the Left strip is 8x316 at (92, 42) and the Top strip is
            // 400x8 at (100, 42).
            switch (side)
            {
                case WindowShadowSide.Left:
                    x = targetRect.left - ShadowSize;
                    y = targetRect.top - ShadowSize;
                    width = ShadowSize;
                    height = targetRect.Height + 2 * ShadowSize;
                    break;
                case WindowShadowSide.Top:
                    x = targetRect.left;
                    y = targetRect.top - ShadowSize;
                    width = targetRect.Width;
                    height = ShadowSize;
                    break;
                case WindowShadowSide.Right:
                    x = targetRect.right;
                    y = targetRect.top - ShadowSize;
                    width = ShadowSize;
                    height = targetRect.Height + 2 * ShadowSize;
                    break;
                default:
                    x = targetRect.left;
                    y = targetRect.bottom;
                    width = targetRect.Width;
                    height = ShadowSize;
                    break;
            }

            // Negative sizes from an inverted rectangle become 0. Z-order and activation are left
            // as they are.
            User32.Standard.SetWindowPos(Handle, IntPtr.Zero, x, y, Math.Max(0, width), Math.Max(0, height),
                SetWindowPosFlags.SWP_NOZORDER | SetWindowPosFlags.SWP_NOACTIVATE);
        }

        private void UpdateVisibility()
        {
            // SW_SHOWNOACTIVATE shows the strip without taking focus from the target.
            User32.ShowWindow(Handle, shadow.IsVisible ? Constants.SW_SHOWNOACTIVATE : Constants.SW_HIDE);
        }
    }
}
