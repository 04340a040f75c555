/*
 * Sign-in window whose title switches to German when the UI culture is German. When the window is
 * activated, it queues a callback that runs a nested dispatcher loop. Deactivating or closing the
 * window ends that loop by setting the frame's Continue flag to false.
 */
namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Claims.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Threading;
    using System.Diagnostics.Contracts;

    public partial class ClaimsBrowserWindow : Window
    {
        private DispatcherFrame _frame;

        public ClaimsBrowserWindow()
        {
            this.InitializeComponent();

            // Any UI culture whose name starts with "de", such as de-AT, gets the German title.
            // Other cultures keep the title defined in XAML.
            if (Thread.CurrentThread.CurrentUICulture.Name.StartsWith("de"))
            {
                this.Title = "Anmelden";
            }

            this.Closed += ClaimsBrowserWindow_Closed;
        }

        private void ClaimsBrowserWindow_Activated(object sender, EventArgs e)
        {
            try
            {
                // PushFrame blocks inside the queued callback until Continue becomes false. Each
                // activation creates a new frame and overwrites the reference to any earlier one.
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, (DispatcherOperationCallback)delegate(object unused) { _frame = new DispatcherFrame(); Dispatcher.PushFrame(_frame); return null; }, null);
            }
            catch
            {
                // Do nothing...
            }
        }

        private void ClaimsBrowserWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                if (_frame != null)
                {
                    _frame.Continue = false;
                }
            }
            catch
            {
                // Do nothing...
            }
        }

        /// <summary>
        /// Closing ends the nested loop as well, so the loop does not keep running after the window
        /// is gone.
        /// </summary>
        private void ClaimsBrowserWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                if (_frame != null)
                {
                    _frame.Continue = false;
                }
            }
            catch
            {
                // Do nothing...
            }
        }
    }
}
