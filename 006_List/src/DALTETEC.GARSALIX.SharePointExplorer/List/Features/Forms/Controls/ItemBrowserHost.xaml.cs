/*
 * Hosts a Windows Forms ItemBrowser inside a WPF user control (PART_Host) and shows SharePoint
 * list forms whose URL is built from the bound FormInfo. Setting FormInfo after the browser
 * exists, or the Loaded handler itself, navigates and sets CurrentState to "Navigating". Browser
 * events then move CurrentState to "Navigated" or "Suspended", and the CurrentState change
 * callback reveals the host or blanks the page and raises OnSuspended. The browser is created on
 * Loaded, swapped by ReplaceBrowser and disposed on Unloaded, with the same five handlers attached
 * and detached each time. Dragging files onto a list that takes attachments shows a drop area, and
 * a drop either saves the open form first and keeps the upload pending, or opens the upload dialog
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using System.Windows.Interop;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views;
using System.Windows.Media.Effects;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using System.Diagnostics;
using System.Security.Policy;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using System.Web;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;
using System.Windows.Forms.Integration;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Controls
{
    /// <summary>
    /// Interaction logic for ItemBrowserHost.xaml
    /// </summary>
    public partial class ItemBrowserHost : UserControl
    {
        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event; it is
        /// raised after a suspend has blanked the browser.
        /// </summary>
        public static readonly RoutedEvent OnSuspendedEvent =
            EventManager.RegisterRoutedEvent("OnSuspended",
            RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(ItemBrowserHost));

        public event RoutedEventHandler OnSuspended
        {
            add { AddHandler(OnSuspendedEvent, value); }
            remove { RemoveHandler(OnSuspendedEvent, value); }
        }

        /// <summary>
        /// A change triggers navigation, but only once a browser exists (isLoaded); before that,
        /// the Loaded handler navigates with whatever value is set by then.
        /// </summary>
        public static readonly DependencyProperty FormInfoProperty =
            DependencyProperty.Register("FormInfo", typeof(FormInfo), typeof(ItemBrowserHost),
            new PropertyMetadata(null, OnFormInfoChanged));
        /// <summary>
        /// All state handling keys off these literal strings. WPF runs the callback only when the
        /// value actually changes, so assigning the same state twice does not run StateChanged
        /// again.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty =
            DependencyProperty.Register("CurrentState", typeof(string), typeof(ItemBrowserHost),
            new PropertyMetadata("Initialized", OnFormStateChanged));
        /// <summary>
        /// Holds the URL last produced by FormInfo.BuildUrl, or a URL followed during navigation.
        /// </summary>
        public static readonly DependencyProperty RequestUrlProperty =
            DependencyProperty.Register("RequestUrl", typeof(string), typeof(ItemBrowserHost), new PropertyMetadata(null));
        public static readonly DependencyProperty PageWidthProperty =
            DependencyProperty.Register("PageWidth", typeof(double), typeof(ItemBrowserHost), new PropertyMetadata(800d));
        public static readonly DependencyProperty PageHeightProperty =
            DependencyProperty.Register("PageHeight", typeof(double), typeof(ItemBrowserHost), new PropertyMetadata(1200d));
        public static readonly DependencyProperty ShowProgressProperty =
            DependencyProperty.Register("ShowProgress", typeof(bool), typeof(ItemBrowserHost), new PropertyMetadata(true));
        public static readonly DependencyProperty ProgressTextProperty =
            DependencyProperty.Register("ProgressText", typeof(string), typeof(ItemBrowserHost), new UIPropertyMetadata(null));
        /// <summary>
        /// Default margin is 10 on every side.
        /// </summary>
        public static readonly DependencyProperty ProgressMarginProperty =
            DependencyProperty.Register("ProgressMargin", typeof(Thickness), typeof(ItemBrowserHost), new UIPropertyMetadata(new Thickness(10d)));
        /// <summary>
        /// Starts true and is cleared by ShowX once the page is shown.
        /// </summary>
        public static readonly DependencyProperty HasProgressProperty =
            DependencyProperty.Register("HasProgress", typeof(bool), typeof(ItemBrowserHost), new UIPropertyMetadata(true));
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", typeof(string), typeof(ItemBrowserHost), new UIPropertyMetadata(null));

        /// <summary>
        /// The browser is not created here but in the Loaded handler, so browser stays null until
        /// the control is loaded.
        /// </summary>
        public ItemBrowserHost()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ItemBrowserHost_Loaded);
            this.Unloaded += new RoutedEventHandler(ItemBrowserHost_Unloaded);
            this.SizeChanged += new SizeChangedEventHandler(ItemBrowserHost_SizeChanged);
        }

        public FormInfo FormInfo
        {
            get { return (FormInfo)GetValue(FormInfoProperty); }
            set { SetValue(FormInfoProperty, value); }
        }

        public string CurrentState
        {
            get { return (string)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        public string RequestUrl
        {
            get { return (string)GetValue(RequestUrlProperty); }
            set { SetValue(RequestUrlProperty, value); }
        }

        public double PageWidth
        {
            get { return (double)GetValue(PageWidthProperty); }
            set { SetValue(PageWidthProperty, value); }
        }

        public double PageHeight
        {
            get { return (double)GetValue(PageHeightProperty); }
            set { SetValue(PageHeightProperty, value); }
        }

        public bool ShowProgress
        {
            get { return (bool)GetValue(ShowProgressProperty); }
            set { SetValue(ShowProgressProperty, value); }
        }

        public string ProgressText
        {
            get { return (string)GetValue(ProgressTextProperty); }
            set { SetValue(ProgressTextProperty, value); }
        }

        public Thickness ProgressMargin
        {
            get { return (Thickness)GetValue(ProgressMarginProperty); }
            set { SetValue(ProgressMarginProperty, value); }
        }

        public bool HasProgress
        {
            get { return (bool)GetValue(HasProgressProperty); }
            set { SetValue(HasProgressProperty, value); }
        }

        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }


        /// <summary>
        /// When set, CanHandleFileDrop refuses every drop, so no drop area is shown.
        /// </summary>
        internal bool isInTaskPane;
        /// <summary>
        /// The hosted Windows Forms control; null before Loaded and after Unloaded, briefly null
        /// inside ReplaceBrowser.
        /// </summary>
        private ItemBrowser browser;
        /// <summary>
        /// Set once a browser has been created; it gates navigation from FormInfo changes.
        /// </summary>
        bool isLoaded;
        /// <summary>
        /// Retries StateChanged after 10 ms with the state read at scheduling time, so a retry
        /// after the state has moved away from "Suspended" does nothing.
        /// </summary>
        private void SuspendDelayed()
        {
            TimedAction.ExecuteWithDelay(InvokeStateChanged, this.CurrentState, TimeSpan.FromMilliseconds(10));
        }

        /// <summary>
        /// Adapts TimedAction's object callback; a non-string state becomes null and matches no
        /// branch in StateChanged.
        /// </summary>
        private void InvokeStateChanged(object state)
        {
            this.StateChanged(state as string);
        }

        /// <summary>
        /// "Suspended" stops a busy browser, loads about:blank and raises OnSuspended, and any
        /// exception there, including a null browser, reschedules the attempt. "Navigated" reveals
        /// the host hidden during navigation. Every other state is ignored.
        /// </summary>
        public void StateChanged(string state)
        {
            if (state == "Suspended")
            {
                try
                {
                    if (this.browser.IsBusy)
                        this.browser.Stop();

                    this.browser.Navigate("about:blank");
                    RaiseOnSuspendedEvent();
                }
                catch(Exception ex)
                {
                    SuspendDelayed();
                }
            }
            else if (state == "Navigated" && this.PART_Host.Visibility != Visibility.Visible)
                this.PART_Host.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Installs a fresh browser in place of the current one without navigating; a later
        /// FormInfo change or state transition drives the new browser.
        /// </summary>
        public void ReplaceBrowser()
        {
            // before replacing and navigating to a new page
            // we must hide the host, otherwise the new page will be shown directly
            // before navigation has been completed
            this.PART_Host.Visibility = Visibility.Hidden;
            
            // release current
            if (browser != null)
            {
                if(browser != null)
                {
                    browser.Navigating -= browser_Navigating;
                    browser.Navigated -= browser_Navigated;
                    browser.DocumentCompletedAndReady -= browser_DocumentCompletedAndReady;
                    browser.PopupCancelled -= browser_PopupCancelled;
                    browser.StatusTextChanged -= browser_StatusTextChanged;

                    // The control is taken out of its Windows Forms parent before Dispose, then
                    // the host's child is cleared so nothing keeps showing the disposed control.
                    if (browser.Parent != null)
                        browser.Parent.Controls.Remove(browser);
                    browser.Dispose();
                    browser = null;
                    this.PART_Host.Child = null;

                }
               
            }
            // Same setup as the Loaded handler: pre-authentication, fill docking so the page
            // follows the host's size, and clipping to the host's bounds.
            browser = new ItemBrowser();
            browser.PreAuthenticate = true;
            browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PART_Host.Child = browser;
            this.PART_Host.ClipToBounds = true;
            isLoaded = true;

            // These subscriptions must mirror the detach list above, otherwise handlers pile up or
            // a disposed browser keeps raising events.
            browser.Navigating += browser_Navigating;
            browser.Navigated += browser_Navigated;
            browser.DocumentCompletedAndReady += new EventHandler(browser_DocumentCompletedAndReady);
            browser.PopupCancelled += new EventHandler(browser_PopupCancelled);
            browser.StatusTextChanged += browser_StatusTextChanged;
        }


        /// <summary>
        /// Exceptions are swallowed so a FormInfo whose URL cannot be built does not escape the
        /// property setter.
        /// </summary>
        internal void OnFormInfoChanged(object oldValue, object newValue)
        {
            try
            {
                if(isLoaded)
                    Navigate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Static property callback that forwards FormInfo changes to the instance method.
        /// </summary>
        internal static void OnFormInfoChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (sender != null && sender is ItemBrowserHost)
                    (sender as ItemBrowserHost).OnFormInfoChanged(e.OldValue, e.NewValue);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A null new state makes ToString throw, and that exception is swallowed, so StateChanged
        /// is skipped.
        /// </summary>
        internal static void OnFormStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (sender != null && sender is ItemBrowserHost)
                    (sender as ItemBrowserHost).StateChanged(e.NewValue.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Decides whether a URL is a form page that may be shown in place: one of the list's own
        /// form names from FormInfo, a fixed set of SharePoint application page names, or anything
        /// containing "external". Matching is case-insensitive because both sides are lowercased. A
        /// URL carrying the "#//" marker is rejected even if a name matches, e.g.
        /// "...checkin.aspx?List=1" gives true but "...start.aspx#//...checkin.aspx" gives false.
        /// FormInfo must be set.
        /// </summary>
        private bool CanNavigate(string requestUrl)
        {
            string url = requestUrl.ToLower();

            if (url.Contains(this.FormInfo.NEW_FORM_NAME.ToLower())
                || url.Contains(this.FormInfo.UPLOAD_FORM_NAME.ToLower())
                || url.Contains(this.FormInfo.DISPAY_FORM_NAME.ToLower())
                || url.Contains(this.FormInfo.EDIT_FORM_NAME.ToLower())
                || url.Contains("uploadex.aspx")
                || url.Contains("uploadpage.aspx")
                || url.Contains("newdocset.aspx")
                || url.Contains("checkin.aspx")
                || url.Contains("versions.aspx")
                || url.Contains("managecopies.aspx")
                || url.Contains("workflow.aspx")
                || url.Contains("subnew.aspx")
                || url.Contains("user.aspx")
                || url.Contains("external")
                )
            {
                if (!url.Contains("#//"))
                    return true;
                else
                    return false;

            }
            
            return false;
        }

        /// <summary>
        /// A link goes to an external browser only when all checks pass: the page has finished
        /// loading, the URL starts with "http", it is not the current page or under the form's
        /// SourceUrl, it is not a dialog ("isdlg=1") or "/_layouts/" page, and CanNavigate would
        /// not show it in place. Checks run in order and the first failing one returns false.
        /// </summary>
        private bool CanOpenInExternalBrowser(string requestUrl)
        {
            string url = requestUrl.ToLower();

            if (this.CurrentState != "Navigated")
                return false;

            if (!url.StartsWith("http"))
                return false;

            if (url == this.browser.Url.ToString().ToLower())
                return false;

            if (url.Contains(this.FormInfo.SourceUrl.ToLower()))
                return false;

            if (url.Contains("isdlg=1"))
                return false;

            if (url.Contains("/_layouts/"))
                return false;

            if (CanNavigate(url))
                return false;

            return true;
        }

        /// <summary>
        /// "#//" marks a redirecting URL, the same marker CanNavigate rejects.
        /// </summary>
        private bool IsRediretingUrl(string url)
        {
            if(url.Contains("#//"))
                return true;
            else 
                return false;
                
        }

        /// <summary>
        /// A null FormInfo or a null built URL leaves the state untouched. Setting "Navigating"
        /// first makes the later "Navigated" from DocumentCompletedAndReady a real value change, so
        /// the callback fires and the host is revealed. The web service contract is cast with "as",
        /// so a contract of another type reaches the browser as null. The browser must already
        /// exist.
        /// </summary>
        private void Navigate()
        {
            if (this.FormInfo == null)
                return;

            RequestUrl = this.FormInfo.BuildUrl();
            if (RequestUrl == null) return;

            this.CurrentState = "Navigating";

            this.browser.WebServiceContract = this.FormInfo.WebServiceContract as WebServiceContract;
            
            this.browser.Navigate(this.RequestUrl);
        }

        /// <summary>
        /// With a form, it shows progress and sets FormInfo. When that changes the value on a
        /// loaded control, the property callback navigates as well. The explicit Navigate call also
        /// covers the same FormInfo instance, for which no callback runs. With null, only the page
        /// is blanked and CurrentState is left as it was.
        /// </summary>
        public void NavigateTempPreview(FormInfo fi)
        {
            
            try
            {
                if (fi != null)
                {
                    HasProgress = true;
                    FormInfo = fi;
                    
                    Navigate();
                    
                }
                else
                {                    
                    this.browser.Navigate("about:blank");
                }
                   
            }
            catch
            { 
            }

        }

        /// <summary>
        /// The parameter is not read. A drop waiting for its form to be saved takes precedence: the
        /// upload dialog opens instead of suspending. Otherwise "Suspended" is set, which blanks
        /// the browser through the state callback.
        /// </summary>
        private void SuspendX(object p)
        {
            try
            {
                if (this.browser != null)
                {
                    if (pendingUploadContext != null)
                        ShowUploadDialog(pendingUploadContext);
                    else
                        this.CurrentState = "Suspended";
                    
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The host is revealed only if it is not collapsed for size and the control is larger than
        /// minSize in both dimensions; the progress panel is hidden either way.
        /// </summary>
        private void ShowX(object a)
        {
            try
            {
                if (this.browser != null)
                {
                    if (!isTemporaryHidden && this.ActualWidth > minSize && this.ActualHeight > minSize)
                        this.PART_Host.Visibility = Visibility.Visible;

                    this.PART_ProgressPanel.Visibility = Visibility.Hidden;
                    this.HasProgress = false;

                }
            }
            catch
            {
            }
        }

        

        #region ControlEvents

        /// <summary>
        /// The handler removes itself so setup runs once; because Unloaded disposes the browser and
        /// clears Content, a later reload does not rebuild the control.
        /// </summary>
        void ItemBrowserHost_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                this.Loaded -= new RoutedEventHandler(ItemBrowserHost_Loaded);
                this.AllowDrop = true;
                this.PART_FileDropArea.AllowDrop = true;
                this.PreviewDragEnter += ItemBrowserHost_PreviewDragEnter;
                this.PreviewDragLeave += ItemBrowserHost_PreviewDragLeave;
                this.PreviewDragOver += ItemBrowserHost_PreviewDragOver;
                this.PreviewDrop += ItemBrowserHost_PreviewDrop;
                
                browser = new ItemBrowser();
                browser.PreAuthenticate = true;
                browser.Dock = System.Windows.Forms.DockStyle.Fill;
                this.PART_Host.Child = browser;
                this.PART_Host.ClipToBounds = true;
                // Hidden until the first "Navigated" state, so a half-loaded page is never shown.
                this.PART_Host.Visibility = Visibility.Hidden ;
                isLoaded = true;

                browser.Navigating += browser_Navigating;
                browser.Navigated += browser_Navigated;
                browser.DocumentCompletedAndReady += new EventHandler(browser_DocumentCompletedAndReady);
                browser.PopupCancelled += new EventHandler(browser_PopupCancelled);
                browser.StatusTextChanged += browser_StatusTextChanged;

                // Picks up any FormInfo bound before load, since FormInfo changes are ignored
                // while isLoaded is false.
                Navigate();
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High); 
            }
        }

       
        /// <summary>
        /// Tears everything down: drag handlers, its own subscription, browser handlers, the
        /// browser, the host and the control's Content. The control cannot show a page again
        /// afterwards.
        /// </summary>
        void ItemBrowserHost_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    this.PreviewDragEnter -= ItemBrowserHost_PreviewDragEnter;
                    this.PreviewDragLeave -= ItemBrowserHost_PreviewDragLeave;
                    this.PreviewDragOver -= ItemBrowserHost_PreviewDragOver;
                    this.PreviewDrop -= ItemBrowserHost_PreviewDrop;
                }
                catch 
                { 
                
                }

                this.Unloaded -= new RoutedEventHandler(ItemBrowserHost_Unloaded);

                if (browser != null)
                {
                    if (browser != null)
                    {
                        browser.Navigating -= browser_Navigating;
                        browser.Navigated -= browser_Navigated;
                        browser.DocumentCompletedAndReady -= browser_DocumentCompletedAndReady;
                        browser.PopupCancelled -= browser_PopupCancelled;
                        browser.StatusTextChanged -= browser_StatusTextChanged;

                        if (browser.Parent != null)
                            browser.Parent.Controls.Remove(browser);
                        browser.Dispose();
                        browser = null;
                        this.PART_Host.Child = null;
                        this.PART_Host.Dispose();
                        this.Content = null;
                    }
                    
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Threshold of 99 units in each dimension; at or below it the host is collapsed.
        /// </summary>
        double minSize = 99;
        /// <summary>
        /// True while the host is collapsed because the control is too small; the next resize above
        /// minSize reveals it again.
        /// </summary>
        bool isTemporaryHidden;
        /// <summary>
        /// A zero-size change while a page is shown re-attaches the browser to the host. Above
        /// minSize in both dimensions the host takes the new size; otherwise it shrinks to 99x99
        /// and is collapsed. E.g. 300x50 collapses the host and sets isTemporaryHidden, and a later
        /// 300x200 sizes it to 300x200 and makes it visible. The final check repeats the collapse
        /// using the control's actual size.
        /// </summary>
        void ItemBrowserHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (browser != null && this.CurrentState == "Navigated")
                {
                    if (e.NewSize.Width == 0 || e.NewSize.Height == 0)
                    {
                        // change browser
                        this.PART_Host.Child = null;
                        this.PART_Host.Child = browser;
                    }
                }


                if (e.NewSize.Width > minSize && e.NewSize.Height > minSize)
                {
                    this.PART_Host.Width = e.NewSize.Width;
                    this.PART_Host.Height = e.NewSize.Height;

                    if (isTemporaryHidden == true)
                    {
                        isTemporaryHidden = false;
                        if (this.PART_Host.Visibility != Visibility.Visible)
                            this.PART_Host.Visibility = Visibility.Visible;

                    }

                }
                else
                {
                    this.PART_Host.Width = minSize;
                    this.PART_Host.Height = minSize;
                    this.PART_Host.Visibility = Visibility.Collapsed; ;
                    isTemporaryHidden = true;
                }

                if (this.ActualHeight < minSize || this.ActualWidth < minSize)
                {
                    this.PART_Host.Width = minSize;
                    this.PART_Host.Height = minSize;
                    this.PART_Host.Visibility = Visibility.Collapsed; ;
                    isTemporaryHidden = true;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// A WindowsFormsHost draws over WPF content in its area, so the host must be collapsed for
        /// the drop area to be visible.
        /// </summary>
        private void ItemBrowserHost_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (CanHandleFileDrop())
            {
                this.PART_Host.Visibility = Visibility.Collapsed;
                this.PART_FileDropArea.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Restores the host and hides the drop area whether or not the drop area was shown.
        /// </summary>
        private void ItemBrowserHost_PreviewDragLeave(object sender, DragEventArgs e)
        {
            this.PART_Host.Visibility = Visibility.Visible;
            this.PART_FileDropArea.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Forces pages of the service site into dialog mode by making their URL carry "isdlg=1".
        /// Check-in with checkout, URLs outside the service URL (case-insensitive prefix), blank
        /// pages and iframe.aspx pass through unchanged. A URL with a query and no "isdlg=1" is
        /// reloaded with "&amp;isdlg=1" appended, e.g. "EditForm.aspx?ID=5" becomes
        /// "EditForm.aspx?ID=5&amp;isdlg=1". That reload ends with the marker and returns early, so
        /// it is not rewritten again. A URL without "?" is left alone.
        /// </summary>
        void browser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            
            string url = DialogPageUriHelper.ConvertToString(e.Url, true);
            if (url.Contains("checkin.aspx") && url.Contains("checkout=true"))
            {
                return;
            }

            if (!e.Url.ToString().ToLower().StartsWith(this.FormInfo.WebServiceContract.ServiceUrl.ToLower()))
                return;


            // Records the time of the most recent navigation inside the service site.
            navigatingTime = DateTime.Now;
            
            if (e.Url.ToString().Contains("blank"))
                return;

            if (e.Url.ToString().ToLower().Contains("iframe.aspx"))
                return;

            // String Contains is case-sensitive, so the mixed-case marker is handled apart from
            // the lowercase one below.
            if (e.Url.ToString().Contains("IsDlg=1"))
            {
                e.Cancel = true;
                string reqUrl = e.Url.ToString().Replace("IsDlg=1", "isdlg=1");
                if (!reqUrl.EndsWith("isdlg=1"))
                    reqUrl += "&isdlg=1";

                this.browser.Navigate(reqUrl);

            }

            if (e.Url.ToString().Contains("isdlg=1") && e.Url.ToString().EndsWith("isdlg=1"))
                return;


            // A URL that has the marker but not at its end is cancelled and reloaded with
            // "&isdlg=1" appended, e.g. "?isdlg=1&ID=5" becomes "?isdlg=1&ID=5&isdlg=1".
            if (!e.Url.ToString().Contains("isdlg=1"))
            {
                string dialogUrl = e.Url.ToString();
                if (dialogUrl.Contains("?"))
                {
                    if (!dialogUrl.EndsWith("isdlg=1"))
                        dialogUrl += "&isdlg=1";

                    this.browser.Navigate(dialogUrl);
                    return;
                }
            }
            else
            {

                if (e.Url.ToString().Contains("blank"))
                    return;
                string dialogUrl = e.Url.ToString();
                e.Cancel = true;
                this.browser.Navigate(dialogUrl + "&isdlg=1");

            }

        }

        void browser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// Compares the loaded URL with RequestUrl (absolute, unescaped, ignoring case) and ignores
        /// blank and cancelled-navigation pages. For a different URL: a form page is followed and
        /// made the new RequestUrl, a "#//" redirect with "pagetype" sets "Redirecting", and any
        /// other page blanks the browser, shows progress, zeroes the page size and suspends.
        /// </summary>
        private void browser_NavigatedOld(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            if (this.browser.Url == null)
                return;

            string url = this.browser.Url.ToString();

            if (url == "about:blank")
                return;

            if (e.Url.ToString() == "about:blank")
                return;

            if (e.Url.ToString().ToLower().Contains("navcancl.htm"))
                return;



            if (Uri.Compare(new Uri(url), new Uri(RequestUrl), UriComponents.AbsoluteUri, UriFormat.Unescaped, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                if (CanNavigate(url))
                {
                    // Unwraps a start.aspx URL to its direct form, e.g.
                    // ".../_layouts/15/start.aspx#/Lists/Tasks/EditForm.aspx" becomes
                    // ".../Lists/Tasks/EditForm.aspx", which is then loaded after blanking.
                    if (url.Contains("_layouts/15/start.aspx#/"))
                    {
                        browser.Stop();
                        browser.Navigate("about:blank");

                        string newUrl = url.Replace("_layouts/15/start.aspx#/", string.Empty);
                        this.RequestUrl = newUrl;
                        browser.Navigate(newUrl);
                        CurrentState = "Navigating";
                        return;
                    }

                    this.RequestUrl = url;
                    CurrentState = "Navigating";
                }
                else
                {
                    if (IsRediretingUrl(url) == true)
                    {
                        if (url.ToLower().Contains("pagetype"))
                        {
                            CurrentState = "Redirecting";
                            return;
                        }
                    }
                    else
                    {
                        browser.Stop();
                        browser.Navigate("about:blank");
                        HasProgress = true;
                        this.PART_ProgressPanel.Visibility = System.Windows.Visibility.Visible;
                        this.PART_Host.Visibility = Visibility.Hidden;
                        PageWidth = 0;
                        PageHeight = 0;
                        SuspendX(PageHeight);
                    }

                }


                return;

            }

            // A reload of the page already shown moves back to "Navigating", so the next
            // completion re-runs the "Navigated" handling.
            if (CurrentState == "Navigated" && e.Url == this.browser.Url)
                CurrentState = "Navigating";
        }

        /// <summary>
        /// Completion is the only place that sets "Navigated", which reveals the host through
        /// StateChanged.
        /// </summary>
        void browser_DocumentCompletedAndReady(object sender, EventArgs e)
        {
            this.CurrentState = "Navigated";    
        }

        /// <summary>
        /// "Suspended" is set even when blanking fails; if the state was already "Suspended", no
        /// callback runs and OnSuspended is not raised again.
        /// </summary>
        void browser_PopupCancelled(object sender, EventArgs e)
        {
            try
            {
                if (this.browser.IsBusy)
                    this.browser.Navigate("about:blank");
            }
            catch (Exception ex)
            {
            }

            this.CurrentState = "Suspended";
        }

        /// <summary>
        /// Mirrors the browser's status text into the bindable StatusText.
        /// </summary>
        void browser_StatusTextChanged(object sender, EventArgs e)
        {
            StatusText = browser.StatusText;
        }


        #endregion

        #region FileDropArea

        /// <summary>
        /// Hands the context to the ancestor ListWorkspace's list view model as dialog data and
        /// runs its show-dialog command with the upload view. The pending context is cleared only
        /// when a workspace is found, so without one it stays pending. Failures are logged.
        /// </summary>
        private void ShowUploadDialog(IUploadContext uploadContext)
        {
            try
            {
                ListWorkspace wk = this.GetParent<ListWorkspace>();
                if (wk != null)
                {
                    wk.ViewModel.List.DialogData = uploadContext;
                    wk.ViewModel.List.ShowDialogCommand.Execute(ViewNames.UploadDialog);
                    pendingUploadContext = null;
                    
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High);
            }
        }

        /// <summary>
        /// Runs 5 seconds after a drop on a savable form. The message appears only if the control
        /// is still loaded and the pending upload was never handed to the dialog.
        /// </summary>
        private void ShowPendingUploadNotification()
        {
            if(this.IsLoaded && pendingUploadContext != null) 
                MessageBox.Show("Attachments is not uploaded. Please fill-in required fields and click on Save button.");
        }


        private void RaiseOnSuspendedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ItemBrowserHost.OnSuspendedEvent);
            this.RaiseEvent(newEventArgs);
        }


        /// <summary>
        /// A drop is accepted only outside the task pane, for a list that is not a document library
        /// and has attachments enabled. Any failure, such as no ancestor workspace, yields false.
        /// </summary>
        private bool CanHandleFileDrop()
        {
            bool result = false;
            
            try
            {
                if (isInTaskPane)
                    return false;

                ListWorkspace wk = this.GetParent<ListWorkspace>();
                if (wk != null)
                {
                    ISPList spList = wk.ViewModel.List.SPList;
                    if (spList.IsDocumentLibrary == false && spList.EnableAttachments == true)
                        result = true;
                }

            }
            catch 
            {
                result = false;
            }
            
            return result;
        }
        

        /// <summary>
        /// Effects start at None and are then set by the drag-drop service from the list's
        /// navigation model. Marking the event handled keeps the default drag processing from
        /// overriding them. When drops are not accepted, the event is left untouched.
        /// </summary>
        private void ItemBrowserHost_PreviewDragOver(object sender, DragEventArgs e)
        {

            if (CanHandleFileDrop())
            {
                this.PART_Host.Visibility = Visibility.Collapsed;
                this.PART_FileDropArea.Visibility = Visibility.Visible;

                e.Effects = DragDropEffects.None;

                try
                {
                    IListDragDropService dragDropService = ServiceLocator.Current.GetInstance<IListDragDropService>();
                    IListContext listContext = GetListContext();

                    if (dragDropService != null && listContext != null)
                    {
                        e.Effects = dragDropService.DragOver(listContext.SPList.NavigationModel, e.Data as DataObject);

                    }
                }
                catch
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the ancestor workspace's list view model, or null when there is no workspace or
        /// the lookup throws.
        /// </summary>
        private IListContext GetListContext()
        {
            IListContext listContext = null;
            try
            {
                ListWorkspace wk = this.GetParent<ListWorkspace>();
                if (wk != null)
                {
                    listContext = wk.ViewModel.List;
                }
                
            }
            catch
            {
                listContext = null;
            }

            return listContext;
        }



        /// <summary>
        /// Linear search of the selected view's items for the first one whose SPItem Id equals
        /// itemId, ignoring case. Returns null when there is no match or on any failure.
        /// </summary>
        private IItemContext GetItemContext(IListContext listContext, string itemId)
        {
            IItemContext itemContext = null;
            try
            {
                IEnumerable<IItemContext> items =  listContext.SelectedViewContext.GetItems();
                foreach (IItemContext iItem in items)
                {
                    if (iItem.SPItem != null && iItem.SPItem.Id.Equals(itemId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        itemContext = iItem;
                        break;
                    }
                }
            }
            catch
            {
                itemContext = null;
            }

            return itemContext;
        }

        /// <summary>
        /// Reads the SPItem of an upload context stored as the list view model's dialog data.
        /// Another context type or no upload context gives null.
        /// </summary>
        private ISPItem GetSPItemFromDialogData(IListContext listContext)
        {
            ISPItem itemContext = null;
            try
            {
                ListViewModel listVm = listContext as ListViewModel; 
                IUploadContext uploadContext = listVm.DialogData as IUploadContext;
                if (uploadContext != null)
                {
                    itemContext = uploadContext.SPItem;
                }
            }
            catch
            {
                itemContext = null;
            }

            return itemContext;
        }


        #endregion


        /// <summary>
        /// A drop waiting for the form to be saved. It is consumed by SuspendX through
        /// ShowUploadDialog and checked by the delayed notification.
        /// </summary>
        private UploadContext pendingUploadContext;
        DateTime navigatingTime;
        /// <summary>
        /// Builds an upload context from the list, the form's item id and the dropped data. If the
        /// form can be saved, the upload waits in pendingUploadContext while the form is saved, the
        /// host is shown again and a 5-second notification is scheduled. Otherwise the upload
        /// dialog opens at once. Errors are logged.
        /// </summary>
        private void ItemBrowserHost_PreviewDrop(object sender, DragEventArgs e)
        {
            Action save = null;
            try
            {
                IListDragDropService dragDropService = ServiceLocator.Current.GetInstance<IListDragDropService>();
                IListContext listContext = GetListContext();

                if (dragDropService != null && listContext != null)
                {
                    ListWorkspace wk = this.GetParent<ListWorkspace>();
                    if (wk != null)
                    {
                        DataObject dataObject = e.Data as DataObject;
                        UploadContext uploadContext = new UploadContext();

                        uploadContext.SPList = listContext.SPList;
                        uploadContext.SPItemId = FormInfo.ItemId;
                        uploadContext.Data = dragDropService.ConvertDataObject(dataObject);

                        if (this.browser.CanSaveForm())
                        {
                            // prepare upload info
                            if(string.IsNullOrWhiteSpace(uploadContext.SPItemId))
                                uploadContext.GetLastCreatedSPItem = true;

                            pendingUploadContext = uploadContext;

                            this.PART_Host.Visibility = Visibility.Visible;
                            this.PART_FileDropArea.Visibility = Visibility.Collapsed;

                            this.browser.SaveForm();
                            if (save == null)
                                save = new Action(() => 
                                    {
                                        ShowPendingUploadNotification();
                                    });

                            TimedAction.ExecuteWithDelay(save, TimeSpan.FromSeconds(5));
                        }
                        else
                        {
                            ShowUploadDialog(uploadContext);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High);
            }
        }
    }
}
