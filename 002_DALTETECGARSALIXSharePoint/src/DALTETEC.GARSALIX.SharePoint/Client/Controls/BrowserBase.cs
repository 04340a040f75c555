namespace DALTETEC.GARSALIX.SharePoint.Client.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Runtime.InteropServices.ComTypes;
    using System.Web;
    using System.Windows.Forms;

    using SHDocVw;

    using IEDocument = System.Runtime.InteropServices.ComTypes.IDataObject;
    using DALTETEC.GARSALIX.SharePoint.Sx;
    using DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser;
    using DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser.Native;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
    using static DALTETEC.GARSALIX.Infrastructure.Windows.Interop.User32;
    using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.OleIdl;
    using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.DocObj;
    using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Mshtmhst;
    using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;
    using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;
    using static DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Urlmon;
    using DALTETEC.GARSALIX.SharePoint.WebServices;
    using DALTETEC.GARSALIX.Infrastructure.Composition;
    using DALTETEC.GARSALIX.SharePoint.WebServices.ServiceLocationManagement;
    using DALTETEC.GARSALIX.SharePoint.Web.Utilities;

    /// <summary>
    /// A class created with a fix for WebBrowser control for .NET Framework 2.0 for VS 2005.
    /// </summary>
    /// <see cref="http://stackoverflow.com/questions/14724939/i-have-the-power-to-handle-event-beforenavigate-is-it-really-i-dont-think-so-a"/>
    public partial class BrowserBase : WebBrowser
    {
        #region constants

        /// <summary>
        /// The URL of the blank page.
        /// </summary>
        public const string BlankPageAddress = "about:blank";

        #endregion

        #region fields

        /// <summary>
        /// The BeforeNavigate2 event handler.
        /// </summary>
        private BrowserBeforeNavigateEventHandler beforeNavigate2;

        #endregion

        #region events

        /// <summary>
        /// A virtual event that is raised before navigate takes place.
        /// </summary>
        /// <see cref="http://stackoverflow.com/questions/7364805/virtual-events-in-net-how-to-do#answer-7365319"/>
        /// <see cref="http://stackoverflow.com/questions/2268086/when-to-use-virtual-in-an-event-declaration#answer-26966029"/>
        public virtual event BrowserBeforeNavigateEventHandler BeforeNavigate2
        {
            // Lock-free add. The swap is retried until no other thread has replaced the field
            // between the read and the CompareExchange. Combining with a null list gives just
            // value.
            add
            {
                BrowserBeforeNavigateEventHandler original;
                BrowserBeforeNavigateEventHandler newDelegate;
                BrowserBeforeNavigateEventHandler prev;
                original = this.beforeNavigate2;
                do
                {
                    prev = original;
                    newDelegate = (BrowserBeforeNavigateEventHandler)Delegate.Combine(prev, value);
                    original = System.Threading.Interlocked.CompareExchange<BrowserBeforeNavigateEventHandler>(ref beforeNavigate2, newDelegate, prev);
                } while (original != prev);
            }
            // Same retry loop as add. Removing a handler that is not present leaves the list
            // unchanged, and removing the last one leaves null.
            remove
            {
                BrowserBeforeNavigateEventHandler original;
                BrowserBeforeNavigateEventHandler newDelegate;
                BrowserBeforeNavigateEventHandler prev;
                original = this.beforeNavigate2;
                do
                {
                    prev = original;
                    newDelegate = (BrowserBeforeNavigateEventHandler)Delegate.Remove(prev, value);
                    original = System.Threading.Interlocked.CompareExchange<BrowserBeforeNavigateEventHandler>(ref beforeNavigate2, newDelegate, prev);
                } while (original != prev);
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new BrowserBase instance.
        /// </summary>
        public BrowserBase()
            : base()
        {
            // InitializeComponent creates the components container that Dispose releases.
            this.InitializeComponent();
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether to set authentication cookies at navigation.
        /// </summary>
        public bool PreAuthenticate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whther credentials will be asked or not asked at navigation.
        /// </summary>
        public bool AskForCredentials { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whther current Windows account should be used automatically or not at navigation.
        /// </summary>
        public bool UseDefaultCredentials { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whther script errors will be shown or not.
        /// </summary>
        public bool ShowScriptErrors { get; set; }

        /// <summary>
        /// Gets or sets the current web service contract being used for authentication.
        /// </summary>
        public WebServiceContract WebServiceContract { get; set; }

        /// <summary>
        /// Gets the current SHDocVw.InternetExplorer ActiveX control instance.
        /// </summary>
        private InternetExplorer InternetExplorer { get; set; }

        /// <summary>
        /// Gets the last requested URL.
        /// </summary>
        private string RequestUrl { get; set; }

        /// <summary>
        /// Gets the current credentials for authentication.
        /// </summary>
        private NetworkCredential Credentials { get; set; }

        /// <summary>
        /// Gets the current cookie container for authentication.
        /// </summary>
        private CookieContainer CookieContainer { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Navigate to the given URL.
        /// </summary>
        /// <param name="urlString">The URL of WebPage to navigate.</param>
        public new void Navigate(string urlString)
        {
            // Every Navigate overload goes through PreAuthenticateCore so RequestUrl is recorded
            // before navigating. Authenticate reads it later to decide which credentials to give.
            this.PreAuthenticateCore(urlString, () => base.Navigate(urlString, false));
        }

        /// <summary>
        /// Navigate to the given URL.
        /// </summary>
        /// <param name="url">The URL of WebPage to navigate as Uri type.</param>
        public new void Navigate(Uri url)
        {
            // A null url throws here, before RequestUrl is recorded or anything is navigated.
            this.PreAuthenticateCore(url.ToString(), () => base.Navigate(url, false));
        }

        /// <summary>
        /// Navigate to the given URL. The NewWindow parameter specifies whether the document should be loaded in a new window.
        /// </summary>
        /// <param name="urlString">The URL of WebPage to navigate.</param>
        /// <param name="newWindow">Indicates whether the new document will be loaded in the current WebBrowser control or in a new window.</param>
        public new void Navigate(string urlString, bool newWindow)
        {
            this.PreAuthenticateCore(urlString, () => base.Navigate(urlString, newWindow));
        }

        /// <summary>
        /// Navigate to the given URL. If a target frame is specified, the document is loaded in it.
        /// </summary>
        /// <param name="urlString">The URL of WebPage to navigate.</param>
        /// <param name="targetFrameName">The name of Target frame.</param>
        public new void Navigate(string urlString, string targetFrameName)
        {
            this.PreAuthenticateCore(urlString, () => base.Navigate(urlString, targetFrameName));
        }

        /// <summary>
        /// Navigate to the given URL. The NewWindow parameter specifies whether the document should be loaded in a new window.
        /// </summary>
        /// <param name="url">The URL of WebPage to navigate as Uri type.</param>
        /// <param name="newWindow">Indicates whether the new document will be loaded in the current WebBrowser control or in a new window.</param>
        public new void Navigate(Uri url, bool newWindow)
        {
            this.PreAuthenticateCore(url.ToString(), () => base.Navigate(url, newWindow));
        }

        /// <summary>
        /// Navigate to the given URL. If a target frame is specified, the document is loaded in it.
        /// </summary>
        /// <param name="url">The URL of WebPage to navigate as Uri type.</param>
        /// <param name="targetFrameName">The name of Target frame.</param>
        public new void Navigate(Uri url, string targetFrameName)
        {
            this.PreAuthenticateCore(url.ToString(), () => base.Navigate(url, targetFrameName));
        }

        /// <summary>
        /// Navigate to the given URL. If a target frame is specified, the document is loaded in it.
        /// </summary>
        /// <param name="urlString">The URL of WebPage to navigate.</param>
        /// <param name="targetFrameName">The name of Target frame.</param>
        /// <param name="postData">Posts data to an Internet resource. The data can be a string, an array of bytes, or a UTF-16 encoded string containing Unicode characters.</param>
        /// <param name="additionalHeaders">Name/Value pairs of HTTP headers to be sent to the server this URL is navigated to.</param>
        public new void Navigate(string urlString, string targetFrameName, byte[] postData, string additionalHeaders)
        {
            this.PreAuthenticateCore(urlString, () => base.Navigate(urlString, targetFrameName, postData, additionalHeaders));
        }

        /// <summary>
        /// Navigate to the given URL. If a target frame is specified, the document is loaded in it.
        /// </summary>
        /// <param name="url">The URL of WebPage to navigate as Uri type.</param>
        /// <param name="targetFrameName">The name of Target frame.</param>
        /// <param name="postData">Posts data to an Internet resource. The data can be a string, an array of bytes, or a UTF-16 encoded string containing Unicode characters.</param>
        /// <param name="additionalHeaders">Name/Value pairs of HTTP headers to be sent to the server this URL is navigated to.</param>
        public new void Navigate(Uri url, string targetFrameName, byte[] postData, string additionalHeaders)
        {
            this.PreAuthenticateCore(url.ToString(), () => base.Navigate(url, targetFrameName, postData, additionalHeaders));
        }

        /// <summary>
        /// A virtual event handler for the DocumentCompleted event.
        /// </summary>
        protected virtual void OnDocumentCompletedAndReady()
        {
        }

        /// <summary>
        /// Creates an instance of WebBrowserSiteBase class.
        /// </summary>
        /// <returns>A new instance of WebBrowserSiteBase class.</returns>
        protected override WebBrowserSiteBase CreateWebBrowserSiteBase()
        {
            // WebBrowser calls this to get its COM site, which is how the site interfaces get
            // attached to this control.
            return new BrowserBaseSite(this);
        }

        /// <summary>
        /// Raises the DocumentCompleted event.
        /// </summary>
        /// <param name="e">A WebBrowserDocumentCompletedEventArgs that contains the event data.</param>
        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // DocumentCompleted is raised once per frame. This check keeps only the completion
                // of the top-level document, once it is fully loaded and is not about:blank.
                if ((this.ReadyState == WebBrowserReadyState.Complete) && !e.Url.ToString().Equals(BlankPageAddress, StringComparison.OrdinalIgnoreCase) && e.Url == this.Url)
                {
                    OnDocumentCompletedAndReady();
                }
            }
            catch (Exception e1) { Logger.Current.Log(e1.ToString(), Category.Exception, Priority.Low); }

            // Called even after a failure above, so DocumentCompleted subscribers always get the
            // event.
            base.OnDocumentCompleted(e);
        }

        /// <summary>
        /// Raises the NewWindow event.
        /// </summary>
        /// <param name="e">A System.ComponentModel.CancelEventArgs that contains the event data.</param>
        protected override void OnNewWindow(CancelEventArgs e)
        {
            // Set before the base call, so NewWindow subscribers see the window as cancelled and
            // must clear Cancel to allow it.
            e.Cancel = true;
            base.OnNewWindow(e);
        }

        /// <summary>
        /// A virtual event that is raised before an error dialog is shown.
        /// </summary>
        /// <param name="scriptError"></param>
        /// <param name="handled"></param>
        protected virtual void OnScriptError(ScriptError scriptError, ref bool handled)
        {
        }

        /// <summary>
        /// Records the URL, then, only for http(s) URLs with pre-authentication on and a contract
        /// set, loads credentials and writes cookies before navigating. continueAction runs exactly
        /// once on every path.
        /// </summary>
        private void PreAuthenticateCore(string url, Action continueAction)
        {
            this.RequestUrl = url;

            if (!this.PreAuthenticate)
            {
                continueAction();
                return;
            }

            if (string.IsNullOrWhiteSpace(url))
            {
                continueAction();
                return;
            }

            // The "http" prefix also matches "https".
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                continueAction();
                return;
            }

            if (this.WebServiceContract == null)
            {
                continueAction();
                return;
            }

            // This must come before SetAuthenticationCookies, which reads the CookieContainer
            // filled here. If it fails, the old values or nulls stay in place, and the cookie step
            // logs its own failure.
            EnsureAuthenticationData();
            SetAuthenticationCookies();
            // Runs after the cookies are written, so the first request already carries them.
            continueAction();
        }

        private void EnsureAuthenticationData()
        {
            try
            {
                IWebServiceLocator webServiceLocator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();
                // The cast throws if a different IWebServiceLocator is registered. The exception
                // is caught and logged, and navigation still goes ahead.
                var authenticationToken = (((WebServiceLocator)webServiceLocator).authenticationManager.GetAuthenticationToken(this.WebServiceContract, new System.Threading.CancellationTokenSource().Token, true));
                this.Credentials = authenticationToken.Credentials;
                this.CookieContainer = authenticationToken.Cookies;
            }
            catch (Exception e) { Logger.Current.Log(e.ToString(), Category.Exception, Priority.Low); }
        }

        /// <summary>
        /// Copies the contract's cookies into the cookie store WebBrowser uses, under the same
        /// service URL they were read for.
        /// </summary>
        private void SetAuthenticationCookies()
        {
            try
            {
                string completeServiceUrl = this.WebServiceContract.ServiceUrl;
                var cookieCollection = this.CookieContainer.GetCookies(new Uri(this.WebServiceContract.ServiceUrl));
                foreach (Cookie cookie in cookieCollection)
                {
                    // Each cookie has its own try block, so one cookie that fails to write does
                    // not stop the rest.
                    try
                    {
                        // HttpOnly cookies go through InternetSetCookieEx with a flag. All other
                        // cookies go through plain InternetSetCookie.
                        if (cookie.HttpOnly)
                        {
                            CookieWriter.InternetSetCookieEx(completeServiceUrl, null, cookie.ToString(), 0x2000u, 0);
                        }
                        else
                        {
                            Wininet.InternetSetCookie(completeServiceUrl, null, cookie.ToString());
                        }
                    }
                    catch (Exception e) { Logger.Current.Log(e.ToString(), Category.Exception, Priority.Low); }
                }
            }
            catch (Exception e) { Logger.Current.Log(e.ToString(), Category.Exception, Priority.Low); }
        }

        /// <summary>
        /// An event handler for BeforeNavigate2 event to be hooked to the ActiveX control.
        /// </summary>
        /// <remarks>
        /// Use following code to raise the event.
        /// BrowserBeforeNavigateEventHandler handler = this.beforeNavigate2;
        /// if (handler != null)
        /// {
        ///     handler(this, parentObject, pDisp, ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref Cancel);
        /// }
        /// </remarks>
        private void InternetExplorer_BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            try
            {
                // Stays null unless pDisp is an InternetExplorer, in which case it takes that
                // object's Parent.
                object parentObject = null;

                InternetExplorer pDispInternetExplorer = pDisp as InternetExplorer;
                if (pDispInternetExplorer != null)
                    parentObject = pDispInternetExplorer.Parent;

                // Copied to a local so a concurrent remove cannot null the field between the check
                // and the call.
                BrowserBeforeNavigateEventHandler handler = this.beforeNavigate2;
                if (handler != null)
                {
                    // Cancel is passed by ref, so subscribers can stop the navigation.
                    handler(this, parentObject, pDisp, ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref Cancel);
                }
            }
            catch (Exception ex) { Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low); }
        }

        /// <summary>
        /// An event handler for NewWindow3 event to be hooked to the ActiveX control.
        /// </summary>
        private void InternetExplorer_NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            // Every new window is cancelled. Only absolute http or https URLs are handed to the
            // shell to open, and all other URLs are dropped.
            try
            {
                // Set first, so the window stays blocked even if the code below throws.
                Cancel = true;
                Uri newWindowUri;
                if (Uri.TryCreate(bstrUrl, UriKind.Absolute, out newWindowUri)
                    && (newWindowUri.Scheme == Uri.UriSchemeHttp || newWindowUri.Scheme == Uri.UriSchemeHttps))
                {
                    // With the shell, an http(s) URL opens in the system's default browser,
                    // outside this control.
                    System.Diagnostics.Process.Start(newWindowUri.AbsoluteUri);
                }
            }
            catch (Exception e) { Logger.Current.Log(e.ToString(), Category.Exception, Priority.Low); }
        }

        private bool IsDocumentLoaded()
        {
            return this.Document != null;
        }
        #endregion
    }
}
