/*
 * Hosts a dialog page in a browser control and turns page script errors into PageCancelled and
 * PageCommitted events, so the hosting window can react when the page ends a popup. OnScriptError
 * reads each error's message text to choose the event. After each load,
 * OnDocumentCompletedAndReady resets the scroll of the nearest scrolled ancestor of the focused
 * element. Callers set IsDeferringDisposing, and it counts toward IsDisposedOrDisposing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DALTETEC.GARSALIX.SharePoint.Client.Controls;
using DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages
{
    public class DialogPageBrowserControl : BrowserBase
    {
        public DialogPageBrowserControl()
        {
        }

        /// <summary>
        /// True while the control is busy or while ReadyState is Loading or Loaded. Uninitialized
        /// and Interactive count as ready, so a page in the Interactive state is already treated as
        /// not busy.
        /// </summary>
        public bool IsBusyOrNotReady
        {
            get
            {
                return (this.IsBusy || (this.ReadyState != WebBrowserReadyState.Complete &&
                    this.ReadyState != WebBrowserReadyState.Uninitialized &&
                    this.ReadyState != WebBrowserReadyState.Interactive));
            }
        }

        public bool IsDisposedOrDisposing
        {
            get
            {
                return (this.IsDisposed || this.Disposing || this.IsDeferringDisposing);
            }
        }

        public bool IsDeferringDisposing { get; set; }

        /// <summary>
        /// Matching ignores case because of ToLower, and the first matching keyword wins.
        /// cancelpopup raises PageCancelled, while commitpopup, navigateparent and
        /// commonmodaldialogclose all raise PageCommitted. Other messages raise nothing, and
        /// handled is left untouched. Any exception, including one thrown by an event subscriber,
        /// is swallowed.
        /// </summary>
        protected override void OnScriptError(ScriptError scriptError, ref bool handled)
        {
            try
            {
                if (scriptError != null && scriptError.Message != null)
                {
                    string message = scriptError.Message.ToLower();

                    if (message.Contains("cancelpopup"))
                    {
                        this.RaisePageCancelledEvent();
                    }
                    else if (message.Contains("commitpopup"))
                    {
                        this.RaisePageCommittedEvent();
                    }
                    else if (message.Contains("navigateparent"))
                    {
                        this.RaisePageCommittedEvent();
                    }
                    else if (message.Contains("commonmodaldialogclose"))
                    {
                        this.RaisePageCommittedEvent();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDocumentCompletedAndReady()
        {
            base.OnDocumentCompletedAndReady();

            // Runs after the base handling, so the reset applies to the newly loaded document.
            this.ResetScrollPosition();
        }

        public event EventHandler PageCancelled;
        public event EventHandler PageCommitted;

        private void RaisePageCancelledEvent()
        {
            if (this.PageCancelled != null)
            {
                this.PageCancelled(this, EventArgs.Empty);
            }
        }

        private void RaisePageCommittedEvent()
        {
            if (this.PageCommitted != null)
            {
                this.PageCommitted(this, EventArgs.Empty);
            }
        }

        private void InvokeSaveClick()
        {
        }

        /// <summary>
        /// Walks up from the active element through its parents, zeroes both offsets on the first
        /// element scrolled in either direction, then stops. For example, if the focused input has
        /// no scroll but its container has ScrollTop 120, only the container is reset. Nothing
        /// happens when no document is loaded or no ancestor is scrolled.
        /// </summary>
        private void ResetScrollPosition()
        {
            if (this.Document != null)
            {
                HtmlElement element = this.Document.ActiveElement;

                while (element != null)
                {
                    if (element.ScrollLeft > 0 || element.ScrollTop > 0)
                    {
                        element.ScrollLeft = 0;
                        element.ScrollTop = 0;
                        break;
                    }

                    element = element.Parent;
                }
            }
        }
    }
}
