/*
 * Bridges Outlook's COM add-in calls to the add-in. OnConnection stores the application and
 * connect mode, and CTPFactoryAvailable stores the task-pane factory; whichever of the two runs
 * last lets CreateAddin build the Addin. Ribbon requests may come earlier: GetCustomUI then loads
 * the explorer XML itself and OnLoad keeps the ribbon, and CreateAddin hands both to the
 * RibbonService once it exists. Until then the state callbacks answer false or null and the
 * actions do nothing. OnDisconnection shuts the Addin down and clears it, so later callbacks fall
 * back to those answers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;

using Extensibility;

using Microsoft.Office.Core;

using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Outlook.Ribbon;

namespace DALTETEC.GARSALIX.Outlook
{
    /// <summary>
    /// The COM add-in class Outlook loads: it builds <see cref="Addin" /> once it has Outlook's application and the
    /// task-pane factory, serves the ribbon XML and hands the ribbon's callbacks to the <see cref="RibbonService" />.
    /// Outlook may ask for the ribbon before it hands the factory: the XML and the ribbon are kept for the
    /// <see cref="RibbonService" />, and until then the callbacks answer as it does before it starts.
    /// </summary>
    /// <remarks>Registered under HKCU\Software\Microsoft\Office\Outlook\Addins\DALTETEC.GARSALIX.Outlook.Connect.</remarks>
    [ComVisible(true)]
    [Guid("A3BA9994-8616-4C6D-BF21-F9ED984E9784")]
    [ProgId("DALTETEC.GARSALIX.Outlook.Connect")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region Fields

        /// <summary>
        /// Set by OnConnection; together with the factory it must be present before CreateAddin
        /// builds the Addin.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application outlookApplication;
        private ICTPFactory outlookCustomTaskPaneFactory;
        private AddinConnectMode connectMode;
        /// <summary>
        /// Kept only when GetCustomUI runs before the Addin exists; CreateAddin passes it to the
        /// RibbonService.
        /// </summary>
        private string ribbonXml;
        /// <summary>
        /// Kept only when OnLoad runs before the Addin exists; CreateAddin passes it to the
        /// RibbonService's OnLoad.
        /// </summary>
        private IRibbonUI ribbon;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the add-in, once Outlook handed both its application and the task-pane factory.
        /// </summary>
        public Addin Addin { get; private set; }

        private RibbonService RibbonService
        {
            // Dereferences Addin, so it throws while Addin is null; every caller checks this.Addin
            // first.
            get { return (RibbonService)this.Addin.Application.RibbonService; }
        }

        #endregion

        #region IDTExtensibility2

        /// <see cref="IDTExtensibility2"/>
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            this.outlookApplication = (Microsoft.Office.Interop.Outlook.Application)Application;
            this.connectMode = ToAddinConnectMode(ConnectMode);

            // Stores the dispatcher of the thread Outlook calls OnConnection on, for
            // DispatcherHelper.
            DispatcherHelper.CurrentDispatcher = Dispatcher.CurrentDispatcher;
            CreateWpfApplication();

            // Builds the Addin only if the factory already arrived; otherwise CTPFactoryAvailable
            // builds it.
            this.CreateAddin();
        }

        /// <see cref="IDTExtensibility2"/>
        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            if (this.Addin != null)
            {
                this.Addin.Shutdown(ToAddinDisconnectMode(RemoveMode));
                // Cleared so ribbon callbacks after shutdown take their no-Addin branches instead
                // of calling a shut-down service.
                this.Addin = null;
            }
        }

        /// <see cref="IDTExtensibility2"/>
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <see cref="IDTExtensibility2"/>
        public void OnStartupComplete(ref Array custom)
        {
        }

        /// <see cref="IDTExtensibility2"/>
        public void OnBeginShutdown(ref Array custom)
        {
        }

        #endregion

        #region ICustomTaskPaneConsumer

        /// <see cref="ICustomTaskPaneConsumer"/>
        public void CTPFactoryAvailable(ICTPFactory CTPFactoryInst)
        {
            this.outlookCustomTaskPaneFactory = CTPFactoryInst;
            // Second half of the handshake: builds the Addin if OnConnection already stored the
            // application.
            this.CreateAddin();
        }

        #endregion

        #region IRibbonExtensibility and the ribbon callbacks named in the ribbon XML

        /// <see cref="IRibbonExtensibility"/>
        public string GetCustomUI(string RibbonID)
        {
            if (this.Addin != null)
            {
                // Once the Addin exists, the RibbonService answers for every ribbon ID.
                return this.RibbonService.GetRibbonXml(RibbonID);
            }

            // Before that, only the explorer ribbon gets XML; any other ID gets null.
            if (RibbonID.Equals(RibbonService.ExplorerRibbonId, StringComparison.OrdinalIgnoreCase))
            {
                this.ribbonXml = RibbonService.LoadRibbonXml(new Version(this.outlookApplication.Version).Major);
                return this.ribbonXml;
            }

            return null;
        }

        public void OnLoad(IRibbonUI ribbon)
        {
            if (this.Addin != null)
            {
                this.RibbonService.OnLoad(ribbon);
            }
            else
            {
                // Kept for CreateAddin, which calls the RibbonService's OnLoad with it once the
                // Addin exists.
                this.ribbon = ribbon;
            }
        }

        public bool GetEnabled(IRibbonControl control)
        {
            // Short-circuits to false while there is no Addin, so the RibbonService property is
            // never read then.
            return this.Addin != null && this.RibbonService.GetEnabled(control);
        }

        public bool GetVisible(IRibbonControl control)
        {
            return this.Addin != null && this.RibbonService.GetVisible(control);
        }

        public string GetLabel(IRibbonControl control)
        {
            // No label while there is no Addin.
            return this.Addin != null ? this.RibbonService.GetLabel(control) : null;
        }

        public string GetSupertip(IRibbonControl control)
        {
            return this.Addin != null ? this.RibbonService.GetSupertip(control) : null;
        }

        public bool GetPressed(IRibbonControl control)
        {
            return this.Addin != null && this.RibbonService.GetPressed(control);
        }

        public void OnAction(IRibbonControl control)
        {
            // Clicks before the Addin exists are dropped.
            if (this.Addin != null)
            {
                this.RibbonService.OnAction(control);
            }
        }

        public void OnToggleButtonAction(IRibbonControl control, bool pressed)
        {
            if (this.Addin != null)
            {
                this.RibbonService.OnToggleButtonAction(control, pressed);
            }
        }

        #endregion

        #region Helpers

        private void CreateAddin()
        {
            // All three conditions are needed: an existing Addin is never rebuilt, and a missing
            // application or factory defers the build to the other callback.
            if (this.Addin == null && this.outlookApplication != null && this.outlookCustomTaskPaneFactory != null)
            {
                this.Addin = new Addin(this.connectMode, this.outlookApplication, this.outlookCustomTaskPaneFactory);

                // The ribbon XML and the ribbon Outlook handed before the factory, if it asked first.
                if (this.ribbonXml != null)
                {
                    // The XML is handed over before the ribbon, matching the order Outlook itself
                    // uses: GetCustomUI, then OnLoad.
                    this.RibbonService.UpdateRibbonXml(this.ribbonXml);
                }

                if (this.ribbon != null)
                {
                    this.RibbonService.OnLoad(this.ribbon);
                }
            }
        }

        /// <summary>
        /// Creates the WPF application the add-in's resources and windows live in; it stays until the add-in shuts it down.
        /// </summary>
        private static void CreateWpfApplication()
        {
            if (System.Windows.Application.Current == null)
            {
                // Constructing the application makes it Application.Current; OnExplicitShutdown
                // keeps it alive when its windows close.
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }
        }

        /// <summary>
        /// Any other connect mode, such as ext_cm_AfterStartup, falls to the default and becomes
        /// AfterStartup.
        /// </summary>
        private static AddinConnectMode ToAddinConnectMode(ext_ConnectMode connectMode)
        {
            switch (connectMode)
            {
                case ext_ConnectMode.ext_cm_Startup:
                    return AddinConnectMode.Startup;
                case ext_ConnectMode.ext_cm_External:
                    return AddinConnectMode.External;
                case ext_ConnectMode.ext_cm_CommandLine:
                    return AddinConnectMode.CommandLine;
                case ext_ConnectMode.ext_cm_Solution:
                    return AddinConnectMode.Solution;
                case ext_ConnectMode.ext_cm_UISetup:
                    return AddinConnectMode.UISetup;
                default:
                    return AddinConnectMode.AfterStartup;
            }
        }

        /// <summary>
        /// Any other disconnect mode, such as ext_dm_HostShutdown, falls to the default and becomes
        /// HostShutdown.
        /// </summary>
        private static AddinDisconnectMode ToAddinDisconnectMode(ext_DisconnectMode disconnectMode)
        {
            switch (disconnectMode)
            {
                case ext_DisconnectMode.ext_dm_UserClosed:
                    return AddinDisconnectMode.UserClosed;
                case ext_DisconnectMode.ext_dm_UISetupComplete:
                    return AddinDisconnectMode.UISetupComplete;
                case ext_DisconnectMode.ext_dm_SolutionClosed:
                    return AddinDisconnectMode.SolutionClosed;
                default:
                    return AddinDisconnectMode.HostShutdown;
            }
        }

        #endregion
    }
}
