namespace DALTETEC.GARSALIX.SharePoint.Web.Security.Authentication.Providers.Claims.Controls
{
    using System;
    using System.Net;
    using System.Windows.Forms;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
    using DALTETEC.GARSALIX.SharePoint.Web.Utilities;

    /// <summary>
    /// The claims login window: shows the identity provider's login page in a <see cref="ClaimsBrowserControl"/>
    /// and, once the browser is sent back to the return URL, takes the authentication cookies of the site
    /// (FedAuth, SPOIDCRL) from the browser and closes.
    /// </summary>
    internal class LoginWindow : ClaimsBrowserWindow
    {
        #region Fields

        private readonly ClaimsAuthenticationInfo claimsAuthenticationInfo;
        private readonly IWebServiceContract webServiceContract;
        private readonly ClaimsBrowserControl browser;
        private volatile bool isClosed;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new login window for the login and return URLs of <paramref name="claimsAuthenticationInfo"/>.
        /// </summary>
        public LoginWindow(ClaimsAuthenticationInfo claimsAuthenticationInfo, IWebServiceContract webServiceContract)
        {
            if (claimsAuthenticationInfo == null)
            {
                throw new ArgumentNullException("claimsAuthenticationInfo");
            }
            if (webServiceContract == null)
            {
                throw new ArgumentNullException("webServiceContract");
            }

            this.claimsAuthenticationInfo = claimsAuthenticationInfo;
            this.webServiceContract = webServiceContract;

            this.browser = new ClaimsBrowserControl();
            this.browser.Navigated += this.Browser_Navigated;
            this.PART_BrowserHost.Child = this.browser;

            this.Loaded += (sender, e) => this.browser.Navigate(this.claimsAuthenticationInfo.LoginUrl);
            this.Closed += this.LoginWindow_Closed;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the window has been closed, by the user or after the login.
        /// </summary>
        public bool IsClosed
        {
            get { return this.isClosed; }
        }

        /// <summary>
        /// Gets the authentication cookies of the site; null until the login has succeeded.
        /// </summary>
        public CookieContainer CookieContainer { get; private set; }

        #endregion

        #region Event Handlers

        private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            try
            {
                this.PART_BrowsertStatus.Text = e.Url.ToString();

                if (this.IsReturnUrl(e.Url))
                {
                    CookieContainer cookieContainer = CookieHelper.GetAuthenticationCookieContainer(this.webServiceContract.ServiceUrl);
                    if (cookieContainer != null)
                    {
                        this.CookieContainer = cookieContainer;
                        this.Close();
                    }
                }
            }
            catch (Exception ex) { Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low); }
        }

        private void LoginWindow_Closed(object sender, EventArgs e)
        {
            this.browser.Navigated -= this.Browser_Navigated;
            this.PART_BrowserHost.Child = null;
            this.browser.Dispose();
            this.isClosed = true;
        }

        #endregion

        #region Helpers

        private bool IsReturnUrl(Uri url)
        {
            Uri returnUri;
            if (!Uri.TryCreate(new Uri(this.webServiceContract.ServiceUrl), this.claimsAuthenticationInfo.ReturnUrl, out returnUri))
            {
                return false;
            }

            return Uri.Compare(url, returnUri, UriComponents.SchemeAndServer | UriComponents.Path, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        #endregion
    }
}
