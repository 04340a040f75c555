/*
 * Drives the Outlook add-in's COM entry class, Connect, through the calls Outlook makes, using the
 * OutlookHost types, and checks the settings pages and theme handling that the composition
 * supplies. Under Mono the WPF steps throw, so the tests record those exceptions and assert on
 * what was set before them. The add-in object is built only once the task-pane factory arrives;
 * ribbon calls made before that are held or answered with defaults. Several tests start the
 * composition through TestComposition and resolve from ServiceLocator.Current, which is shared by
 * the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Resolvers;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Office;
using DALTETEC.GARSALIX.Infrastructure.Themes;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.Outlook.Ribbon;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.ViewModels;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.ViewModels;
using Extensibility;
using Microsoft.Win32;
using OutlookHost;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Outlook
{
    /// <summary>
    /// The add-in's start as Outlook drives it, and the settings pages its composition serves, up to the WPF-only steps.
    /// </summary>
    public class AddinStartTests : IDisposable
    {
        /// <summary>Addin sets its logger as the process's logger: the tests after this one log without it.</summary>
        public void Dispose()
        {
            Logger.SetLoggerProvider(null);
        }

        [Fact]
        public void Outlook_builds_the_addin_through_its_com_class_and_the_ribbon_reaches_the_ribbon_service()
        {
            var outlook = new OutlookApplication("15.0.0.0");
            var explorer = outlook.OpenExplorers.Open(null);
            var connect = new Connect();
            // The IDTExtensibility2 signature passes this array by ref, and an empty one is
            // enough.
            Array custom = new object[0];

            // The dispatcher is set first; the WPF application that follows cannot be created under Mono.
            var noWpf = Record.Exception(() => connect.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom));
            Assert.Contains("PresentationFramework", noWpf.Message);
            Assert.Same(Dispatcher.CurrentDispatcher, DispatcherHelper.CurrentDispatcher);
            // OnConnection alone does not build the add-in.
            Assert.Null(connect.Addin);

            // The task-pane factory's arrival creates the Addin, with the connect mode and
            // application from OnConnection.
            connect.CTPFactoryAvailable(new OfficeTaskPaneFactory());
            var addin = connect.Addin;
            Assert.Equal(AddinConnectMode.Startup, addin.ConnectMode);
            Assert.Same(outlook, addin.Application.OutlookApplication);
            Assert.Same(Dispatcher.CurrentDispatcher, addin.CurrentDispatcher);
            // The explorer opened above is the add-in's only explorer, and it is found again from
            // its context.
            Assert.Same(addin.Application.Explorers.Single(), addin.Application.Explorers.GetExplorerFromContext(explorer));
            Assert.Equal(15, addin.OfficeThemeManager.OfficeVersion.Major);

            // Only the explorer has a ribbon; RibbonService reads its XML by pack URI, which needs WPF.
            Assert.Null(connect.GetCustomUI("Microsoft.Outlook.Mail.Read"));
            var ribbonXmlRead = Record.Exception(() => connect.GetCustomUI("Microsoft.Outlook.Explorer"));
            // The stack trace shows that the ribbon request got as far as RibbonService.
            Assert.Contains("RibbonService.GetRibbonXml", ribbonXmlRead.StackTrace);

            var ribbon = new OfficeRibbon();
            connect.OnLoad(ribbon);
            // The ribbon from OnLoad is handed to the ribbon service.
            Assert.Same(ribbon, ((RibbonService)addin.Application.RibbonService).Ribbon);
            Assert.False(connect.GetEnabled(new OfficeRibbonControl("GARSALIXOptionsButton", explorer)));

            // Disconnection reaches Addin.Shutdown, which shuts the WPF application down.
            var shutdown = Record.Exception(() => connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
            Assert.Contains("PresentationFramework", shutdown.Message);
        }

        [Fact]
        public void Ribbon_asked_for_before_the_task_pane_factory_reaches_the_ribbon_service_once_the_addin_is_built()
        {
            var outlook = new OutlookApplication("16.0.0.0");
            var explorer = outlook.OpenExplorers.Open(null);
            var connect = new Connect();
            Array custom = new object[0];
            // The WPF exception from OnConnection is expected and ignored; the dispatcher is set
            // before it is thrown.
            Record.Exception(() => connect.OnConnection(outlook, ext_ConnectMode.ext_cm_Startup, null, ref custom));

            // Before the factory: the explorer's XML is read by RibbonService's loading code, by pack URI (WPF).
            var ribbonXmlRead = Record.Exception(() => connect.GetCustomUI("Microsoft.Outlook.Explorer"));
            // Here the failure is the WPF load itself, so the message is checked rather than the
            // stack trace.
            Assert.Contains("PresentationFramework", ribbonXmlRead.Message);
            var ribbon = new OfficeRibbon();
            connect.OnLoad(ribbon);
            var control = new OfficeRibbonControl("GARSALIXNavigationPaneToggleButton", explorer);
            // Before the add-in exists, every ribbon query returns false or null, and the action
            // callbacks below return without throwing.
            Assert.False(connect.GetEnabled(control) || connect.GetVisible(control) || connect.GetPressed(control));
            Assert.Null(connect.GetLabel(control) ?? connect.GetSupertip(control));
            connect.OnAction(control);
            connect.OnToggleButtonAction(control, true);
            // None of these calls builds the add-in.
            Assert.Null(connect.Addin);

            connect.CTPFactoryAvailable(new OfficeTaskPaneFactory());
            // The ribbon loaded before the add-in existed is still passed to its ribbon service.
            Assert.Same(ribbon, ((RibbonService)connect.Addin.Application.RibbonService).Ribbon);
            // This call only cleans up; the expected WPF exception is discarded.
            Record.Exception(() => connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
        }

        [Fact]
        public void Addin_folder_gives_the_composition_provider_of_every_part_the_cleaner_included()
        {
            // The folder the add-in assembly was loaded from, with the other part assemblies
            // expected beside it.
            var folder = Path.GetDirectoryName(new Uri(typeof(Addin).Assembly.CodeBase).LocalPath);

            var providers = new ComposableDirectoryProvider(folder).GetComposableAssemblyProviders();

            // Each provider is identified by its class's namespace, sorted ordinally so the
            // comparison does not depend on the order in which files are listed.
            Assert.Equal(
                new[] { "DALTETEC.GARSALIX.Cleaner", "DALTETEC.GARSALIX.Infrastructure", "DALTETEC.GARSALIX.Outlook", "DALTETEC.GARSALIX.SharePoint", "DALTETEC.GARSALIX.SharePointExplorer", "DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions" },
                providers.Select(p => p.GetType().Namespace).OrderBy(n => n, StringComparer.Ordinal));

            // A native DLL beside them is passed over.
            var nativeFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // A file with a DLL name that cannot be loaded as a .NET assembly.
            File.WriteAllBytes(Path.Combine(nativeFolder, "Native.dll"), new byte[] { 0x4D, 0x5A, 0, 0 });
            try
            {
                Assert.Empty(new ComposableDirectoryProvider(nativeFolder).GetComposableAssemblyProviders());
            }
            finally
            {
                // The folder is deleted even when the assertion fails, so it is not left behind.
                Directory.Delete(nativeFolder, true);
            }
        }

        [Fact]
        public void Privacy_page_shows_and_changes_the_cleaner_settings()
        {
            // The Cleaner's provider also registers its window, which Mono cannot load: its section is registered as it does.
            var configurationService = TestComposition.StartConfiguration(typeof(DALTETEC.GARSALIX.Cleaner.ConfigurationProvider), typeof(PrivacyPageViewModel));
            var settings = configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Cleaner.ConfigurationProvider>();
            settings.CleanAtStartup = true;
            settings.CleanOnExit = false;

            // The page reads the Cleaner provider's values set above.
            var page = ServiceLocator.Current.GetInstance<PrivacyPageViewModel>();
            Assert.True(page.CleanTemporaryFilesAtStartup);
            Assert.False(page.CleanTemporaryFilesOnExit);
            page.CleanTemporaryFilesOnExit = true;

            // Setting the page's property writes through to the provider and marks it dirty.
            Assert.True(settings.CleanOnExit);
            Assert.True(settings.IsDirty);
        }

        [Fact]
        public void Info_page_shows_the_product_the_build_names()
        {
            TestComposition.StartConfiguration(typeof(DALTETEC.GARSALIX.Outlook.ConfigurationProvider), typeof(InfoPageViewModel));

            var page = ServiceLocator.Current.GetInstance<InfoPageViewModel>();

            Assert.Equal("GARSALIX", page.ProductName);
            // Only the first three version parts are compared, so a fourth part or a suffix in
            // ProductVersion does not matter.
            Assert.StartsWith(typeof(Addin).Assembly.GetName().Version.ToString(3), page.ProductVersion);
            Assert.Equal("Copyright © DALTETEC", page.ProductCopyright);
        }

        [Fact]
        public void Task_pane_follows_the_office_theme_until_the_user_turns_it_off()
        {
            var configurationService = TestComposition.StartConfiguration(typeof(DALTETEC.GARSALIX.Outlook.ConfigurationProvider));
            // The user's theme choice, set on the infrastructure provider.
            configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider>().Theme = "Teal";
            var themeService = new RecordingThemeService();
            ((ICompositionContainer)ServiceLocator.Current.GetInstance<IServiceLocator>()).RegisterInstance(typeof(IThemeService), themeService);
            // Writes the current user's Office 16 settings, matching the version given to
            // ThemeManager.
            using (var officeSettings = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Common"))
            {
                officeSettings.SetValue("UI Theme", 4, RegistryValueKind.DWord);
                var themeManager = new ThemeManager(new Version(16, 0));

                // The registry value is changed between Suspend and Resume.
                themeManager.Suspend();
                officeSettings.SetValue("UI Theme", 3, RegistryValueKind.DWord);
                themeManager.Resume();
                // Removes the value so later runs start without it.
                officeSettings.DeleteValue("UI Theme");
            }

            // Exactly two loads are expected: Teal, then Minimal.
            Assert.Equal(new[] { "Teal", "Minimal" }, themeService.Loaded);
        }

        /// <summary>
        /// The theme service's choice of theme, recorded: loading a theme's dictionaries needs WPF.
        /// </summary>
        private sealed class RecordingThemeService : IThemeService
        {
            public RecordingThemeService()
            {
                // Theme names come from these file names, since the test expects "Teal" and
                // "Minimal" in Loaded.
                this.Themes = new[] { "Fabric", "Teal", "Minimal", "Black", "Lite" }
                    .Select(name => new Theme(new Uri("Themes/" + name + ".xaml", UriKind.Relative)))
                    .ToList();
                this.Loaded = new List<string>();
            }

            public Theme CurrentTheme { get; set; }

            public List<Theme> Themes { get; private set; }

            public List<string> Loaded { get; private set; }

            public void Run()
            {
            }

            public void LoadTheme(Theme theme)
            {
                // Only the name is recorded, and no theme dictionaries are loaded.
                this.Loaded.Add(theme.Name);
            }
        }
    }
}
