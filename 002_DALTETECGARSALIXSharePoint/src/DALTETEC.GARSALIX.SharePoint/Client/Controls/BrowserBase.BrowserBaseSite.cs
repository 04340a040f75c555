/*
 * Customizes the hosting site of the Internet Explorer control for BrowserBase, which creates it
 * through CreateWebBrowserSiteBase and supplies every setting it reads. It answers the control's
 * IDocHostUIHandler calls for context menus, host flags, accelerator keys and window.external, and
 * its IOleCommandTarget calls for script errors, which it reports through OnScriptError.
 * Credentials are handed out through IAuthenticate, which is offered to the control only via
 * QueryService and GetInterface and only while AskForCredentials is false. Settings are read on
 * each call, so changing AskForCredentials affects later interface queries, not earlier ones.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Controls
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Web;
    using System.Windows.Forms;

    using SHDocVw;

    using IEDocument = System.Runtime.InteropServices.ComTypes.IDataObject;
    using DALTETEC.GARSALIX.SharePoint.Sx;
    using DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser;
    using DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser.Native;
    using DALTETEC.GARSALIX.Infrastructure.Logging;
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

    public partial class BrowserBase : WebBrowser
    {
        /// <summary>
        /// A default AxHost.Host.WebBrowserSite implementation with IDocHostUIHandler, IOleCommandTarget, IAuthenticate, IServiceProvider and ICustomQueryInterface interfaces implementations.
        /// </summary>
        [ComVisibleAttribute(true)]
        [ComDefaultInterface(typeof(IDocHostUIHandler))]
        protected class BrowserBaseSite : WebBrowserSite, IDocHostUIHandler, IOleCommandTarget, DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Urlmon.IAuthenticate, DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser.Native.IServiceProvider, ICustomQueryInterface
        {
            /// <summary>
            /// Returned by the handler methods that leave the behaviour to the browser.
            /// </summary>
            internal const int E_NOTIMPL = unchecked((int)0x80004001);
            /// <summary>
            /// Interface IDs compared in GetInterface and QueryService to decide which COM
            /// interface of this site to hand out.
            /// </summary>
            private static Guid IOleCommandTargetTypeId = new Guid("B722BCCB-4E68-101B-A2BC-00AA00404770");
            private static Guid IDocHostUIHandlerTypeId = new Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A");
            private static Guid IAuthenticateTypeId = new Guid("79eac9d0-baf9-11ce-8c82-00aa004ba90b");
            /// <summary>
            /// Initializes an AxHost.Host.WebBrowserSite instance.
            /// </summary>
            /// <param name="browser">A WebBrowser control.</param>
            [System.Security.SecurityCritical]
            internal BrowserBaseSite(WebBrowser browser)
                : base(browser)
            {
                // The base constructor has already run with this argument by the time these checks
                // execute.
                if (browser == null)
                    throw new ArgumentNullException("browser");

                if (!(browser is BrowserBase))
                    throw new ArgumentOutOfRangeException("browser");

                // Browser stays null until this point, so anything that runs during base
                // construction sees no parent.
                this.Browser = (BrowserBase)browser;
            }
            /// <summary>
            /// Gets the parent BrowserBase object.
            /// </summary>
            public BrowserBase Browser { get; set; }
            #region IDocHostUIHandler
            /// <summary>
            /// Returning S_OK tells the control the host has dealt with the menu, so the browser's
            /// own menu is not shown; S_FALSE lets it appear.
            /// </summary>
            public int ShowContextMenu(int dwID, POINT pt, object pcmdtReserved, object pdispReserved)
            {
                if (this.Browser.IsWebBrowserContextMenuEnabled)//need disable default context menu for managed browser
                    return HRESULT.S_FALSE;
                else
                {
                    if (pt.x == 0 && pt.y == 0)//shift + F10 will use (0,0) as X,Y so move them slightly,
                    {
                        pt.x = -1;
                        pt.y = -1;
                    }
                    return HRESULT.S_OK;
                }
            }

            /// <summary>
            /// Fills the host flags each time the control asks; DPI_AWARE is added only when the
            /// process itself is DPI aware.
            /// </summary>
            public int GetHostInfo(DOCHOSTUIINFO info)
            {
                info.dwDoubleClick = DOCHOSTUIDBLCLK.DEFAULT;
                info.dwFlags = DOCHOSTUIFLAG.DISABLE_HELP_MENU | DOCHOSTUIFLAG.DISABLE_SCRIPT_INACTIVE | DOCHOSTUIFLAG.ENABLE_INPLACE_NAVIGATION | DOCHOSTUIFLAG.IME_ENABLE_RECONVERSION | DOCHOSTUIFLAG.THEME | DOCHOSTUIFLAG.NO3DOUTERBORDER | DOCHOSTUIFLAG.LOCAL_MACHINE_ACCESS_CHECK | DOCHOSTUIFLAG.DISABLE_UNTRUSTEDPROTOCOL | DOCHOSTUIFLAG.ENABLE_REDIRECT_NOTIFICATION;

                //fix for high dpi, enable IE dpi, target UI design
                if (DALTETEC.GARSALIX.Infrastructure.Windows.Interop.User32.Standard.IsProcessDPIAware())
                    info.dwFlags |= DOCHOSTUIFLAG.DPI_AWARE;

                return HRESULT.S_OK;
            }

            /// <summary>
            /// S_FALSE lets the control show its own menus and toolbars.
            /// </summary>
            public int ShowUI(int dwID, IOleInPlaceActiveObject activeObject, IOleCommandTarget commandTarget, IOleInPlaceFrame frame, IOleInPlaceUIWindow doc)
            {
                return HRESULT.S_FALSE; //allow native alternatives
            }

            public int HideUI() { return E_NOTIMPL; }

            public int UpdateUI() { return E_NOTIMPL; }

            public int EnableModeless(bool fEnable) { return E_NOTIMPL; }

            public int OnDocWindowActivate(bool fActivate) { return E_NOTIMPL; }

            public int OnFrameWindowActivate(bool fActivate) { return E_NOTIMPL; }

            public int ResizeBorder(RECT rect, IOleInPlaceUIWindow doc, bool fFrameWindow) { return E_NOTIMPL; }

            /// <summary>
            /// Swallows browser keyboard shortcuts when WebBrowserShortcutsEnabled is false by
            /// reporting them as already handled.
            /// </summary>
            public int TranslateAccelerator(ref MSG msg, ref Guid group, int nCmdID)
            {
                if (!Browser.WebBrowserShortcutsEnabled)
                {
                    // Combines the virtual key with the current modifiers into a Keys-style value;
                    // for example Ctrl+P gives 0x50 | 0x20000 = 0x20050, which matches a Shortcut
                    // member.
                    int keyData = (int)(IntPtr)msg.wParam | (int)ModifierKeys; //identical to Control.ModifierKeys enum
                    Shortcut shortcut = (Shortcut)keyData;
                    // WM_CHAR messages carry characters rather than key codes, so only key
                    // messages whose combined value is a defined Shortcut are suppressed.
                    if (msg.message != WM.CHAR && Enum.IsDefined(typeof(Shortcut), shortcut))
                    {
                        return HRESULT.S_OK;  // handled
                    }
                }

                return HRESULT.S_FALSE;  // not handled
            }

            public int GetOptionKeyPath(out string pbstrKey, uint dw)
            {
                pbstrKey = null;
                return E_NOTIMPL;
            }

            /// <summary>
            /// Hands back no replacement drop target.
            /// </summary>
            public int GetDropTarget(IOleDropTarget pDropTarget, out IOleDropTarget ppDropTarget)
            {
                ppDropTarget = null;
                return HRESULT.S_OK;
            }

            /// <summary>
            /// Script code that uses window.external reaches the parent's ObjectForScripting.
            /// </summary>
            public int GetExternal(out object ppDispatch)
            {
                ppDispatch = this.Browser.ObjectForScripting;
                return HRESULT.S_OK;
            }

            /// <summary>
            /// S_FALSE with a null result leaves the URL untranslated.
            /// </summary>
            public int TranslateUrl(int dwTranslate, string strURLIn, out string pstrURLOut)
            {
                pstrURLOut = null;
                return HRESULT.S_FALSE;
            }

            public int FilterDataObject(IEDocument pDO, out IEDocument ppDORet)
            {
                ppDORet = null;
                return HRESULT.S_FALSE;
            }
            #endregion

            #region IOleCommandTarget
            /// <summary>
            /// Every command group is reported as unknown, so no status is supplied for any
            /// command.
            /// </summary>
            public int QueryStatus(ref Guid pguidCmdGroup, int cCmds, OLECMD prgCmds, IntPtr pCmdText)
            {
                return (int)OLECMDERR.E_UNKNOWNGROUP;
            }

            /// <summary>
            /// Only command ID 40 is acted on, and the command group is not checked, so any group
            /// with that ID takes this path.
            /// </summary>
            public int Exec(ref Guid pguidCmdGroup, int nCmdID, int nCmdexecopt, object[] pvaIn, int pvaOut)
            {
                if (40 == nCmdID)
                {
                    // By default the error counts as handled, suppressing the browser's dialog,
                    // unless ShowScriptErrors is set; OnScriptError may change this.
                    bool handled = !this.Browser.ShowScriptErrors;
                    if (pvaIn != null && pvaIn.Length > 0)
                    {
                        // If building the ScriptError or the override throws, the exception is
                        // dropped and the default from ShowScriptErrors stands.
                        try
                        {
                            ScriptError scriptError = new ScriptError(pvaIn[0]);
                            this.Browser.OnScriptError(scriptError, ref handled);
                        }
                        catch (Exception) { }
                    }

                    if (handled) { return HRESULT.S_OK; }
                }

                // Unhandled script errors and all other commands fall through here, leaving the
                // control to apply its default behaviour.
                return (int)OLECMDERR.E_UNKNOWNGROUP;
            }
            #endregion

            #region IAuthenticate
            /// <summary>
            /// Any exception in the body is logged and swallowed, so the method returns S_OK on
            /// every path.
            /// </summary>
            int DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Urlmon.IAuthenticate.Authenticate(ref IntPtr phwnd, ref string pszUsername, ref string pszPassword)
            {
                try
                {
                    if (Browser.AskForCredentials)
                    {
                        phwnd = new IntPtr(-1);
                        pszUsername = null;
                        pszPassword = null;
                        // This throw is caught by the handler below, logged, and followed by the
                        // S_OK return.
                        Marshal.ThrowExceptionForHR(E_NOTIMPL);
                    }
                    else
                    {
                        string requestUrl = this.Browser.RequestUrl;
                        // Only http and https addresses, compared case-insensitively, receive
                        // stored credentials; any other scheme gets empty strings.
                        if (requestUrl.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) || requestUrl.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var preAuthenticate = this.Browser.PreAuthenticate;
                            var isCredentialsNull = this.Browser.Credentials == null;
                            // Credentials exist only after EnsureAuthenticationData has filled
                            // them during a pre-authenticated Navigate.
                            if (preAuthenticate && !isCredentialsNull)
                            {
                                phwnd = IntPtr.Zero;
                                if (string.IsNullOrWhiteSpace(Browser.Credentials.Domain))
                                {
                                    pszUsername = Browser.Credentials.UserName;
                                }
                                else
                                {
                                    pszUsername = string.Format("{0}\\{1}", Browser.Credentials.Domain, Browser.Credentials.UserName);
                                }
                                pszPassword = Browser.Credentials.Password;
                                phwnd = new IntPtr(0);
                            }
                            else
                            {
                                phwnd = IntPtr.Zero;
                                pszUsername = string.Empty;
                                pszPassword = string.Empty;
                            }
                        }
                        else
                        {
                            phwnd = IntPtr.Zero;
                            pszUsername = string.Empty;
                            pszPassword = string.Empty;
                        }
                    }
                }
                catch (Exception ex) { Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low); }

                return HRESULT.S_OK;
            }
            #endregion
            #region DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser.Native.IServiceProvider
            /// <summary>
            /// Serves the IAuthenticate service from this site only while AskForCredentials is
            /// false; other requests are resolved through GetInterface using riid.
            /// </summary>
            public int QueryService(ref Guid guidService, ref Guid riid, ref IntPtr ppvObject)
            {
                if (guidService == IAuthenticateTypeId)
                {
                    if (!this.Browser.AskForCredentials)
                    {
                        // The service GUID must also match riid for a pointer to be returned.
                        return ComExt.QueryInterface(this, ref riid, ref ppvObject);
                    }
                }
                else
                {
                    // GetInterface overwrites punk, so ppvObject changes only when the interface
                    // is handled.
                    IntPtr punk = ppvObject;
                    var queryResult = GetInterface(ref riid, out punk);
                    if (queryResult == CustomQueryInterfaceResult.Handled)
                    {
                        ppvObject = punk;
                        return HRESULT.S_OK;
                    }
                }

                // E_NOINTERFACE, returned when no interface is supplied, including the
                // IAuthenticate service while AskForCredentials is true.
                return unchecked((int)0x80004002);
            }
            #endregion

            #region System.Runtime.InteropServices.ICustomQueryInterface.GetInterface
            /// <summary>
            /// Called by the runtime for COM QueryInterface on this object and directly by
            /// QueryService; returning NotHandled lets the default interop lookup answer.
            /// </summary>
            public CustomQueryInterfaceResult GetInterface(ref Guid iid, out IntPtr ppv)
            {
                if (iid == typeof(IDocHostUIHandler).GUID)
                {
                    // Ignore mode stops GetComInterfaceForObject from calling back into this
                    // method for the same query.
                    ppv = Marshal.GetComInterfaceForObject(this, typeof(IDocHostUIHandler), System.Runtime.InteropServices.CustomQueryInterfaceMode.Ignore);
                    return CustomQueryInterfaceResult.Handled;
                }
                else if (iid == IOleCommandTargetTypeId)
                {
                    ppv = Marshal.GetComInterfaceForObject(this, typeof(IOleCommandTarget), System.Runtime.InteropServices.CustomQueryInterfaceMode.Ignore);
                    return CustomQueryInterfaceResult.Handled;
                }
                else if (iid == IAuthenticateTypeId && Browser != null && !Browser.AskForCredentials)
                {
                    ppv = Marshal.GetComInterfaceForObject(this, typeof(DALTETEC.GARSALIX.Infrastructure.Windows.Interop.Urlmon.IAuthenticate), System.Runtime.InteropServices.CustomQueryInterfaceMode.Ignore);
                    return CustomQueryInterfaceResult.Handled;
                }

                ppv = IntPtr.Zero;

                return CustomQueryInterfaceResult.NotHandled;
            }
            #endregion
        }
    }
}
