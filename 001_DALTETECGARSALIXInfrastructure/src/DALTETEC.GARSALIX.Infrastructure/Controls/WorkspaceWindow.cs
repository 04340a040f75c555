/*
 * A Window whose custom, templated title bar drives native window behaviour. Mouse input on
 * PART_TitleBar becomes a native caption drag, a double-click maximize or restore, or the system
 * menu. The SystemCommands for minimize, maximize, restore and close are bound here so that
 * template buttons can invoke them. The native handle captured in OnSourceInitialized is shared by
 * placement handling and taskbar flashing: a placement saved under the window type's GUID is
 * applied as soon as the handle appears and is saved again at closing. Title is rebuilt from
 * TitleBarText and TitleBarDescription.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Windows.Shell;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Native;
using DALTETEC.GARSALIX.Infrastructure.Natives;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(FrameworkElement))]
    public class WorkspaceWindow : Window, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Both are looked up in OnApplyTemplate and stay null if the template lacks them.
        /// PART_Border gets its margin changed when the window is maximized, and PART_TitleBar
        /// receives the mouse handlers.
        /// </summary>
        private Border PART_Border;
        private FrameworkElement PART_TitleBar;

        /// <summary>
        /// Zero until OnSourceInitialized; the placement methods do nothing while it is zero.
        /// </summary>
        private IntPtr hwnd;
        /// <summary>
        /// Cleared on mouse-up and whenever a move event arrives without the left button pressed.
        /// The drag-out-of-maximized block in MouseMove runs only while it is true.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Holds the placement most recently loaded or saved; every save replaces it.
        /// </summary>
        private WindowPlacementInfo placementInfo;

        /// <summary>
        /// Changing either title property rebuilds Window.Title from both. For example, "Orders"
        /// and "Edit" give "Orders - Edit", while a null or whitespace description gives just
        /// "Orders".
        /// </summary>
        public static readonly DependencyProperty TitleBarTextProperty = DependencyProperty.Register(
            "TitleBarText", typeof(string), typeof(WorkspaceWindow), new UIPropertyMetadata(null, OnTitleBarTextPropertyChanged));
        public static readonly DependencyProperty TitleBarDescriptionProperty = DependencyProperty.Register(
            "TitleBarDescription", typeof(string), typeof(WorkspaceWindow), new UIPropertyMetadata(null, OnTitleBarDescriptionPropertyChanged));
        public static readonly DependencyProperty TitleBarContentProperty = DependencyProperty.Register(
            "TitleBarContent", typeof(FrameworkElement), typeof(WorkspaceWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// IsFlashing mirrors the flash commands: start sets it true and stop sets it false, and
        /// OnActivated stops flashing only while it is true.
        /// </summary>
        public static readonly DependencyProperty IsFlashingProperty = DependencyProperty.Register(
            "IsFlashing", typeof(bool), typeof(WorkspaceWindow), new UIPropertyMetadata(false));
        /// <summary>
        /// IsStatic is only stored here; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsStaticProperty = DependencyProperty.Register(
            "IsStatic", typeof(bool), typeof(WorkspaceWindow), new UIPropertyMetadata(false));

        /// <summary>
        /// Reassigned each time a hook is added or removed, so that the source can be disposed when
        /// the window closes.
        /// </summary>
        private HwndSource hwndSource;
        #endregion

        #region Constructors

        static WorkspaceWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WorkspaceWindow), new FrameworkPropertyMetadata(typeof(WorkspaceWindow)));
        }

        public WorkspaceWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowStyle = WindowStyle.SingleBorderWindow;

            // The subscriptions made here are undone in the Unloaded handler.
            StateChanged += WorkspaceWindow_StateChanged;
            LocationChanged += WorkspaceWindow_LocationChanged;
            Unloaded += WorkspaceWindow_Unloaded;

            // Establecemos comando de mantenimiento para flaseo de la ventana.
            FlashStartCommand = new Command(FlashStartCommandExecute, FlashStartCommandCanExecute);
            // CanExecute for both flash commands returns true unconditionally, so either command
            // can be invoked at any time.
            FlashStopCommand = new Command(FlashStopCommandExecute, FlashStopCommandCanExecute);

            //Asociamos comandos al CommandBinding de la Window.
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, MinimizeWindowCommandExecute, MinimizeWindowCommandCanExecute));
            // These bindings make the standard SystemCommands usable from buttons in the template:
            // such a command routes up to the window and is handled by the matching pair of
            // handlers below.
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, MaximizeWindowCommandExecute, MaximizeWindowCommandCanExecute));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, RestoreWindowCommandExecute, RestoreWindowCommandCanExecute));
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseWindowCommandExecute, CloseWindowCommandCanExecute));
        }

        #endregion

        #region Properties

		public string TitleBarText
		{
			get { return GetValue(TitleBarTextProperty) as string; }
			set { SetValue(TitleBarTextProperty, value); }
		}
        /// <summary>
        /// Reads both properties from the window rather than from e.NewValue, so it builds the same
        /// string as the description callback whichever property changed.
        /// </summary>
        private static void OnTitleBarTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
		    WorkspaceWindow window = sender as WorkspaceWindow;

		    if (window != null)
		    {
                if (!String.IsNullOrWhiteSpace(window.TitleBarDescription))
                    window.Title = String.Format("{0} - {1}", window.TitleBarText, window.TitleBarDescription);
                else
		            window.Title = window.TitleBarText;
		    }
		}

        public string TitleBarDescription
        {
            get { return GetValue(TitleBarDescriptionProperty) as string; }
            set { SetValue(TitleBarDescriptionProperty, value); }
        }
        private static void OnTitleBarDescriptionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            WorkspaceWindow window = sender as WorkspaceWindow;
        
            if (window != null)
            {
                if (!String.IsNullOrWhiteSpace(window.TitleBarDescription))
                    window.Title = String.Format("{0} - {1}", window.TitleBarText, window.TitleBarDescription);
                else
                    window.Title = window.TitleBarText;
            }
         }

        public FrameworkElement TitleBarContent
        {
            get { return GetValue(TitleBarContentProperty) as FrameworkElement; }
            set { SetValue(TitleBarContentProperty, value); }
        }

        public bool IsFlashing
        {
            get { return (bool)GetValue(IsFlashingProperty); }
            set { SetValue(IsFlashingProperty, value); }
        }

        public bool IsStatic
        {
            get { return (bool)GetValue(IsStaticProperty); }
            set { SetValue(IsStaticProperty, value); }
        }

        public Command FlashStartCommand { get; set; }
        private bool FlashStartCommandCanExecute(object param)
        {
            return true;
        }
        private void FlashStartCommandExecute(object param)
        {
            IsFlashing = true;
            // FLASHW_ALL combined with FLASHW_TIMER flashes both the caption and the taskbar
            // button continuously. uCount at its maximum and a zero timeout (the default cursor
            // blink rate) keep it going until a FLASHW_STOP call. cbSize must match the structure
            // size for the call to succeed.
            FLASHWINFO flashInfo = new FLASHWINFO();
            flashInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(flashInfo));
            flashInfo.hwnd = this.hwnd;
            flashInfo.dwFlags = (uint)FlashWindowFlags.FLASHW_ALL | (uint)FlashWindowFlags.FLASHW_TIMER;
            flashInfo.uCount = UInt32.MaxValue;
            flashInfo.dwTimeout = 0;
            SafeNativeMethods.FlashWindowEx(ref flashInfo);
        }

        public Command FlashStopCommand { get; set; }
        private bool FlashStopCommandCanExecute(object param)
        {
            return true;
        }
        private void FlashStopCommandExecute(object param)
        {
            IsFlashing = false;
            // Only the size, the flags and the handle matter for stopping; the other fields stay
            // zero.
            FLASHWINFO flashInfo = new FLASHWINFO();
            flashInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(FLASHWINFO)));
            flashInfo.dwFlags = (uint)FlashWindowFlags.FLASHW_STOP;
            flashInfo.hwnd = this.hwnd;
            SafeNativeMethods.FlashWindowEx(ref flashInfo);
        }
 
        #endregion

        #region Overrides

         public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template parts are optional. A missing part leaves its field null, and without a
            // title bar the window has no custom drag handling.
            PART_Border = GetTemplateChild("PART_Border") as Border;
            PART_TitleBar = GetTemplateChild("PART_TitleBar") as FrameworkElement;
            if (PART_TitleBar != null)
            {
                PART_TitleBar.MouseDown += PART_TitleBar_MouseDown;
                PART_TitleBar.MouseUp += PART_TitleBar_MouseUp;
                PART_TitleBar.MouseMove += PART_TitleBar_MouseMove;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The handle exists from this point on, so the saved placement can be restored before
            // the window is first shown.
            hwnd = new WindowInteropHelper(this).Handle;

            SetInitialWindowPlacement();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activating the window, for example when the user clicks it, ends any flashing
            // started by FlashStartCommand.
            if (IsFlashing && FlashStopCommand.CanExecute(this))
                FlashStopCommand.Execute(this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Saved here because the handle is still valid at this point.
            RememberCurrentWindowPlacement();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Removing the hook after closing means no further messages reach WndProc once the
            // window is torn down.
            RemoveWndProcHook();
        }

        #endregion

        /// <summary>
        /// Virtual so that subclasses can change how a window is first placed; it acts only once
        /// the handle exists.
        /// </summary>
        protected virtual void SetInitialWindowPlacement()
        {
            if (hwnd != IntPtr.Zero)
            {
                // Keyed by the runtime type's GUID, so every instance of one window class shares a
                // single saved placement, while each subclass keeps its own.
                placementInfo = WindowPlacementInfo.Load(GetType().GUID);
                if (placementInfo != null)
                {
                    //Verificamos que no haya una ventana exactamente en la misma posicion del mismo tipo
                    foreach (Window wnd in Application.Current.Windows)
                    {
                        // Only one shift is applied, however many windows of the same type are
                        // open. With a saved Left of 100 and Top of 200, the new window opens at
                        // 130, 230, and that shifted placement is then saved back.
                        if (wnd!=this && wnd.GetType().GUID == GetType().GUID)
                        {
                            placementInfo.Left += 30;
                            placementInfo.Top += 30;
                            break;
                        }
                    }

                    WINDOWPLACEMENT wp = placementInfo.ToWindowPlacement();
                    User32.Standard.SetWindowPlacement(hwnd, ref wp);
                    RememberCurrentWindowPlacement();
                }

                //Esto fuerza a que la ventana calcule sus constraints y no quede inutilizada
                Height += 1;
                // The two changes cancel out and leave the height as it was.
                Height -= 1;
            }
        }
        protected virtual void RememberCurrentWindowPlacement()
        {
            if (hwnd != IntPtr.Zero)
            {
                // Reads the live placement from the native window and stores it under the type
                // GUID, replacing the cached placementInfo.
                WINDOWPLACEMENT wp = User32.GetWindowPlacement(hwnd);
                placementInfo = new WindowPlacementInfo(wp, false);
                WindowPlacementInfo.Save(GetType().GUID, placementInfo);
            }
        }

        public void Show(FrameworkElement ownerElement)
        {
            base.Show();
        }

        #region CommandBindings Handlers

        private void MinimizeWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void MinimizeWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MaximizeWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Maximize is offered only for resizable windows that are not already maximized;
            // restore is offered in any state except Normal.
            e.CanExecute = ResizeMode != ResizeMode.NoResize && WindowState != WindowState.Maximized;
        }
        private void MaximizeWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        private void RestoreWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = WindowState != WindowState.Normal;
        }
        private void RestoreWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        private void CloseWindowCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CloseWindowCommandExecute(object target, ExecutedRoutedEventArgs e)
        {
            // Close leads to OnClosing and OnClosed, which save the placement and remove the
            // message hook.
            Close();
        }



        #endregion

        #region Private Methods

        private void AddWndProcHook()
        {
            // Needs a presentation source, so it has an effect only once the window has one;
            // otherwise it does nothing.
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                hwndSource.AddHook(new HwndSourceHook(WndProc));
            }
        }
        private void RemoveWndProcHook()
        {
            // Fetches the source again instead of relying on the stored field, so it finds the
            // window's current source at closing.
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;

            if (hwndSource != null)
            {
                //Importante quitar el Hook porque el AppDomain recibira notificaciones de un objeto yadestruido, produciendo muchos problemas.
                hwndSource.RemoveHook(new HwndSourceHook(WndProc));
                // Disposing the HwndSource also destroys the native window it wraps; the
                // IsDisposed check prevents a second dispose.
                if (!hwndSource.IsDisposed)
                    hwndSource.Dispose();
            }
        }
        private IntPtr WndProc(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Marking these three messages handled makes WPF return IntPtr.Zero for them without
            // passing them to default window processing.
            handled = false;

            switch ((WM)message)
            {
                case WM.SETICON:
                    handled = true;
			        break;
                case WM.NCUAHDRAWCAPTION:
                    handled = true;
			        break;
                case WM.NCUAHDRAWFRAME:
                    handled = true;
			        break;
		        default:
			        break;
            }

            switch ((WM)message)
            {
                // EXITSIZEMOVE arrives when the user finishes moving or resizing. The placement is
                // saved at that point, and handled stays false so default processing continues.
                case WM.EXITSIZEMOVE:
                    RememberCurrentWindowPlacement();
                    break;
            }

            return IntPtr.Zero;
        }

        private void PART_TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
   
            // Taken before any drag starts, so a right click opens the system menu at the point
            // that was clicked.
            Point mousePosition = e.GetPosition(this);
            if (e.ChangedButton == MouseButton.Left)
            {
                IntPtr windowHandle = new WindowInteropHelper(this).Handle;
                // Releasing mouse capture and then sending WM_NCLBUTTONDOWN with HT.CAPTION makes
                // Windows treat the press as a click on a native caption, so it runs its own move
                // loop and the window follows the mouse.
                SafeNativeMethods.ReleaseCapture();

                Point clientMousePos = PointToScreen(Mouse.GetPosition(this));
                // Convert.ToInt16 rounds the screen coordinates and throws OverflowException
                // outside -32768 to 32767; MakeLong then combines them into the message's lParam.
                short x = Convert.ToInt16(clientMousePos.X);
                short y = Convert.ToInt16(clientMousePos.Y);
                int lparam = WindowsMessageExtensions.MakeLong(x, y);
                SafeNativeMethods.SendMessage(windowHandle, (int)WM.NCLBUTTONDOWN, (int)HT.CAPTION, lparam);

                // A double click toggles between maximized and normal, but only in the two
                // resizable modes; windows in NoResize or CanMinimize mode ignore it.
                if (e.ClickCount == 2 && (ResizeMode == ResizeMode.CanResizeWithGrip || ResizeMode == ResizeMode.CanResize))
                    WindowState = WindowState == WindowState.Maximized
                                    ? WindowState.Normal
                                    : WindowState.Maximized;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                //Mostramos el menu del sistema.
                SystemCommands.ShowSystemMenu(this, PointToScreen(mousePosition));
            }
        }
        private void PART_TitleBar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
        }
        private void PART_TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Returns for every mode except CanResize, including CanResizeWithGrip.
            if (!(ResizeMode == ResizeMode.CanResize))
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                isDragging = false;

            if (isDragging && WindowState == WindowState.Maximized && ResizeMode != ResizeMode.NoResize)
            {
                // get the position of the mouse relative to the window
                Point relativeMousePosition = PointToScreen(Mouse.GetPosition(this));

                // calculate the horizontal position of a restored window
                double restoredWindowWidth = RestoreBounds.Width;
                // Centres the restored window on the cursor. With a restored width of 800 and the
                // cursor at screen X 1000, restoredLeft is 600.
                double restoredLeft = relativeMousePosition.X - restoredWindowWidth/2;

                // if the mouse is not within the window's header return
                if (relativeMousePosition.Y > PART_TitleBar.ActualHeight)
                    return;

                // if the window restores to a position off-screen currently the virtual screen width needs to be 
                // used because when window maximized it uses the primary screen and not the screen the window is currently on.
                double virtualScreenWidth = SystemParameters.VirtualScreenWidth;
                // Keeps the right edge within the virtual screen. With the cursor at X 1700,
                // restoredLeft is 1300; since 1300 + 800 exceeds a width of 1920, Left becomes
                // 1120.
                restoredLeft = (restoredLeft+restoredWindowWidth > virtualScreenWidth) 
                                ? virtualScreenWidth - restoredWindowWidth 
                                : restoredLeft;

                // if the mouse is near the top of the screen restore flush with the top to stop bouncing while maximizing
                Point relativeMouseDevicePosition = e.MouseDevice.GetPosition(this);
                // When the cursor is less than 5 units into the window, Top is pinned at -5.
                // Otherwise Top is the cursor's screen Y minus its Y within the window, which
                // keeps the cursor at the same height on the title bar.
                Top = relativeMouseDevicePosition.Y < 5 ? -5 : relativeMousePosition.Y - relativeMouseDevicePosition.Y;
                Left = restoredLeft;

                WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// When maximized, PART_Border gets an 8-unit margin on every side. In any other state the
        /// margin is reset to zero, but only if its left side is positive, so a template margin
        /// whose left side is zero is left untouched.
        /// </summary>
        private void WorkspaceWindow_StateChanged(object sender, EventArgs e)
        {
            if (PART_Border != null)
            {
                if (WindowState == WindowState.Maximized)
                    PART_Border.Margin = new Thickness(8);
                else
                    if (PART_Border.Margin.Left > 0)
                        PART_Border.Margin = new Thickness(0);
            }
        }
        private void WorkspaceWindow_LocationChanged(object sender, EventArgs e)
        {
        }
        private void WorkspaceWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes this handler and the others added in the constructor and OnApplyTemplate;
            // PropertyChanged subscribers are not touched.
            Unloaded -= WorkspaceWindow_Unloaded;
            StateChanged -= WorkspaceWindow_StateChanged;
            LocationChanged -= WorkspaceWindow_LocationChanged;

            if (PART_TitleBar != null)
            {
                PART_TitleBar.MouseDown -= PART_TitleBar_MouseDown;
                PART_TitleBar.MouseUp -= PART_TitleBar_MouseUp;
                PART_TitleBar.MouseMove -= PART_TitleBar_MouseMove;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removed on another thread
            // between the null check and the call cannot cause a call through null.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null) 
                handler(this, new PropertyChangedEventArgs(propertyName));

        }

        #endregion
    }
}
