/*
 * Hosts a SharePoint item form in a Windows Forms browser control derived from BrowserBase and
 * lets the host drive it. On each completed document it raises DocumentCompletedAndReady, stamps
 * the completion time and scrolls the nearest scrolled ancestor of the active element back to the
 * origin. CanSaveForm and SaveForm both locate the form's save input by its id suffix; the first
 * reports whether it exists and the second clicks it. Script errors are marked handled, and a
 * JSCallbacks instance is exposed to page script as window.external.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Forms;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Controls
{
    /// <summary>
    /// ComVisible is needed for an instance to serve as ObjectForScripting; frameElement returns
    /// the object itself, and the two popup methods only show message boxes.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class JSCallbacks
    {
        public object frameElement()
        {
            return this;
        }

        public void cancelPopUp()
        {
            System.Windows.MessageBox.Show("Cancel Popup");
        }

        public void cammitPopUp()
        {
            System.Windows.MessageBox.Show("Commit Popup");
        }
    }

    public class ItemBrowser : BrowserBase
    {
        #region Events

        public event EventHandler DocumentCompletedAndReady;

        public event EventHandler PopupCancelled;

        #endregion Events

        #region Fields

        private DateTime completedTime;

        #endregion Fields

        #region Constructors

        public ItemBrowser()
            : base()
        {
            this.AllowWebBrowserDrop = false;
            this.ScriptErrorsSuppressed = false;
            this.ShowScriptErrors = false;
            this.ObjectForScripting = new JSCallbacks();
        }

        #endregion Constructors

        #region Overrides

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
        }

        protected override void OnDocumentCompletedAndReady()
        {
            // Subscribers are notified before the scroll reset below runs.
            this.RaiseDocumentCompletedAndReadyEvent();
            completedTime = DateTime.Now;

            if (this.Document != null)
            {
                HtmlElement head = this.Document.ActiveElement;
                // Walks up from the focused element, and only the first ancestor with a non-zero
                // horizontal or vertical offset is reset; for example, a container at ScrollTop
                // 120 goes to 0 and the walk stops there.
                while (head != null)
                {
                    if (head.ScrollLeft > 0 || head.ScrollTop > 0)
                    {
                        head.ScrollLeft = 0;
                        head.ScrollTop = 0;
                        break;
                    }

                    head = head.Parent;
                }
            }
        }

        protected override void OnScriptError(DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser.ScriptError scriptError, ref bool handled)
        {
            handled = true;
        }

        #endregion Overrides

        #region Event Raise

        private void RaiseDocumentCompletedAndReadyEvent()
        {
            var handler = this.DocumentCompletedAndReady;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Polls every 50 ms through TimedAction until the browser is no longer busy, then raises
        /// PopupCancelled once.
        /// </summary>
        private void RaisePopupCancelledEventWhenPossible()
        {
            if (this.IsBusy)
            {
                TimedAction.ExecuteWithDelay(() => this.RaisePopupCancelledEventWhenPossible(), TimeSpan.FromMilliseconds(50));
            }
            else
            {
                this.RaisePopupCancelledEvent();
            }
        }

        private void RaisePopupCancelledEvent()
        {
            var handler = this.PopupCancelled;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion Event Raise

        #region Custom Methods

        public bool CanSaveForm()
        {
            bool returnValue = false;

            try
            {
                if (this.Document != null)
                {
                    // The form counts as savable exactly when a save input is found; errors are
                    // logged as warnings and yield false.
                    returnValue = this.GetSaveButton() != null;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Medium);
            }

            return returnValue;
        }

        public void SaveForm()
        {
            try
            {
                if (this.Document != null)
                {
                    HtmlElement elem = GetSaveButton();
                    if (elem != null)
                        elem.InvokeMember("click");
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.High);
            }
        }

        private HtmlElement GetSaveButton()
        {
            HtmlElement elem = null;
            try
            {
                HtmlElementCollection collection = this.Document.GetElementsByTagName("input");
                // Returns the first input whose id ends with IOSaveItem, ignoring case; any
                // exception during the scan is logged and yields null.
                foreach (HtmlElement e in collection)
                {
                    string currentId = e.Id;
                    if (currentId.EndsWith("IOSaveItem", StringComparison.InvariantCultureIgnoreCase))
                    {
                        elem = e;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Medium);
            }

            return elem;
        }

        #endregion Custom Methods
    }
}
