/*
 * Hosts an embedded web browser that shows list dialog pages and raises PageClosed when the dialog
 * is done. Setting PageInfo, or loading the control with one already set, calls Navigate. Navigate
 * makes sure a usable browser control exists, records the page as active and navigates to it,
 * retrying while the browser is busy. Every top-level navigation of the active browser passes
 * through the BeforeNavigate2 handler, which lets some pages load, rewrites others into dialog
 * mode, sends unsupported pages to the external browser and treats success pages or a return to
 * the list as the end of the dialog. Replaced browsers are unhooked and disposed once idle, and
 * busy ones are parked in a list that is retried on a timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages
{
    /// <summary>
    /// Interaction logic for DialogPageBrowser.xaml
    /// </summary>
    public partial class DialogPageBrowser : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Direct routing means only handlers attached to this element itself receive PageClosed.
        /// </summary>
        public static readonly RoutedEvent PageClosedEvent = EventManager.RegisterRoutedEvent("PageClosed", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DialogPageBrowser));
        /// <summary>
        /// Set while ReleaseClosedBrowserControls walks the parked list, so the
        /// ReleaseBrowserControl calls it makes do not schedule passes of their own.
        /// </summary>
        private bool releasingClosedBrowserControlsFlag = false;
        private PerformanceMonitoredScope performanceScope;

        public event RoutedEventHandler PageClosed
        {
            add { this.AddHandler(PageClosedEvent, value); }
            remove { RemoveHandler(PageClosedEvent, value); }
        }

        public DialogPageBrowser()
        {
            try
            {
                InitializeComponent();
                ClosedBrowserControls = new List<DialogPageBrowserControl>();
                this.Loaded += DialogPageBrowser_Loaded;
                this.Unloaded += DialogPageBrowser_Unloaded;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        public static readonly DependencyProperty PageInfoProperty =
            DependencyProperty.Register("PageInfo", typeof(DialogPageInfo), typeof(DialogPageBrowser),
                new PropertyMetadata(null, OnPageInfoChanged));

        public DialogPageInfo PageInfo
        {
            get { return GetValue(PageInfoProperty) as DialogPageInfo; }
            set { SetValue(PageInfoProperty, value); }
        }

        /// <summary>
        /// Navigation happens here only once the control is loaded; before that, the Loaded handler
        /// navigates to the current PageInfo. A null new value leaves the current page in place.
        /// </summary>
        internal void OnPageInfoChanged(object oldValue, object newValue)
        {
            try
            {
                if (IsLoaded)
                {
                    DialogPageInfo info = newValue as DialogPageInfo;

                    if (info != null)
                    {
                        Navigate(info);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        internal static void OnPageInfoChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (sender != null && sender is DialogPageBrowser)
                {
                    ((DialogPageBrowser)sender).OnPageInfoChanged(e.OldValue, e.NewValue);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// The browser currently shown, and the only one whose navigations are acted on. It is null
        /// after a release until EnsureBrowserControl creates the next one.
        /// </summary>
        private DialogPageBrowserControl ActiveBrowserControl
        {
            get;
            set;
        }

        /// <summary>
        /// Released browsers that could not be disposed yet because they were still busy; they are
        /// retried every 100 ms.
        /// </summary>
        private List<DialogPageBrowserControl> ClosedBrowserControls
        {
            get;
            set;
        }

        /// <summary>
        /// Time of the last hand-off to the external browser, used to open at most one external
        /// window per two seconds.
        /// </summary>
        private DateTime OpenedInExternalBrowserTimestamp
        {
            get;
            set;
        }

        /// <summary>
        /// The page the active browser is meant to show; pending retries for any other page are
        /// dropped.
        /// </summary>
        private DialogPageInfo ActivePageInfo
        {
            get;
            set;
        }

        /// <summary>
        /// A busy or disposing browser is released so that EnsureBrowserControl creates a fresh
        /// one. ActivePageInfo is set before navigating so that NavigateBrowserControl's staleness
        /// check accepts this page and discards retries for earlier ones.
        /// </summary>
        public void Navigate(DialogPageInfo pageInfo, bool newBrowser = false)
        {
            try
            {
                if (newBrowser)
                {
                    ReleaseBrowserControl(ActiveBrowserControl);
                }

                if (ActiveBrowserControl != null)
                {
                    if (ActiveBrowserControl.IsDisposedOrDisposing || ActiveBrowserControl.IsBusyOrNotReady)
                    {
                        ReleaseBrowserControl(ActiveBrowserControl);
                    }
                }

                EnsureBrowserControl();

                ActivePageInfo = pageInfo;

                NavigateBrowserControl(ActiveBrowserControl, pageInfo);
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        public void Reset()
        {
            try
            {
                ReleaseBrowserControl(ActiveBrowserControl);
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// A new browser is created only when none exists or the current one is disposing or
        /// disposed. Its four events are hooked here and unhooked again in ReleaseBrowserControl.
        /// </summary>
        private void EnsureBrowserControl()
        {
            try
            {
                if (ActiveBrowserControl == null || ActiveBrowserControl.Disposing || ActiveBrowserControl.IsDisposed)
                {
                    ActiveBrowserControl = new DialogPageBrowserControl();

                    ActiveBrowserControl.BeforeNavigate2 += ActiveBrowserControl_BeforeNavigate2;
                    ActiveBrowserControl.DocumentCompleted += ActiveBrowserControl_DocumentCompleted;
                    ActiveBrowserControl.PageCancelled += ActiveBrowserControl_PageCancelled;
                    ActiveBrowserControl.PageCommitted += ActiveBrowserControl_PageCommitted;

                    PART_BrowserControlHost.Child = ActiveBrowserControl;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Release runs in stages that a later call may finish. The first call unhooks the events
        /// and removes the browser from the host; then a busy browser is stopped and sent to
        /// about:blank, while an idle one is disposed. A browser that is still not disposed is
        /// parked in ClosedBrowserControls, a disposed one is removed from that list, and a retry
        /// pass is scheduled whenever parked browsers remain.
        /// </summary>
        private void ReleaseBrowserControl(DialogPageBrowserControl browserControl)
        {
            try
            {
                if (browserControl != null)
                {
                    if (browserControl == ActiveBrowserControl)
                    {
                        ActiveBrowserControl = null;
                    }

                    // IsDeferringDisposing marks that the unhooking has been done, so repeated
                    // releases from the retry pass skip it.
                    if (browserControl.IsDeferringDisposing == false)
                    {
                        browserControl.IsDeferringDisposing = true;

                        browserControl.BeforeNavigate2 -= ActiveBrowserControl_BeforeNavigate2;
                        browserControl.DocumentCompleted -= ActiveBrowserControl_DocumentCompleted;
                        browserControl.PageCancelled -= ActiveBrowserControl_PageCancelled;
                        browserControl.PageCommitted -= ActiveBrowserControl_PageCommitted;

                        if (PART_BrowserControlHost.Child == browserControl)
                        {
                            PART_BrowserControlHost.Child = null;
                        }
                    }

                    // A busy browser is not disposed directly; stopping it and loading about:blank
                    // lets it become idle so that a later pass can dispose it.
                    if (browserControl.IsDisposed == false && browserControl.Disposing == false)
                    {
                        if (browserControl.IsBusyOrNotReady)
                        {
                            browserControl.Stop();
                            browserControl.Navigate("about:blank");
                        }
                        else
                        {
                            browserControl.Dispose();
                        }
                    }

                    if (browserControl.IsDisposed == false && browserControl.Disposing == false)
                    {
                        if (ClosedBrowserControls.Contains(browserControl) == false)
                        {
                            browserControl.IsDeferringDisposing = true;

                            ClosedBrowserControls.Add(browserControl);
                        }
                    }
                    else
                    {
                        if (ClosedBrowserControls.Contains(browserControl))
                        {
                            ClosedBrowserControls.Remove(browserControl);
                        }
                    }
                }

                if (releasingClosedBrowserControlsFlag == false && ClosedBrowserControls.Count > 0)
                {
                    // No pass is scheduled from inside a running pass; that pass reschedules
                    // itself at its end if browsers remain.
                    TimedAction.ExecuteWithDelay(ReleaseClosedBrowserControls, TimeSpan.FromMilliseconds(100));
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        private void ReleaseClosedBrowserControls()
        {
            try
            {
                if (releasingClosedBrowserControlsFlag == false)
                {
                    releasingClosedBrowserControlsFlag = true;

                    // Iterating from the end keeps the indexes valid, because
                    // ReleaseBrowserControl removes disposed browsers from this list.
                    for (int i = ClosedBrowserControls.Count - 1; i > -1; i--)
                    {
                        ReleaseBrowserControl(ClosedBrowserControls[i]);
                    }

                    releasingClosedBrowserControlsFlag = false;

                    // Browsers still busy after this pass are retried after another 100 ms, until
                    // the list is empty.
                    if (ClosedBrowserControls.Count > 0)
                    {
                        TimedAction.ExecuteWithDelay(ReleaseClosedBrowserControls, TimeSpan.FromMilliseconds(100));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// The three guards drop retries that have gone stale: the browser is disposed, the browser
        /// is no longer active, or the page has since been replaced.
        /// </summary>
        private void NavigateBrowserControl(DialogPageBrowserControl browserControl, DialogPageInfo pageInfo)
        {
            try
            {
                if (browserControl.IsDisposedOrDisposing)
                {
                    return;
                }

                if (browserControl != ActiveBrowserControl)
                {
                    return;
                }

                if (pageInfo != ActivePageInfo)
                {
                    return;
                }

                bool canNavigate = false;

                try
                {
                    browserControl.WebServiceContract = pageInfo.SPList.NavigationModel.WebServiceContract;

                    browserControl.Navigate(pageInfo.Url);

                    canNavigate = true;
                }
                catch (Exception)
                {
                    canNavigate = false;
                }

                // If navigating throws while the browser is busy or not ready, the same browser
                // and page are retried after 50 ms through WaitAndNavigateBrowserControl; a
                // failure on an idle browser is not retried.
                if (canNavigate == false)
                {
                    if (browserControl.IsBusyOrNotReady)
                    {
                        TimedAction.ExecuteWithDelay(WaitAndNavigateBrowserControl, new object[] { browserControl, pageInfo }, TimeSpan.FromMilliseconds(50));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Unpacks the browser and page from the object array passed by the timed retry; an array
        /// with fewer than two items is ignored.
        /// </summary>
        private void WaitAndNavigateBrowserControl(object param)
        {
            try
            {
                if (param != null && param is object[])
                {
                    object[] paramArray = (object[])param;

                    if (paramArray.Length > 1)
                    {
                        DialogPageBrowserControl browserControl = paramArray[0] as DialogPageBrowserControl;
                        DialogPageInfo pageInfo = paramArray[1] as DialogPageInfo;

                        NavigateBrowserControl(browserControl, pageInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        private void RaisePageClosedEvent()
        {
            try
            {
                RaiseEvent(new RoutedEventArgs(PageClosedEvent));
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        private bool NavigatingActiveBrowserControl(DialogPageBrowserControl browserControl)
        {
            if (browserControl != null && browserControl == ActiveBrowserControl)
            {
                return true;
            }

            return false;
        }

        private bool NavigatingToWebAddress(Uri requestUri)
        {
            if (requestUri != null)
            {
                if (DialogPageUriHelper.IsWeb(requestUri))
                {
                    return true;
                }
            }

            return false;
        }

        private bool NavigatingToMinimumDownloadStrategyAddress(Uri requestUri)
        {
            if (requestUri != null)
            {
                if (DialogPageUriHelper.IsMDS(requestUri))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pages matched here load without interference. Names are compared ignoring case, and any
        /// page name that ends in listform.aspx also matches.
        /// </summary>
        private bool NavigatingToNonCancelableAddress(Uri requestUri)
        {
            if (requestUri != null)
            {
                string pageName = DialogPageUriHelper.GetPageName(requestUri);

                if (string.IsNullOrWhiteSpace(pageName) == false)
                {
                    if (pageName.Equals("blank.gif", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (pageName.Equals("blank.html", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (pageName.Equals("blank.htm", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (pageName.Equals("iframe.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (pageName.EndsWith("listform.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (pageName.Equals("WebTaggingDialog.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    /* RTE triggerred by certain view properties */

                    if (pageName.Equals("RteDialog.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (pageName.Equals("AssetPortalBrowser.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool NavigatingToSupportedAddress(string url)
        {
            return DialogPageNames.CheckIfUrlContainsDialogPageName(url);
        }

        private bool NavigatingToNotSupportedAddress(Uri requestUri)
        {
            return true;
        }

        /// <summary>
        /// Handles a PageInfo that was set before the control was loaded.
        /// </summary>
        private void DialogPageBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            if (PageInfo != null)
            {
                Navigate(PageInfo);
            }
        }

        /// <summary>
        /// Both handlers are removed on the first unload, so loading the control again does not
        /// navigate by itself.
        /// </summary>
        private void DialogPageBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Loaded -= DialogPageBrowser_Loaded;
                Unloaded -= DialogPageBrowser_Unloaded;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Decides, for each navigation of the active browser, whether to let it load, cancel it,
        /// rewrite it, open it externally or close the dialog. The checks run in order and the
        /// first one that returns wins. Setting Cancel to true stops the requested navigation.
        /// </summary>
        private void ActiveBrowserControl_BeforeNavigate2(object sender, object parent, object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            try
            {
                // Only navigations without a parent object are handled; the others load unchanged.
                if (parent != null)
                {
                    return;
                }

                Logger.Current.Log("ActiveBrowserControl_BeforeNavigate2 started. URL is: " + URL);

                DialogPageBrowserControl browserControl = sender as DialogPageBrowserControl;

                Uri requestUri = new Uri(URL.ToString());

                string requestUriString = requestUri.ToString();
                string requestUriStringLowCase = requestUriString.ToLower();
                string requestUriPath = DialogPageUriHelper.GetUrlWithoutQuery(requestUri);
                string requestUriQuery = DialogPageUriHelper.GetQueryWithoutUrl(requestUri);
                NameValueCollection requestUriParameters = DialogPageUriHelper.GetUrlParameters(requestUri);

                // Events from a browser that is no longer active, and non-web addresses, are left
                // alone.
                if (NavigatingActiveBrowserControl(sender as DialogPageBrowserControl) == false)
                {
                    return;
                }

                if (NavigatingToWebAddress(requestUri) == false)
                {
                    return;
                }

                const string startAspxHashRootMarker = "/_layouts/15/start.aspx#/";

                // A start.aspx hash URL wraps the real page after the marker, so it is cancelled
                // and the wrapped page is loaded directly.
                if (requestUriStringLowCase.Contains(startAspxHashRootMarker) && NavigatingToSupportedAddress(requestUriString))
                {
                    Cancel = true;

                    browserControl.Stop();
                    browserControl.Navigate("about:blank");

                    int startIndex = requestUriStringLowCase.IndexOf(startAspxHashRootMarker);
                    int length = startAspxHashRootMarker.Length;

                    /* note that this may work only when requestUriString is passed in */

                    requestUriString.Remove(startIndex, length);

                    string[] splitting = requestUriPath.Split(new string[] { startAspxHashRootMarker }, StringSplitOptions.RemoveEmptyEntries);

                    if (splitting.Length > 1)
                    {
                        // The added slash keeps the last segment of the site path; resolving
                        // against a base without it would replace that segment.
                        string adjustedRequestUrl = new Uri(new Uri(splitting[0] + "/"), splitting[1]).ToString();
                        string adjustedRequestUri = DialogPageUriHelper.BuildUrl(adjustedRequestUrl, requestUriParameters);

                        browserControl.Navigate(adjustedRequestUri);
                    }
                }

                // MDS addresses, the non-cancelable pages and pages opened with UseDivDialog=true
                // all load as requested.
                if (NavigatingToMinimumDownloadStrategyAddress(requestUri))
                {
                    return;
                }

                if (NavigatingToNonCancelableAddress(requestUri))
                {
                    return;
                }

                if (requestUriParameters != null)
                {
                    var manuallyInvokedParameter = requestUriParameters["UseDivDialog"];

                    if (manuallyInvokedParameter != null && bool.TrueString.Equals(manuallyInvokedParameter, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }

                // A check-in page that carries checkout=true still loads, and the dialog is
                // reported closed 100 ms later.
                if (requestUriStringLowCase.Contains("checkin.aspx") && requestUriStringLowCase.Contains("checkout=true"))
                {
                    /* if it's ToggleSubmitReminder, aka. NoDialog, as opposed to /_layouts/checkin.aspx?List=... */

                    TimedAction.ExecuteWithDelay(RaisePageClosedEvent, TimeSpan.FromMilliseconds(100));

                    return;
                }

                var pageName = DialogPageUriHelper.GetPageName(requestUri);

                // Reaching success.aspx, the list's own URL or the list's root folder means the
                // dialog is finished. The navigation is cancelled and PageClosed is raised after
                // 100 ms rather than inside this handler.
                if (pageName != null && pageName.Equals("success.aspx", StringComparison.OrdinalIgnoreCase))
                {
                    Cancel = true;

                    browserControl.Stop();

                    /* note:
                     * this is actually in the middle of the above MDS case,
                     * because it may call ApplicationServices.Dispatcher.Invoke, eventually it blocks, so we've to have it asynchronous */

                    TimedAction.ExecuteWithDelay(RaisePageClosedEvent, TimeSpan.FromMilliseconds(100));

                    return;
                }

                if (requestUriStringLowCase.Equals(ActivePageInfo.SPList.AbsoluteUrl, StringComparison.OrdinalIgnoreCase))
                {
                    Cancel = true;

                    browserControl.Stop();

                    /* note:
                     * this is actually in the middle of the above MDS case,
                     * because it may call ApplicationServices.Dispatcher.Invoke, eventually it blocks, so we've to have it asynchronous */

                    TimedAction.ExecuteWithDelay(RaisePageClosedEvent, TimeSpan.FromMilliseconds(100));

                    return;
                }

                Uri listRootUri = new Uri(new Uri(ActivePageInfo.SPList.NavigationModel.WebServiceContract.ServiceUrl), ActivePageInfo.SPList.RootFolder);

                if (requestUriStringLowCase.Equals(listRootUri.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Cancel = true;

                    browserControl.Stop();

                    /* note:
                    * this is actually in the middle of the above MDS case,
                    * because it may call ApplicationServices.Dispatcher.Invoke, eventually it blocks, so we've to have it asynchronous */

                    TimedAction.ExecuteWithDelay(RaisePageClosedEvent, TimeSpan.FromMilliseconds(100));

                    return;
                }

                // Pages not recognised as dialog pages are cancelled and opened in the external
                // browser without the IsDlg parameter. The two-second window means that repeated
                // requests within it open only one external window.
                if (NavigatingToSupportedAddress(requestUriPath) == false)
                {
                    Cancel = true;

                    browserControl.Stop();

                    requestUriParameters.Remove("IsDlg");
                    requestUriParameters.Remove("isdlg");

                    if ((DateTime.Now - OpenedInExternalBrowserTimestamp).TotalSeconds > 2)
                    {
                        OpenedInExternalBrowserTimestamp = DateTime.Now;

                        string adjustedRequestUrl = DialogPageUriHelper.BuildUrl(requestUriPath, requestUriParameters);

                        Process.Start(adjustedRequestUrl);
                    }
                }

                // Without a query there is nothing to adjust, so the page loads as it is.
                if (requestUriQuery == null)
                {
                    return;
                }

                // A page whose query does not end in isdlg=1 is reloaded in dialog mode. IsDlg is
                // stripped in both spellings, and a Source of /_layouts/success.aspx is added when
                // none is given, so a return to Source lands on the success page handled above.
                // isdlg=1 is then appended last.
                if (requestUriQuery.EndsWith("isdlg=1") == false)
                {
                    Cancel = true;

                    browserControl.Stop();

                    /* prompted by NoDialog: _layouts/ToggleSubmitReminder.aspx?ID=266&ListId=%7B93A9F1F6%252D4117%252D4DB5%252D85E5%252DFC7C001C14FC%7D&IsDlg=1 */

                    requestUriParameters.Remove("IsDlg");
                    requestUriParameters.Remove("isdlg");

                    if (requestUriParameters["Source"] == null)
                    {
                        requestUriParameters.Add("Source", HttpUtility.UrlEncode("/_layouts/success.aspx"));
                    }

                    requestUriParameters.Add("isdlg", "1");

                    string adjustedRequestUrl = DialogPageUriHelper.BuildUrl(requestUriPath, requestUriParameters);

                    var adjustedPageInfo = new DialogPageInfo()
                    {
                        Url = adjustedRequestUrl,
                        SPList = ActivePageInfo.SPList,
                    };

                    // Making the rebuilt page active lets NavigateBrowserControl accept it and
                    // drops any retry still pending for the old page. The reload comes back
                    // through this handler and passes the isdlg=1 check when the rebuilt query
                    // ends with it.
                    ActivePageInfo = adjustedPageInfo;

                    NavigateBrowserControl(browserControl, adjustedPageInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        private void ActiveBrowserControl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                DialogPageBrowserControl browserControl =
                    (DialogPageBrowserControl)sender;

                // A browser that finishes loading after it stopped being the active one is
                // released here.
                if (ActiveBrowserControl != browserControl)
                {
                    ReleaseBrowserControl(browserControl);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// A cancelled page and a committed page both end the dialog in the same way.
        /// </summary>
        private void ActiveBrowserControl_PageCancelled(object sender, EventArgs e)
        {
            RaisePageClosedEvent();
        }

        private void ActiveBrowserControl_PageCommitted(object sender, EventArgs e)
        {
            RaisePageClosedEvent();
        }
    }
}
