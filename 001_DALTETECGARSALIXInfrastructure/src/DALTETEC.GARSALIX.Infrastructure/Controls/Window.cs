/*
 * A WPF base window that draws its own non-client area, keeps a companion shadow and clip region
 * in step with its position, supports pinning to an owner window, and saves its placement per
 * window type. OnSourceInitialized hooks WndProc into the window's HwndSource, makes sure the
 * shadow handle exists and then applies any saved placement. From then on WndProc sends each
 * handled message to a virtual Wm... method that a subclass may override. WmSysCommand captures a
 * restore rectangle before maximize, minimize, move or size and reapplies it on restore, and
 * WmWindowPosChanging consumes it. Placement is saved when a size or move loop ends and when the
 * window closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Microsoft.Windows;
using DALTETEC.GARSALIX.Infrastructure.Controls.Extensions;
using N = DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
using N2 = DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Constants;
using SystemParameters2 = Microsoft.Windows.Shell.SystemParameters2;
using DALTETEC.GARSALIX.Infrastructure.Controls.Utilities;
using FlagsUtility = DALTETEC.GARSALIX.Infrastructure.Controls.Utilities.IntFlags;
using System.IO.IsolatedStorage;
using System.Windows.Interactivity;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using System.Runtime.CompilerServices;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;


namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Provides a mechanism to draw shadow.
    /// This class is also responsible for handling OnSourceInitialized event and modifing the behaviour of restore function.
    /// </summary>
    public class Window : System.Windows.Window
    {
        // FIELDS

        #region  Shadow Field
        public static readonly DependencyProperty ActiveBorderBrushProperty =
            DependencyProperty.Register("ActiveBorderBrush", typeof(Brush), typeof(Window), new FrameworkPropertyMetadata());

        /// <summary>
        /// Changing either shadow color calls OnShadowColorChanged, which invalidates the shadow so
        /// it is redrawn with the new color; ActiveBorderBrush above has no such callback.
        /// </summary>
        public static readonly DependencyProperty ActiveShadowColorProperty
                 = DependencyProperty.Register("ActiveShadowColor", typeof(Color), typeof(Window), new FrameworkPropertyMetadata(
                     Colors.Transparent, OnShadowColorChanged));

        /// <summary>
        /// Defaults to transparent, like ActiveShadowColor, so no shadow color shows until a style
        /// or caller sets one.
        /// </summary>
        public static readonly DependencyProperty ShadowColorProperty
            = DependencyProperty.Register("ShadowColor", typeof(Color), typeof(Window), new FrameworkPropertyMetadata(
                Colors.Transparent, OnShadowColorChanged));

        /// <summary>
        /// Created in the constructor, so it is non-null for the window's whole life; its native
        /// handle is only made in OnSourceInitialized, and it is disposed in OnClosed.
        /// </summary>
        internal readonly WindowShadow Shadow;
        #endregion

        #region Pin Field
        /// <summary>
        /// Declared with a default of true and no change callback.
        /// </summary>
        public static readonly DependencyProperty IsPinnableProperty
                  = DependencyProperty.Register("IsPinnable", typeof(bool), typeof(Window), new FrameworkPropertyMetadata(
                      true));
        /// <summary>
        /// Defaults to true; PinWindowCommandExecute, UnpinWindowCommandExecute and
        /// SetInitialWindowPlacement set it, and RememberCurrentWindowPlacement saves it with the
        /// placement.
        /// </summary>
        public static readonly DependencyProperty IsPinnedProperty
            = DependencyProperty.Register("IsPinned", typeof(bool), typeof(Window), new FrameworkPropertyMetadata(
                true));

        /// <summary>
        /// The two pin commands are static and shared by every instance, but each window binds them
        /// in its own constructor, so executing one with this window as target runs that window's
        /// handler.
        /// </summary>
        public static RoutedCommand PinWindowCommand = new RoutedCommand();
        public static RoutedCommand UnpinWindowCommand = new RoutedCommand();
        #endregion

        #region Region field
        /// <summary>
        /// Created in the constructor; WmNcCalcSize sets its HasFullScreenEdge flag, WmNcPaint
        /// reads it, and WmWindowPosChanged asks it to update the clip.
        /// </summary>
        internal readonly WindowRegion Region;
        #endregion

        #region Restore field
        /// <summary>
        /// Set by WmSysCommand on SC_RESTORE and cleared by WmWindowPosChanging, which then uses
        /// logicalSizeForRestore instead of the incoming position for that one change.
        /// </summary>
        private bool useLogicalSizeForRestore;
        /// <summary>
        /// Re-entrancy flag for UpdateZOrderOfThisAndOwner; it is reset in a finally block so an
        /// exception cannot leave it stuck on.
        /// </summary>
        private bool updatingZOrder;
        /// <summary>
        /// Only ChangeOwnerForActivate writes this field.
        /// </summary>
        private IntPtr ownerForActivate;
        private IntPtr ownerHandle;
        private IntPtr previousOwnerHandle;
        /// <summary>
        /// Rect.Empty means no restore rectangle is stored; WmSysCommand checks IsEmpty before
        /// capturing one while maximized.
        /// </summary>
        private Rect logicalSizeForRestore = Rect.Empty;
         /// <summary>
         /// Updated on every WM_WINDOWPOSCHANGED in device units, together with CurrentWindowRect.
         /// </summary>
         internal WINDOWPOS CurrentWindowPos;
        internal RECT CurrentWindowRect;
        /// <summary>
        /// Backing field for the lazily created InteropHelper; the placement methods test this
        /// field directly so they do nothing before a handle exists.
        /// </summary>
        private WindowInteropHelper interopHelper;
        /// <summary>
        /// Holds the placement most recently loaded or saved; it is rebuilt on every save.
        /// </summary>
        private WindowPlacementInfo placementInfo;
        #endregion

        // PROPERTIES
        #region Shadow Properties
        public Brush ActiveBorderBrush
        {
            get { return GetValue(ActiveBorderBrushProperty) as Brush; }
            set { SetValue(ActiveBorderBrushProperty, value); }
        }

        /// <summary>
        /// Read and written through the dependency property system, so bindings and styles can
        /// drive it and OnShadowColorChanged fires on change.
        /// </summary>
        public Color ActiveShadowColor
        {
            get { return (Color)GetValue(ActiveShadowColorProperty); }
            set { SetValue(ActiveShadowColorProperty, value); }
        }

        public Color ShadowColor
        {
            get { return (Color)GetValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }
        #endregion

        #region Pin Properties
        public bool IsPinnable
        {
            get { return (bool)GetValue(IsPinnableProperty); }
            set { SetValue(IsPinnableProperty, value); }
        }
        /// <summary>
        /// Setting this flag alone changes no owner; the pin and unpin commands change the owner
        /// and this flag together.
        /// </summary>
        public bool IsPinned
        {
            get { return (bool)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }
        #endregion

        #region Drop Shadow
        /// <summary>
        /// Shadow is allowed only when the window can be resized in some way, meaning any mode
        /// except NoResize, and is visible, not minimized and not maximized. A NoResize window
        /// returns false without touching the handle.
        /// </summary>
        internal virtual bool CanDropShadow
        {
            get
            {
                if (this.ResizeMode > ResizeMode.NoResize)
                {
                    IntPtr hWnd = this.InteropHelper.Handle;

                    return User32.IsWindowVisible(hWnd) &&
                        !User32.IsIconic(hWnd) &&
                        !User32.IsZoomed(hWnd);
                }

                return false;
            }
        }
        #endregion

        #region Restore Properties

        /// <summary>
        /// Every caller of this property must run after the native handle exists, for example from
        /// OnSourceInitialized onward.
        /// </summary>
        internal WindowInteropHelper InteropHelper
        {
            get
            {
                if (interopHelper == null)
                {
                    // Late created b/c this cannot be created until the Handle for the Window is created.
                    // This property cannot be accessed before the Handle is created.
                    interopHelper = new WindowInteropHelper(this);
                }

                return interopHelper;
            }
        }

        /// <summary>
        /// Builds a bit mask from five key-state checks, each mapping one tested code to one output
        /// bit. For example, if codes 0x01 and 0x04 are down, num becomes 0x0001 | 0x0010 = 0x0011.
        /// The non-client right-button handlers pass this mask as wParam when they resend a message
        /// in client form.
        /// </summary>
        private static int PressedMouseButtons
        {
            get
            {
                int num = 0;
                if (TEMPNativeHelpers.IsKeyPressed(0x01))
                {
                    num |= 0x0001;
                }
                if (TEMPNativeHelpers.IsKeyPressed(0x02))
                {
                    num |= 0x0002;
                }
                if (TEMPNativeHelpers.IsKeyPressed(0x04))
                {
                    num |= 0x0010;
                }
                if (TEMPNativeHelpers.IsKeyPressed(0x05))
                {
                    num |= 0x0020;
                }
                if (TEMPNativeHelpers.IsKeyPressed(0x06))
                {
                    num |= 0x0040;
                }

                return num;
            }
        }
        #endregion

        #region Window handle Properties
        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it stores a non-zero old
        /// owner in previousOwnerHandle so pinning can return to it, applies the new owner to the
        /// native window, and keeps ShowInTaskbar on. For example, unpinning from owner A leaves
        /// previousOwnerHandle = A and ownerHandle = Zero; pinning again restores A.
        /// </summary>
        public IntPtr OwnerHandle
        {
            get
            {
                return ownerHandle;
            }
            set
            {
                if (ownerHandle != value)
                {
                    if (ownerHandle != IntPtr.Zero)
                    {
                        previousOwnerHandle = ownerHandle;
                    }
                    ownerHandle = value;
                    InteropHelper.Owner = ownerHandle;
                    ShowInTaskbar = true;
                }
            }
        }
        #endregion

        // CONSTRUCTORS

        static Window()
        {
            // Points the default style at this type, and makes any ResizeMode change invalidate
            // the shadow, since CanDropShadow depends on ResizeMode.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(typeof(Window)));
            ResizeModeProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(OnResizeModeChanged));
        }

        /// <summary>
        /// Builds the shadow and region helpers before any handle exists, then binds the system
        /// window commands and the two pin commands to this instance so buttons in the template can
        /// route to them.
        /// </summary>
        public Window()
        {
            // I used Window instead of FrameworkElement to get to VisualTreeHelper methods such as PointFromScreen, ScreenFromPoint etc.
            this.Shadow = new WindowShadow(this);

            //will be used by Windows that want a custom Window Region
            this.Region = new WindowRegion(this);

            // Restore
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, MinimizeWindowCommandExecute, MinimizeWindowCommandCanExecute));
            // Maximize, restore and close get real CanExecute checks below; minimize, close, pin
            // and unpin are always enabled.
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, MaximizeWindowCommandExecute, MaximizeWindowCommandCanExecute));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, RestoreWindowCommandExecute, RestoreWindowCommandCanExecute));
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseWindowCommandExecute, CloseWindowCommandCanExecute));
            CommandBindings.Add(new CommandBinding(PinWindowCommand, PinWindowCommandExecute, PinWindowCommandCanExecute));
            CommandBindings.Add(new CommandBinding(UnpinWindowCommand, UnpinWindowCommandExecute, UnpinWindowCommandCanExecute));
        }

        // EVENTS
        private void MinimizeWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MinimizeWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Maximize is offered only for resizable windows that are not already maximized.
        /// </summary>
        private void MaximizeWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ResizeMode != ResizeMode.NoResize)
                        && (WindowState != System.Windows.WindowState.Maximized);
        }

        private void MaximizeWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Maximized;
        }

        /// <summary>
        /// Restore is enabled from both Minimized and Maximized and disabled only in Normal.
        /// </summary>
        private void RestoreWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (WindowState != System.Windows.WindowState.Normal);
        }

        private void RestoreWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
        }

        private void CloseWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void PinWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Re-owning the window is what pins it. Errors are logged rather than thrown so a failed
        /// command does not end the process.
        /// </summary>
        private void PinWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.IsPinned = true;
                // With no remembered owner, such as the first pin after a window started unpinned,
                // the last active host window is used.
                if (this.previousOwnerHandle == IntPtr.Zero)
                {
                    this.previousOwnerHandle = WindowManager.lastActiveHostWindowHandle;
                }

                // Goes through the OwnerHandle setter, which updates the native owner; if the
                // value equals the current owner the setter does nothing.
                this.OwnerHandle = this.previousOwnerHandle;
                this.ShowInTaskbar = true;
            }
            catch (Exception exception)
            {
                Logging.Logger.Current.Log(exception);
            }
        }

        private void UnpinWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Unpinning clears the native owner through OwnerHandle, which also remembers the old
        /// owner for the next pin.
        /// </summary>
        private void UnpinWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.IsPinned = false;
                this.OwnerHandle = IntPtr.Zero;
                this.ShowInTaskbar = true;
            }
            catch (Exception exception)
            {
                Logging.Logger.Current.Log(exception);
            }
        }


        /// <summary>
        /// Treats the window as snapped when its top edge and height, converted to device units,
        /// match the monitor work area exactly. For example, with a work area of top 0 and height
        /// 1040, a window at device top 0 and height 1040 counts as snapped, and one of height 1039
        /// does not.
        /// </summary>
        private bool IsAeroSnappedToMonitor(IntPtr hWnd)
        {
            //Per MSDN Aero Snapping:
            // "[Left|Right]: The window will be Vertically Maximized for the half of the screen it is against and
            // the left|right edges of the window will snap to the edge of the screen."

            var workingArea = User32.GetMonitorInfoFromWindow(hWnd);
            // Left, Top, Width and Height are logical units, so they are converted before being
            // compared with the pixel-based work area.
            var logicalRect =
                new Rect(Left, Top, Width, Height).LogicalToDeviceUnits();

            return workingArea.rcWork.Height == logicalRect.Height
                   && workingArea.rcWork.Top == logicalRect.Top;
        }

        #region Restore Events
        /// <summary>
        /// Returns floatRect unchanged unless its device width or height is zero; only then is it
        /// clamped and moved against the rectangle that GetWindowRect reports for this window. For
        /// example, with floatRect (2000, 100, 0, 300) and a window rectangle with Right 1000, X
        /// becomes 1000 - 0 = 1000.
        /// </summary>
        private Rect ViewSite_WORKAROUND_GetOnScreenPosition(Rect floatRect)
        {
            var logicalFloatRect = floatRect;

            // The device-unit copy is used only for the zero-size test; all adjustments below are
            // made on the logical copy.
            floatRect = floatRect.LogicalToDeviceUnits();

            var deviceFloatRect = floatRect;

            // only do safety checks when the place is invalid or unknown
            if (deviceFloatRect.Width == 0 || deviceFloatRect.Height == 0)
            {
                RECT containingScreenRect;

                User32.GetWindowRect(InteropHelper.Handle, out containingScreenRect);

                if (logicalFloatRect.Width > containingScreenRect.Width)
                {
                    // the current window can't fit in, so give up moving it
                    logicalFloatRect.Width = containingScreenRect.Width;
                }

                if (logicalFloatRect.Height > containingScreenRect.Height)
                {
                    logicalFloatRect.Height = containingScreenRect.Height;
                }

                // The horizontal checks run after the size clamps, so a rectangle pushed left uses
                // its already clamped width.
                if (containingScreenRect.Right <= logicalFloatRect.X)
                {
                    // move it left
                    logicalFloatRect.X = containingScreenRect.Right - logicalFloatRect.Width;
                }

                if (containingScreenRect.Left > (logicalFloatRect.X + logicalFloatRect.Width))
                {
                    // move it right
                    logicalFloatRect.X = containingScreenRect.Left;
                }

                if (containingScreenRect.Bottom <= logicalFloatRect.Y)
                {
                    // move it up
                    logicalFloatRect.Y = containingScreenRect.Bottom - logicalFloatRect.Height;
                }

                if (containingScreenRect.Top > (logicalFloatRect.Y + logicalFloatRect.Height))
                {
                    // move it down
                    logicalFloatRect.Y = containingScreenRect.Top;
                }
            }

            return logicalFloatRect;
        }

        /// <summary>
        /// Called from WmWindowPosChanged after every position change. It reorders the shadow and,
        /// for an owned window, the owner as well.
        /// </summary>
        private void UpdateZOrderOfThisAndOwner()
        {
            // Re-entrancy guard: if the shadow or owner reordering below leads back here through
            // another position change, the nested call returns at once.
            if (updatingZOrder)
                return;

            try
            {
                updatingZOrder = true;

                if (this.Shadow != null)
                {
                    this.Shadow.UpdateZOrder();
                }

                // Only owned windows need the owner fix-up; a window without an owner stops after
                // the shadow update.
                var owner = InteropHelper.Owner;
                if (owner != IntPtr.Zero)
                {
                    // WPF, what you might call... "lazy"? more importantly, requires that you
                    // boost the owner window (not tool window though) in Z-Order if activating an already
                    // activated owned window. Normal HWND owner/owned windows are always above
                    // their owner, and maintain the state as we have to emulate that here so
                    // that windows that we are emulating match native windows when it comes
                    // to Z-Order.
                    UpdateZOrderOfOwner(owner);
                }
            }
            finally
            {
                updatingZOrder = false;
            }
        }

        /// <summary>
        /// Finds the last window that EnumThreadWindows reports on the current thread whose
        /// GW_OWNER is hwndOwner, then places the owner directly behind that window. Windows on
        /// other threads are never considered.
        /// </summary>
        private static void UpdateZOrderOfOwner(IntPtr hwndOwner)
        {
            // tool window
            // put window after all other windows we own
            IntPtr lastOwnedWindow = IntPtr.Zero;

            // find the last window we own, and place this owner window behind that window
            User32.EnumThreadWindows(Kernel32.Standard.GetCurrentThreadId(),
                delegate(IntPtr hwnd, IntPtr lParam)
                {
                    // 4 == GW_OWNER
                    if (User32.GetWindow(hwnd, 4) == hwndOwner)
                    {
                        lastOwnedWindow = hwnd;
                    }

                    return true;
                },
                IntPtr.Zero);

            // If the owner owns no window on this thread, lastOwnedWindow stays Zero and nothing
            // is reordered.
            if (lastOwnedWindow != IntPtr.Zero)
            {
                // only reset the z-order if it created an invalid state, because
                // resetting the value has side effects (from the 'native' window's perspective
                // as well as odd behavior seen in the RenderTargetBitmap walker).
                // GW_HWNDPREV (3) maintains consistent window z-order with WPF owned windows.
                if (User32.GetWindow(hwndOwner, DwFlag.GW_HWNDPREV) != lastOwnedWindow)
                {
                    // window manager hasn't set the window order correctly to match the WPF
                    // owned window required order, so boost the owner one spot
                    // SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE
                    User32.Standard.SetWindowPos(hwndOwner,
                        lastOwnedWindow,
                        0, 0, 0, 0,
                        SetWindowPosFlags.SWP_NOMOVE
                        | SetWindowPosFlags.SWP_NOSIZE
                        | SetWindowPosFlags.SWP_NOACTIVATE);
                }
            }
        }

        /// <summary>
        /// Returns the client rectangle in coordinates relative to the window's top-left corner,
        /// not the client's. For example, a window at (100, 50) whose client origin maps to screen
        /// (108, 81) has offsets 8 and 31, so a client rect of (0, 0, 784, 561) becomes (8, 31,
        /// 792, 592).
        /// </summary>
        internal static RECT GetClientRectRelativeToWindowRect(IntPtr hwnd)
        {
            RECT clientRect, windowRect;
            TEMPNativeHelpers.GetWindowRect(hwnd, out windowRect);
            TEMPNativeHelpers.GetClientRect(hwnd, out clientRect);

            // convert client point 0,0 to screen coordinates
            POINT clientScreenPoint = new POINT() { x = 0, y = 0 };
            User32.ClientToScreen(hwnd, ref clientScreenPoint);
            // The offset is the size of the non-client frame above and to the left of the client
            // area.
            int nonClientOffsetX = clientScreenPoint.x - windowRect.Left;
            int nonClientOffsetY = clientScreenPoint.y - windowRect.Top;

            // GetClientRect always reports a client rectangle starting at 0,0, so adding the
            // offsets moves it into window coordinates.
            return new RECT()
            {
                Left = clientRect.left + nonClientOffsetX,
                Top = clientRect.top + nonClientOffsetY,
                Right = clientRect.right + nonClientOffsetX,
                Bottom = clientRect.bottom + nonClientOffsetY
            };
        }
        #endregion

        #region DPData
        #endregion

        #region Shadow Events
        /// <summary>
        /// Invalidates the shadow with the true argument, which is also what a shadow color change
        /// does.
        /// </summary>
        private static void OnResizeModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            Window window = sender as Window;
            if (window != null)
            {
                var shadow = window.Shadow;
                if (shadow != null)
                {
                    shadow.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Both shadow color properties share this handler, so changing either one invalidates the
        /// shadow the same way.
        /// </summary>
        private static void OnShadowColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            Window window = sender as Window;
            if (window != null)
            {
                var shadow = window.Shadow;
                if (shadow != null)
                {
                    shadow.Invalidate(true);
                }
            }
        }

        #endregion

        #region Pin Events
        #endregion

        #region Restore Events

        /// <summary>
        /// The shadow is activated before WPF's own activation handling, and keyboard preprocessing
        /// is updated after it.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            var shadow = this.Shadow;
            if (shadow != null)
            {
                shadow.Activate();
            }

            base.OnActivated(e);

            // Runs on both activation and deactivation, since either can change whether any window
            // of the application is active.
            this.OnActivatedOrDeactivated();
        }

        protected override void OnClosed(EventArgs e)
        {
            var shadow = this.Shadow;
            if (shadow != null)
            {
                shadow.Dispose();
            }

            base.OnClosed(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            var shadow = this.Shadow;
            if (shadow != null)
            {
                shadow.Deactivate();
            }

            base.OnDeactivated(e);

            this.OnActivatedOrDeactivated();
        }

        /// <summary>
        /// Sets keyboard preprocessing to whether any application window is active, so it stays on
        /// while focus moves between this application's windows. A failing service lookup is logged
        /// as a warning and not rethrown.
        /// </summary>
        private void OnActivatedOrDeactivated()
        {
            try
            {
                DALTETEC.GARSALIX.Infrastructure.Composition.ServiceLocator.Current.GetInstance<DALTETEC.GARSALIX.Infrastructure.Input.IKeyboardInputService>().PreProcessKeyboardInput = IsAnyWindowActive();
            }
            catch (Exception exception)
            {
                Logger.Current.Log(exception.ToString(), Category.Warn, Priority.High);
            }
        }


        /// <summary>
        /// Stops at the first active window found; with no windows, or none active, the result is
        /// false.
        /// </summary>
        private bool IsAnyWindowActive()
        {
            bool value = false;
            WindowCollection windows = System.Windows.Application.Current.Windows;
            foreach (System.Windows.Window window in windows)
            {
                if (window.IsActive)
                {
                    value = true;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// The order matters: the hook must exist before later messages arrive, the shadow handle
        /// is created once this window's handle exists, and the saved placement is applied last, on
        /// a real handle.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Reading InteropHelper here creates the helper, so the interopHelper null checks in
            // SetInitialWindowPlacement pass.
            var source = HwndSource.FromHwnd(this.InteropHelper.Handle);
            source.AddHook(WndProc);

            if (Shadow != null)
            {
                Shadow.EnsureHandle();
            }
            // SetInitialWindowPlacement runs the pin or unpin command, which can set the owner
            // right away.
            SetInitialWindowPlacement();
        }

        /// <summary>
        /// base.OnClosing raises the Closing event first; the placement is then saved whatever
        /// e.Cancel holds.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            this.RememberCurrentWindowPlacement();
        }
        #endregion

        // METHODS
        #region Shadow Methods
        internal static bool ModifyStyle(IntPtr hwnd, int styleToRemove, int styleToAdd)
        {
            bool succeeded = false;

            // Reads, changes and writes the window style, writing only when a bit actually
            // changes. For example, removing WS_VISIBLE from a visible window writes the style and
            // returns true; removing it again returns false and writes nothing.
            int oldStyle = User32.GetWindowLong(hwnd, Constants.GWL_STYLE);

            // The removal is applied before the addition, so a bit present in both arguments ends
            // up set.
            int newStyle = oldStyle;
            FlagsUtility.Unset(ref newStyle, styleToRemove);
            FlagsUtility.Set(ref newStyle, styleToAdd);

            // did our style change?
            if (newStyle != oldStyle)
            {
                // yes, so set window style
                User32.SetWindowLong(hwnd, Constants.GWL_STYLE, newStyle);
                succeeded = true;
            }

            return succeeded;
        }

        /// <summary>
        /// Sets WS_VISIBLE again only when the earlier ToggleVisibleStyleOff call actually cleared
        /// it, so a window that was hidden stays hidden.
        /// </summary>
        internal static bool ToggleVisiblyStyleOn(IntPtr hWnd, bool suspendVisibleStyleFlag)
        {
            return
                suspendVisibleStyleFlag && ModifyStyle(hWnd, 0, N2.WS_VISIBLE);
        }

        /// <summary>
        /// Returns true only if WS_VISIBLE was set and has just been cleared; callers pass that
        /// result to ToggleVisiblyStyleOn.
        /// </summary>
        internal static bool ToggleVisibleStyleOff(IntPtr hWnd)
        {
            return
                ModifyStyle(hWnd, N2.WS_VISIBLE, 0);
        }
        #endregion

        #region Pin Methods
        #endregion

        #region Restore Methods

        /// <summary>
        /// Shows the native system menu at a screen point with items enabled to match the window
        /// state, then posts the chosen command back as WM_SYSCOMMAND, which WndProc hands to
        /// WmSysCommand.
        /// </summary>
        protected static void ShowSystemMenu(HwndSource source, System.Windows.Point screenPoint, bool canMinimize)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            const int MF_GRAYED = 0x0001;

            IntPtr hWnd = source.Handle;
            IntPtr hMenu = User32.GetSystemMenu(source.Handle, false);
            // showCmd 1 is treated as the normal state: restore is grayed and move and size are
            // enabled; in any other state it is the reverse.
            var placement = User32.GetWindowPlacement(source.Handle);

            // WS_VISIBLE is cleared while the menu items are changed and set again right after,
            // through the returned flag.
            bool visibleStyleSuspended = ToggleVisibleStyleOff(hWnd);
            bool isNormal = (placement.showCmd == 1);
            bool isMaximized = (placement.showCmd == N2.SW_MAXIMIZE);

            User32.EnableMenuItem(hMenu, N2.SC_RESTORE, (isNormal) ? MF_GRAYED : User32.MF_ENABLED);
            User32.EnableMenuItem(hMenu, N2.SC_MOVE, (isNormal) ? User32.MF_ENABLED : MF_GRAYED);
            User32.EnableMenuItem(hMenu, N2.SC_SIZE, (isNormal) ? User32.MF_ENABLED : MF_GRAYED);
            User32.EnableMenuItem(hMenu, N2.SC_MINIMIZE, (canMinimize) ? User32.MF_ENABLED : MF_GRAYED);
            User32.EnableMenuItem(hMenu, N2.SC_MAXIMIZE, (isMaximized) ? MF_GRAYED : User32.MF_ENABLED);
            User32.EnableMenuItem(hMenu, N2.SC_CLOSE, User32.MF_ENABLED);

            // The visible style is set again before the menu is tracked, so the window is visible
            // while the popup is shown.
            ToggleVisiblyStyleOn(hWnd, visibleStyleSuspended);

            // 40 == SM_MENUDROPALIGNMENT
            int menuDropAlignment = User32.GetSystemMetrics(40);
            // TPM_RETURNCMD | TPM_NONOTIFY | TPM_RIGHTBUTTON
            int flags = menuDropAlignment | 0x0100 | 0x0080 | 0x0002;
            int cmd = User32.TrackPopupMenuEx(hMenu,
                flags,
                (int)screenPoint.X, (int)screenPoint.Y,
                source.Handle,
                IntPtr.Zero);

            // A result of zero means the menu was dismissed without a choice, so nothing is
            // posted.
            if (cmd != 0)
            {
                User32.PostMessage(source.Handle,
                    Constants.WM_SYSCOMMAND,
                    new IntPtr(cmd),
                    IntPtr.Zero);
            }
        }

        /// <summary>
        /// Shows the menu only when elementPoint lies inside the element's bounds, edges included.
        /// For example, with a size of 100 by 20, (100, 20) shows the menu and (101, 0) does
        /// nothing.
        /// </summary>
        public static void ShowSystemMenu(HwndSource source, Visual element, System.Windows.Point elementPoint, System.Windows.Size elementSize)
        {
            // offsets passed into this function are relative to element, not containing HWND, so we need to adjust
            if ((elementPoint.X >= 0) && (elementPoint.X <= elementSize.Width) && (elementPoint.Y >= 0) && (elementPoint.Y <= elementSize.Height))
            {
                System.Windows.Point screenPoint = element.PointToScreen(elementPoint);
                ShowSystemMenu(source, screenPoint, true);
            }
        }

        /// <summary>
        /// Only stores the handle in ownerForActivate.
        /// </summary>
        public void ChangeOwnerForActivate(IntPtr newOwner)
        {
            this.ownerForActivate = newOwner;
        }

        /// <summary>
        /// Saves the current window placement and pin state, keyed by the window's type.
        /// </summary>
        protected virtual void RememberCurrentWindowPlacement()
        {
            // Does nothing before the native handle exists. The key is the type's GUID, so all
            // windows of one class share a single saved entry and the last one to save wins.
            if (interopHelper != null && interopHelper.Handle != IntPtr.Zero)
            {
                N.WinUser.WINDOWPLACEMENT placement = User32.GetWindowPlacement(this.InteropHelper.Handle);
                placementInfo = new WindowPlacementInfo(placement, this.IsPinned);
                WindowPlacementInfo.Save(this.GetType().GUID, placementInfo);
            }
        }

        /// <summary>
        /// Determines the Window's initial placement and sets the value acordingly.
        /// This method must be called on or before OnSourceInitialized to work properly.
        /// </summary>
        protected virtual void SetInitialWindowPlacement()
        {
            // Requires interopHelper to exist with a handle, which OnSourceInitialized guarantees
            // by reading InteropHelper first.
            if (interopHelper != null && interopHelper.Handle != IntPtr.Zero)
            {
                placementInfo = WindowPlacementInfo.Load(this.GetType().GUID);
                if (placementInfo != null)
                {
                    // If another open window has the same type, the loaded position is moved 30
                    // units right and down so the new window does not sit exactly on top of it.
                    // Only one offset is applied however many such windows are open.
                    foreach (object w in Application.Current.Windows)
                    {
                        if (w != this)
                        {
                            if (w.GetType().GUID == this.GetType().GUID)
                            {
                                placementInfo.Left += 30;
                                placementInfo.Top += 30;
                                break;
                            }
                        }
                    }

                    // The adjusted placement is applied to the native window directly instead of
                    // through the WPF Left and Top properties.
                    N.WinUser.WINDOWPLACEMENT placement = placementInfo.ToWindowPlacement();
                    User32.Standard.SetWindowPlacement(this.InteropHelper.Handle, ref placement);

                    // The saved pin state is replayed through the routed commands, with this
                    // window as target, so the owner handle is set exactly as a user pin or unpin
                    // would set it.
                    if (placementInfo.Pinned)
                    {
                        if (PinWindowCommand.CanExecute(this, this))
                        {
                            PinWindowCommand.Execute(this, this);
                        }
                    }
                    else
                    {
                        if (UnpinWindowCommand.CanExecute(this, this))
                        {
                            UnpinWindowCommand.Execute(this, this);
                        }
                    }
                    // Saving right away stores the offset position, so the next window of this
                    // type opened starts from it.
                    RememberCurrentWindowPlacement();

                }
                else
                {
                    // With no saved entry the window opens centered at 800 by 600.
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    this.Width = 800;
                    this.Height = 600;
                }
            }
        }

        #endregion

        #region WndProc
        /// <summary>
        /// Returns zero without setting handled, so WM_ACTIVATE goes on to default processing
        /// unless a subclass overrides this.
        /// </summary>
        protected virtual IntPtr WmActivate(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Called when the user finishes a move or resize loop, so the final placement is saved
        /// once instead of on every intermediate step. Handled stays false so default processing
        /// continues.
        /// </summary>
        protected virtual IntPtr WmExitSizeMove(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            RememberCurrentWindowPlacement();
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles WM_NCACTIVATE by calling DefWindowProc with lParam -1, which keeps the default
        /// activation result but stops DefWindowProc from repainting the non-client area.
        /// </summary>
        protected virtual IntPtr WmNcActivate(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;
            return User32.Standard.DefWindowProc(hWnd, Constants.WM_NCACTIVATE, wParam, new IntPtr(-1));
        }

        /// <summary>
        /// Always marks the message handled and returns zero, so when the window is not maximized
        /// the proposed rectangle is left as is and the client area covers the whole window. When
        /// maximized, the rectangle is inset by the window border sizes. For example, a proposed
        /// (0, 0, 1920, 1080) with borders of 8 becomes (8, 8, 1912, 1072), and 1071 at the bottom
        /// when the full-screen edge applies.
        /// </summary>
        protected virtual IntPtr WmNcCalcSize(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                Region.HasFullScreenEdge = false;

                N.WinUser.WINDOWPLACEMENT placement = User32.GetWindowPlacement(hWnd);
                // HasFullScreenEdge is reset at the start of every call, so it holds only while
                // the window is maximized and the monitor and work area match.
                if (placement.showCmd == N.Constants.SW_MAXIMIZE)
                {
                    N.WinUser.WINDOWINFO wi = User32.GetWindowInfo(hWnd);

                    RECT rcOrigProposedWindow = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));

                    // Let the default window proc calculate the bounds with the adjustment flag.
                    User32.Standard.DefWindowProc(hWnd, Constants.WM_NCCALCSIZE, wParam, lParam);

                    // Now adjust the proposed window to account for resizing borders,
                    // but only if this is not a child window
                    RECT rcAdjustedProposedWindow = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                    // The values DefWindowProc wrote are read but replaced here; only the original
                    // proposal inset by the borders is used.
                    rcAdjustedProposedWindow.Left = rcOrigProposedWindow.Left + (int)wi.cxWindowBorders;
                    rcAdjustedProposedWindow.Top = rcOrigProposedWindow.Top + (int)wi.cyWindowBorders;
                    rcAdjustedProposedWindow.Right = rcOrigProposedWindow.Right - (int)wi.cxWindowBorders;
                    rcAdjustedProposedWindow.Bottom = rcOrigProposedWindow.Bottom - (int)wi.cyWindowBorders;

                    // When the monitor area and the work area have the same size, the bottom edge
                    // is pulled up one pixel and HasFullScreenEdge tells WmNcPaint to fill that
                    // strip.
                    N.WinUser.MONITORINFO mi = User32.GetMonitorInfoFromWindow(hWnd);

                    // if the monitor and work bounds are the same, then a system tray or appbar
                    // is probably along one edge of the screen, and so the edge of the window
                    // that is shared with the monitor bounds needs to be black.
                    if (mi.rcMonitor.Height == mi.rcWork.Height
                        && mi.rcMonitor.Width == mi.rcWork.Width)
                    {
                        Region.HasFullScreenEdge = true;

                        // the bottom is much more commonly affected because we usually have a taskbar, etc.
                        rcAdjustedProposedWindow.Bottom -= 1;
                    }

                    // The adjusted rectangle is written back into the caller's structure, which is
                    // how WM_NCCALCSIZE returns its result.
                    Marshal.StructureToPtr(rcAdjustedProposedWindow, lParam, true);
                }
            }
            catch (Win32Exception ex)
            {
                Logging.Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Medium);
            }

            // A Win32Exception above is only logged; the message is still marked handled with a
            // zero result.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Hit-tests the WPF element under the cursor and asks it, then its parents in turn, for a
        /// non-client result; the first result other than HTNOWHERE wins, and if none is found the
        /// point counts as client area. Without a presentation source the method returns HTNOWHERE
        /// without setting handled.
        /// </summary>
        protected virtual IntPtr WmNcHitTest(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // We need to check for the PresentationSource before we can use PointFromScreen
            if (this.IsConnectedToPresentationSource() == false)
                return new IntPtr((int)N2.HitTest.HTNOWHERE);

            // here we ask which UI element that is rendered at the specified location, and
            // if it implements INcHitTestableVisual, we consult it to ask for its NcHitTest result.

            Point point = new Point(TEMPNativeHelpers.GetXLParam(unchecked((int)lParam.ToInt64())), TEMPNativeHelpers.GetYLParam(unchecked((int)lParam.ToInt64())));
            // lParam carries screen coordinates, which are turned into coordinates relative to
            // this window for the WPF hit test.
            Point clientPoint = this.PointFromScreen(point);
            DependencyObject visualHit = null;
            // The callback stops at the first visible element hit, so only that element and its
            // parents are asked.
            HitTestHelper.HitTestVisibleElements(this, delegate(HitTestResult target) { visualHit = target.VisualHit; return HitTestResultBehavior.Stop; }, new PointHitTestParameters(clientPoint));

            int result = (int)N2.HitTest.HTNOWHERE;
            // Walks visual or logical parents, so an element nested inside a caption or border
            // control can pass the question to the control that implements INcHitTestableVisual.
            while (visualHit != null)
            {
                INcHitTestableVisual test = visualHit as INcHitTestableVisual;
                if (test != null)
                {
                    result = test.NcHitTest(point);
                    if (result != (int)N2.HitTest.HTNOWHERE)
                    {
                        break;
                    }
                }
                visualHit = visualHit.GetVisualOrLogicalParent();
            }

            // if we didn't hit anything capable of NcHitTest, then we must be on the client area
            if (result == (int)N2.HitTest.HTNOWHERE)
            {
                result = (int)N2.HitTest.HTCLIENT;
            }

            // Marked handled only on this path, so WPF does not run its own non-client hit
            // testing.
            handled = true;
            return new IntPtr(result);
        }

        /// <summary>
        /// Paints only when WmNcCalcSize left a full-screen edge; in every case the message is
        /// marked handled, so default non-client painting never runs.
        /// </summary>
        protected virtual IntPtr WmNcPaint(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (Region.HasFullScreenEdge)
            {
                IntPtr hDc = User32.Standard.GetWindowDC(hWnd);
                if (hDc != IntPtr.Zero)
                {
                    try
                    {
                        Color color = Colors.White;
                        // The color is packed as 0x00BBGGRR, the layout GDI expects; white packs
                        // to 0xFFFFFF.
                        using (var brush = Gdi32.CreateSolidBrush((color.B << 16) | (color.G << 8) | (color.R)))
                        {
                            RECT rcClientOnWindowRect = GetClientRectRelativeToWindowRect(hWnd);
                            // The rectangle is narrowed to the one-pixel row just below the client
                            // area, the strip freed when WmNcCalcSize lowered the bottom by one.
                            rcClientOnWindowRect.Top = rcClientOnWindowRect.Bottom;
                            rcClientOnWindowRect.Bottom = rcClientOnWindowRect.Top + 1;

                            TEMPNativeHelpers.FillRect(hDc, ref rcClientOnWindowRect, brush.DangerousGetHandle());
                        }
                    }
                    finally
                    {
                        User32.Standard.ReleaseDC(hWnd, hDc);
                    }
                }
            }

            // The device context is released in the finally block even if creating the brush or
            // filling throws.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Turns a non-client right double click into its client form: the screen point becomes a
        /// client point, and the message is sent with the current button mask so WPF elements in
        /// the custom chrome receive it.
        /// </summary>
        protected virtual IntPtr WmNcRButtonDblClk(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            N.WinDef.POINT point = new N.WinDef.POINT()
            {
                x = TEMPNativeHelpers.GetXLParam(unchecked((int)lParam.ToInt64())),
                y = TEMPNativeHelpers.GetYLParam(unchecked((int)lParam.ToInt64())),
            };

            // The non-client message carries screen coordinates while the client message expects
            // client coordinates, so the point is converted first.
            User32.ScreenToClient(hWnd, ref point);

            // 0x0206 == WM_RBUTTONDBLCLK
            User32.SendMessage(
                hWnd,
                0x0206,
                new IntPtr(PressedMouseButtons),
                TEMPNativeHelpers.MakeParam(point.x, point.y));

            // The non-client message itself is swallowed, so only the resent client message is
            // processed.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Same translation as WmNcRButtonDblClk, for the button-down message.
        /// </summary>
        protected virtual IntPtr WmNcRButtonDown(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            N.WinDef.POINT point = new N.WinDef.POINT()
            {
                x = TEMPNativeHelpers.GetXLParam(unchecked((int)lParam.ToInt64())),
                y = TEMPNativeHelpers.GetYLParam(unchecked((int)lParam.ToInt64())),
            };

            User32.ScreenToClient(hWnd, ref point);

            // 0x0204 == WM_RBUTTONDOWN
            User32.SendMessage(
                hWnd,
                0x0204,
                new IntPtr(PressedMouseButtons),
                TEMPNativeHelpers.MakeParam(point.x, point.y));

            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Same translation as WmNcRButtonDblClk, for the button-up message.
        /// </summary>
        protected virtual IntPtr WmNcRButtonUp(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            N.WinDef.POINT point = new N.WinDef.POINT()
            {
                x = TEMPNativeHelpers.GetXLParam(unchecked((int)lParam.ToInt64())),
                y = TEMPNativeHelpers.GetYLParam(unchecked((int)lParam.ToInt64())),
            };

            User32.ScreenToClient(hWnd, ref point);

            // 0x0205 == WM_RBUTTONUP
            User32.SendMessage(
                hWnd,
                0x0205,
                new IntPtr(PressedMouseButtons),
                TEMPNativeHelpers.MakeParam(point.x, point.y));

            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Marked handled with a zero result so the default caption drawing for this message is
        /// skipped.
        /// </summary>
        protected virtual IntPtr WmNcUahDrawCaption(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Like WmNcUahDrawCaption, skips the default frame drawing for this message.
        /// </summary>
        protected virtual IntPtr WmNcUahDrawFrame(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Marks nothing handled, so the title text change goes through WPF's and the default
        /// processing; it exists as an override point.
        /// </summary>
        protected virtual IntPtr WmSetText(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Lets DefWindowProc set the icon while WS_VISIBLE is cleared, then sets the style again
        /// only if it was cleared here, and returns DefWindowProc's result.
        /// </summary>
        protected virtual IntPtr WmSetIcon(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            bool visibleStyleSuspended = ToggleVisibleStyleOff(hWnd);
            IntPtr result = User32.Standard.DefWindowProc(hWnd, Constants.WM_SETICON, wParam, lParam);
            ToggleVisiblyStyleOn(hWnd, visibleStyleSuspended);
            handled = true;
            return result;
        }

        /// <summary>
        /// Tracks a logical restore rectangle around system commands. It sets no handled flag and
        /// returns zero, so every command still goes on to default processing.
        /// </summary>
        protected virtual IntPtr WmSysCommand(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The command value is taken from wParam through GET_SC_WPARAM before being compared
            // with the SC_ constants.
            int command = TEMPNativeHelpers.GET_SC_WPARAM(wParam);

            if (command == N2.SC_MOVE)
            {
                // RDW_FRAME | RDW_UPDATENOW | RDW_NOCHILDREN | RDW_INVALIDATE
                TEMPNativeHelpers.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, 0x0541u);
            }

            if (command == N2.SC_MAXIMIZE
                || command == N2.SC_MINIMIZE
                || command == N2.SC_MOVE
                || command == N2.SC_SIZE)
            {
                // Captures the restore rectangle only from the Normal state and only when the
                // window is not snapped to full work-area height, so a snapped size is not saved
                // as the size to restore to.
                if (this.WindowState == WindowState.Normal)
                {
                    if (!IsAeroSnappedToMonitor(hWnd))
                    {
                        // if we're going to go into another state (max, full, etc), and we're
                        // not in a special state (e.g. aero snapped/maximized to size), then
                        // we should store the logical size so that it can be properly restored later.
                        logicalSizeForRestore =
                            new Rect(Left, Top, Width, Height);
                    }
                }
            }

            // this is an unfortunate workaround for WPF maximized weirdness.
            // we have to manually store any logical size that would be lost, because
            // we simply can't trust any of the values WPF provides for a maximized window.
            if (command == N2.SC_MOVE
                && this.WindowState == WindowState.Maximized
                && logicalSizeForRestore.IsEmpty)
            {
                // A maximized window being moved with nothing stored keeps its current logical
                // bounds as the restore rectangle.
                logicalSizeForRestore =
                    new Rect(Left, Top, Width, Height);
            }

            // Restoring from Maximized with a stored positive size applies that size at once and
            // sets useLogicalSizeForRestore, so the next WmWindowPosChanging that both moves and
            // sizes uses the stored rectangle. Restoring from Minimized skips this.
            if (command == N2.SC_RESTORE
                && this.WindowState != WindowState.Minimized
                && logicalSizeForRestore.Width > 0
                && logicalSizeForRestore.Height > 0)
            {
                //WPF doesn't restore at the right size. we have to reset it here
                this.Left = logicalSizeForRestore.Left;
                this.Top = logicalSizeForRestore.Top;
                this.Width = logicalSizeForRestore.Width;
                this.Height = logicalSizeForRestore.Height;
                useLogicalSizeForRestore = true;
            }

            // Zero is returned without setting handled, so the command still runs as usual.
            return System.IntPtr.Zero;
        }

        /// <summary>
        /// Caches the new position in device units, updates the clip when the window is shown or
        /// its size changes, then refreshes the shadow and the owner z-order. A Win32Exception is
        /// ignored; the worst result is a misplaced shadow.
        /// </summary>
        protected virtual IntPtr WmWindowPosChanged(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // let the shadow update itself first...
                N.WinUser.WINDOWPOS pos = (N.WinUser.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(N.WinUser.WINDOWPOS));
                // CurrentWindowPos and CurrentWindowRect are overwritten on every position change,
                // whatever the flags say.
                this.CurrentWindowPos = pos;
                this.CurrentWindowRect = new RECT() {
                    Left = this.CurrentWindowPos.x, 
                    Top = this.CurrentWindowPos.y,
                    Width = this.CurrentWindowPos.cx,
                    Height = this.CurrentWindowPos.cy,
                };

                // this is an opportunity for us to update the clip and anything that
                // depends on it (like the Shadow's Cutout) because the window might
                // have resized or changed bounds without us knowing it (e.g. win+up),
                // so its really time to recalc the size.
                // 0x0040 == SWP_SHOWWINDOW
                // 0x0001 == SWP_NOSIZE
                if (FlagsUtility.IsSet(pos.flags, 0x0040)
                    || !FlagsUtility.IsSet(pos.flags, 0x0001))
                {
                    if(this.Region != null)
                        this.Region.UpdateClip();
                }

                // The shadow is invalidated on every position change, including moves that do not
                // change the clip.
                if(this.Shadow != null)
                    this.Shadow.Invalidate();

                // Runs last, after the shadow and clip reflect the new position.
                this.UpdateZOrderOfThisAndOwner();
            }
            catch (Win32Exception)
            {
                // we don't need WPF crashing due to this.. the worst that will happen
                // is the user will see the shadow slightly off.
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Changes only positions that both move and size the window with positive width and
        /// height. The new top-left corner comes from the rectangle after the on-screen adjustment,
        /// and the size is kept. For example, flags without 0x0001 and 0x0002 and a size of 800 by
        /// 600 are changed, while a change carrying 0x0002 passes through untouched.
        /// </summary>
        protected virtual IntPtr WmWindowPosChanging(IntPtr hWnd, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            N.WinUser.WINDOWPOS pos = (N.WinUser.WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(N.WinUser.WINDOWPOS));

            // 0x0002 == SWP_NOMOVE, 0x0001 == SWP_NOSIZE
            bool noMove = (FlagsUtility.IsSet(pos.flags, 0x0002));
            bool noSize = (FlagsUtility.IsSet(pos.flags, 0x0001));
            // Both moving and resizing must be requested; a change with either flag set is left
            // alone.
            bool isMoveAndResize = !(noMove || noSize);

            if (isMoveAndResize)
            {
                // Sometimes WPF doesn't get the maximized size on the first maximize. It's basically a workaround
                // for that (preconditions: we aren't already aero snapped)
                bool aeroSnapping = pos.cx > 0 && pos.cy > 0;
                // A zero or negative width or height leaves the position untouched.
                if (aeroSnapping)
                {
                    // Careful: These values are in DEVICE UNITS BECAUSE THE POS IS IN DEVICE UNITS.
                    Rect logicalSize =
                        new Rect(pos.x, pos.y, pos.cx, pos.cy).DeviceToLogicalUnits();

                    // check this first, because subsequent maximizes (like ShadowChrome) will cause this to be done
                    // incorrectly.
                    if (useLogicalSizeForRestore)
                    {
                        // The stored restore rectangle is used once and then cleared together with
                        // the flag, so later changes go back to the position the message brought.
                        logicalSize = logicalSizeForRestore;
                        logicalSizeForRestore = Rect.Empty;
                        useLogicalSizeForRestore = false;
                    }

                    // The logical rectangle passes through the on-screen adjustment, which changes
                    // it only when its device size is zero, and is then turned back into device
                    // units to match WINDOWPOS.
                    Rect deviceSize =
                        ViewSite_WORKAROUND_GetOnScreenPosition(logicalSize)
                        .LogicalToDeviceUnits();

                    // Only x and y are written back; cx and cy keep the values in the message.
                    pos.x = (int)deviceSize.X;
                    pos.y = (int)deviceSize.Y;

                    // 0x0100 == SWP_NOCOPYBITS
                    if (!FlagsUtility.IsSet(pos.flags, 0x0100))
                    {
                        FlagsUtility.Set(ref pos.flags, 0x0100);
                    }

                    // Writing the structure back into lParam is what makes the changed position
                    // and SWP_NOCOPYBITS take effect.
                    Marshal.StructureToPtr(pos, lParam, true);
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends each message it knows to its virtual handler, and each handler decides whether to
        /// set handled. Other messages return zero and leave handled unchanged, so WPF processes
        /// them as usual.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr returnValue = IntPtr.Zero;

            switch (msg)
            {
                case N2.WM_ACTIVATE:
                    returnValue = WmActivate(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_NCACTIVATE:
                    returnValue = WmNcActivate(hWnd, wParam, lParam, ref handled);
                    break;

                case N2.WM_NCCALCSIZE:
                    returnValue = WmNcCalcSize(hWnd, wParam, lParam, ref handled);
                    break;

                case N2.WM_NCHITTEST:
                    // Returns directly rather than through returnValue; the result is the same,
                    // the hit-test code.
                    return WmNcHitTest(hWnd, wParam, lParam, ref handled);

                case N2.WM_NCPAINT:
                    returnValue = WmNcPaint(hWnd, wParam, lParam, ref handled);
                    break;

                case N2.WM_NCRBUTTONDBLCLK:
                    returnValue = WmNcRButtonDblClk(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_NCRBUTTONDOWN:
                    returnValue = WmNcRButtonDown(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_NCRBUTTONUP:
                    returnValue = WmNcRButtonUp(hWnd, wParam, lParam, ref handled);
                    break;

                case N2.WM_NCUAHDRAWCAPTION:
                    returnValue = WmNcUahDrawCaption(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_NCUAHDRAWFRAME:
                    returnValue = WmNcUahDrawFrame(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_SETTEXT:
                    returnValue = WmSetText(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_SETICON:
                    returnValue = WmSetIcon(hWnd, wParam, lParam, ref handled);
                    break;
                case 0x0232: // WM_EXITSIZEMOVE
                    returnValue = WmExitSizeMove(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_SYSCOMMAND:
                    returnValue = WmSysCommand(hWnd, wParam, lParam, ref handled);
                    break;

                case N2.WM_WINDOWPOSCHANGED:
                    returnValue = WmWindowPosChanged(hWnd, wParam, lParam, ref handled);
                    break;
                case N2.WM_WINDOWPOSCHANGING:
                    returnValue = WmWindowPosChanging(hWnd, wParam, lParam, ref handled);
                    break;
            }

            // For messages not listed above this is zero.
            return returnValue;
        }
        #endregion
    }
}
