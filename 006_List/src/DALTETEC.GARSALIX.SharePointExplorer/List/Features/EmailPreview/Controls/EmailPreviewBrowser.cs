using System;
using System.Diagnostics;
using System.Windows.Forms;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.EmailPreview.Controls
{
    /// <summary>
    /// The browser of the e-mail preview pane. A preview shown from a local file keeps its page: links clicked in it
    /// open in the default browser instead of replacing the preview.
    /// </summary>
    public class EmailPreviewBrowser : BrowserBase
    {
        private bool isDocumentLoaded;

        public EmailPreviewBrowser()
        {
            // Disabling drop keeps a file dropped on the pane from navigating away from the
            // preview.
            this.AllowWebBrowserDrop = false;
            this.ScriptErrorsSuppressed = true;
        }

        /// <summary>
        /// Gets or sets whether links followed from the loaded preview open in a new (outside) window.
        /// </summary>
        public bool NavigateInNewWindow { get; set; }

        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            // Only after a real document has loaded, so the first navigation to the preview file
            // itself goes through. File and about: URLs are never intercepted.
            if (this.NavigateInNewWindow && this.isDocumentLoaded && e.Url != null && !e.Url.IsFile &&
                !"about".Equals(e.Url.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                // Cancelled for every other scheme too, so e.g. a javascript: or ftp link goes
                // nowhere.
                e.Cancel = true;

                try
                {
                    // Only http, https and mailto go to the shell's default handler. A failure
                    // there is only logged as a warning.
                    if (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps || e.Url.Scheme == Uri.UriSchemeMailto)
                    {
                        Process.Start(e.Url.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Current.Log(ex.ToString(), Category.Warn, Priority.Low);
                }

                return;
            }

            base.OnNavigating(e);
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);

            // An about:blank completion does not count, so the flag flips only once the real
            // preview has rendered.
            if (e.Url != null && !"about".Equals(e.Url.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                this.isDocumentLoaded = true;
            }
        }
    }
}
