// Example host for the add-in: plays Outlook with the in-memory Outlook of stubs/OutlookHost (see the README).
using System;
using System.Threading;
using System.Windows.Threading;

using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.Outlook.Ribbon;
using Extensibility;
using OutlookHost;

namespace OutlookExample
{
    /// <summary>
    /// Does Outlook's part and no more: creates the in-memory Outlook, calls the add-in's COM class in the order Outlook
    /// calls it (connect, task-pane factory, ribbon XML, start-up complete, a ribbon button, disconnect) and prints what
    /// the add-in did. A step that fails is printed and the next one is made, so that the example goes as far as it can.
    /// With <c>--ribbon-first</c> Outlook asks for the ribbon (XML, onLoad, callbacks) before it hands the factory.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var ribbonFirst = args.Length > 0 && args[0] == "--ribbon-first";
            var outlook = new OutlookApplication("16.0.0.0");
            var inbox = outlook.Namespace.AddStore("Mailbox - ann@example.com").AddFolder("Inbox");
            var explorer = outlook.OpenExplorers.Open(inbox);
            // Office creates the task pane's ActiveX control from its ProgId, the control's class name.
            var taskPaneFactory = new OfficeTaskPaneFactory(progId => Activator.CreateInstance("DALTETEC.GARSALIX.Infrastructure", progId).Unwrap());
            var ribbon = new OfficeRibbon();
            var navigationPaneButton = new OfficeRibbonControl("GARSALIXNavigationPaneToggleButton", explorer);
            var connect = new Connect();
            Array custom = new object[0];

            Step("Outlook -> OnConnection(Startup)", () => connect.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom));
            Action handFactory = delegate
            {
                Step("Outlook -> CTPFactoryAvailable", () => connect.CTPFactoryAvailable(taskPaneFactory));
                Console.WriteLine("  add-in: {0}", connect.Addin == null ? "not built" : "built, " + connect.Addin.CurrentState);
            };
            if (!ribbonFirst)
            {
                handFactory();
            }

            Step("Outlook -> GetCustomUI(Microsoft.Outlook.Explorer)", () => Console.WriteLine(connect.GetCustomUI("Microsoft.Outlook.Explorer")));
            Step("Outlook -> OnLoad(ribbon)", () => connect.OnLoad(ribbon));
            if (ribbonFirst)
            {
                Step("Outlook -> GetEnabled, GetVisible, GetLabel, GetPressed (navigation pane button)", () => Console.WriteLine(
                    "  enabled: {0}, visible: {1}, label: {2}, pressed: {3}", connect.GetEnabled(navigationPaneButton),
                    connect.GetVisible(navigationPaneButton), connect.GetLabel(navigationPaneButton) ?? "none", connect.GetPressed(navigationPaneButton)));
                handFactory();
                Step("the ribbon handed before the factory", () => Console.WriteLine("  reached the ribbon service: {0}", ((RibbonService)connect.Addin.Application.RibbonService).Ribbon == ribbon));
            }

            Step("Outlook -> OnAddInsUpdate", () => connect.OnAddInsUpdate(ref custom));
            Step("Outlook -> OnStartupComplete", () => connect.OnStartupComplete(ref custom));
            Step("Outlook's message loop, until the add-in is loaded", () => RunMessageLoop(connect, TimeSpan.FromSeconds(15)));
            if (connect.Addin != null)
            {
                Console.WriteLine("  add-in state: {0}", connect.Addin.CurrentState);
            }

            Console.WriteLine("  ribbon controls invalidated: {0}", string.Join(", ", ribbon.InvalidatedControls));
            Step("the add-in's settings, with the Cleaner's section", delegate
            {
                var cleanerSettings = connect.Addin.ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Cleaner.ConfigurationProvider>();
                Console.WriteLine("  clean at start-up: {0}, on exit: {1}", cleanerSettings.CleanAtStartup, cleanerSettings.CleanOnExit);
            });
            Step("Outlook -> GetLabel(navigation pane button)", () => Console.WriteLine("  label: {0}", connect.GetLabel(navigationPaneButton)));
            Step("Outlook -> OnToggleButtonAction(navigation pane button, pressed)", () => connect.OnToggleButtonAction(navigationPaneButton, true));
            foreach (var pane in taskPaneFactory.Panes)
            {
                Console.WriteLine("  task pane \"{0}\" ({1}): visible {2}, {3}, width {4}, content {5}", pane.Title, pane.AxControlId, pane.Visible, pane.DockPosition, pane.Width, pane.ContentControl);
            }

            Step("Outlook -> GetPressed(navigation pane button)", () => Console.WriteLine("  pressed: {0}", connect.GetPressed(navigationPaneButton)));
            Step("Outlook -> OnBeginShutdown", () => connect.OnBeginShutdown(ref custom));
            Step("Outlook -> OnDisconnection(HostShutdown)", () => connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
        }

        private static void Step(string name, Action step)
        {
            Console.WriteLine(name);
            try
            {
                step();
            }
            catch (Exception error)
            {
                Console.WriteLine("  failed: {0}: {1}", error.GetType().Name, error.Message);
            }
        }

        /// <summary>
        /// Pumps this thread's dispatcher, as Outlook's UI thread does, until the add-in is loaded or the time is up.
        /// </summary>
        private static void RunMessageLoop(Connect connect, TimeSpan timeout)
        {
            var deadline = DateTime.Now + timeout;
            while (connect.Addin != null && connect.Addin.CurrentState != AddinState.Loaded && DateTime.Now < deadline)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(100);
            }
        }
    }
}
