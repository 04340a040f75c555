/*
 * Tests the task pane service, its stored pane settings and the ribbon service, using in-memory
 * Office objects. Pane settings live in a value named Navigation under the product's registry key,
 * in a TaskPane subkey. The tests that touch it delete that value before and after running, so
 * they start from defaults and leave nothing behind. The ribbon tests build a SafeApplication
 * around an Addin whose constructor never ran, hand the ribbon service a ribbon that records
 * invalidated control ids, and check which ids each Invalidate call sends. The last test checks
 * that explorers opened after start-up join the explorer collection and leave it when disposed.
 */
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;

using DALTETEC.GARSALIX.Infrastructure.Windows.Registry;
using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.Outlook.Core;
using DALTETEC.GARSALIX.Outlook.Ribbon;
using DALTETEC.GARSALIX.Outlook.TaskPane.Service;
using Microsoft.Office.Core;
using Microsoft.Win32;
using OutlookHost;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Outlook
{
    public class TaskPaneAndRibbonTests
    {
        /// <summary>
        /// The key is opened writable and may be missing if nothing was ever stored. The value is
        /// checked first because RegistryKey.DeleteValue with only a name throws when the value
        /// does not exist.
        /// </summary>
        private static void ForgetTaskPaneInfo()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryHelper.ProductKeyPath + @"\TaskPane", true))
            {
                if (key != null && key.GetValue("Navigation") != null)
                {
                    key.DeleteValue("Navigation");
                }
            }
        }

        [Fact]
        public void Task_pane_service_keeps_dock_width_and_visibility_across_sessions()
        {
            ForgetTaskPaneInfo();
            try
            {
                // With no stored settings, the service starts docked right, 280 wide and visible.
                var firstSession = new TaskPaneService(new OfficeTaskPaneFactory());
                Assert.Equal(MsoCTPDockPosition.msoCTPDockPositionRight, firstSession.RecentDockPosition);
                Assert.Equal(280, firstSession.RecentWidth);
                Assert.True(firstSession.RecentVisibility);

                firstSession.RecentDockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;
                firstSession.RecentWidth = 333;
                firstSession.RecentVisibility = false;
                // The first session is disposed before the second is created, so the second can
                // learn the changed values only from what the first stored.
                firstSession.Dispose();

                var factory = new OfficeTaskPaneFactory();
                var nextSession = new TaskPaneService(factory);
                var explorer = new OutlookExplorer(null);
                // The new pane takes the recent dock position and width. Its dock is restricted so
                // it cannot go to the top or bottom, and it belongs to the explorer passed in.
                var pane = nextSession.CreateTaskPane(explorer);

                Assert.False(nextSession.RecentVisibility);
                Assert.Equal(MsoCTPDockPosition.msoCTPDockPositionLeft, pane.DockPosition);
                Assert.Equal(333, pane.Width);
                Assert.Equal(MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal, pane.DockPositionRestrict);
                Assert.Same(explorer, factory.Panes.Single().ParentWindow);
                // The factory records each pane it makes, and Single also proves that exactly one
                // pane was created for the explorer.
                Assert.Equal("DALTETEC.GARSALIX.Infrastructure.Office.TaskPanes.TaskPane", factory.Panes.Single().AxControlId);
            }
            finally
            {
                ForgetTaskPaneInfo();
            }
        }

        [Fact]
        public void Task_pane_info_round_trips_through_its_json_form()
        {
            ForgetTaskPaneInfo();
            try
            {
                // The constructor takes the dock position name, width, height and visibility, in
                // the order the assertions below read them back.
                ExplorerTaskPaneInfo.Save(new ExplorerTaskPaneInfo("Left", 300, 500, false));

                var loaded = ExplorerTaskPaneInfo.Load();

                Assert.Equal("Left", loaded.DockPosition);
                Assert.Equal(300, loaded.Width);
                Assert.Equal(500, loaded.Height);
                Assert.False(loaded.Visibility);
            }
            finally
            {
                ForgetTaskPaneInfo();
            }
        }

        /// <summary>
        /// Picks the ribbon file by major version: 14 gives the 2010 file, 15 the 2013 file, and
        /// any other value, such as 16, the 2016 file. It reads the file from the add-in assembly's
        /// compiled resources, where keys are lower-case paths under assets/resources. Single
        /// throws if the entry is absent.
        /// </summary>
        private static string ShippedRibbonXml(int outlookVersion)
        {
            string fileName = outlookVersion == 14 ? "outlook2010_ribbon.xml" : outlookVersion == 15 ? "outlook2013_ribbon.xml" : "outlook2016_ribbon.xml";
            var assembly = typeof(RibbonService).Assembly;
            using (var resources = assembly.GetManifestResourceStream("DALTETEC.GARSALIX.Outlook.g.resources"))
            using (var reader = new ResourceReader(resources))
            {
                var entry = reader.Cast<System.Collections.DictionaryEntry>().Single(e => (string)e.Key == "assets/resources/" + fileName);
                using (var text = new StreamReader((Stream)entry.Value))
                {
                    return text.ReadToEnd();
                }
            }
        }

        [Theory]
        [InlineData(14)]
        [InlineData(15)]
        [InlineData(16)]
        public void Ribbon_takes_its_control_ids_from_the_shipped_xml(int outlookVersion)
        {
            var outlook = new OutlookApplication(outlookVersion + ".0.0.0");
            var explorer = outlook.OpenExplorers.Open(null);
            // The add-in itself is not started here: its state stays Uninitialized, as before Office loads it.
            var addin = (Addin)FormatterServices.GetUninitializedObject(typeof(Addin));
            // The explorer was opened before this point, so the collection built here must already
            // contain it.
            var application = new SafeApplication(addin, outlook, new OfficeTaskPaneFactory());
            var ribbonService = (RibbonService)application.RibbonService;
            var ribbon = new OfficeRibbon();
            // OnLoad gives the service the ribbon before any Invalidate call, so the calls below
            // reach the recording ribbon.
            ribbonService.OnLoad(ribbon);

            // The control ids come from the shipped XML for this version, so all three versions
            // must yield the same four ids.
            ribbonService.UpdateRibbonXml(ShippedRibbonXml(outlookVersion));
            ribbonService.Invalidate();
            // The recorded ids are copied and then cleared after each call, so each list holds
            // only that call's ids.
            var allIds = ribbon.InvalidatedControls.ToList();
            ribbon.InvalidatedControls.Clear();
            ribbonService.InvalidateNavigationToggleButtons();
            var navigationIds = ribbon.InvalidatedControls.ToList();
            ribbon.InvalidatedControls.Clear();
            ribbonService.InvalidateGroups();
            var groupIds = ribbon.InvalidatedControls.ToList();
            ribbon.InvalidatedControls.Clear();
            // These two calls are not separated by a clear, so the last assertion expects both of
            // their ids, in call order.
            ribbonService.InvalidateOptionsButtons();
            ribbonService.InvalidateContactSupportButtons();

            // A full Invalidate covers the group, the navigation toggle, the options button and
            // the contact-support button, in that order.
            Assert.Equal(new[] { "GARSALIXGroup", "GARSALIXNavigationPaneToggleButton", "GARSALIXOptionsButton", "GARSALIXContactSupportButton" }, allIds);
            Assert.Equal(new[] { "GARSALIXNavigationPaneToggleButton" }, navigationIds);
            Assert.Equal(new[] { "GARSALIXGroup" }, groupIds);
            Assert.Equal(new[] { "GARSALIXOptionsButton", "GARSALIXContactSupportButton" }, ribbon.InvalidatedControls);
            Assert.Same(explorer, application.Explorers.Single().OutlookExplorer);
            // GetExplorerFromContext maps the raw Outlook explorer back to the same wrapper that
            // the collection enumerates.
            Assert.Same(application.Explorers.Single(), application.Explorers.GetExplorerFromContext(explorer));
        }

        [Fact]
        public void Explorers_opened_later_join_the_collection_and_leave_it_when_disposed()
        {
            var outlook = new OutlookApplication();
            var addin = (Addin)FormatterServices.GetUninitializedObject(typeof(Addin));
            var application = new SafeApplication(addin, outlook, new OfficeTaskPaneFactory());

            // This explorer opens after SafeApplication is built, so it can join the collection
            // only through the open notification.
            var explorer = outlook.OpenExplorers.Open(null);
            var safeExplorer = application.Explorers.GetExplorerFromContext(explorer);

            Assert.NotNull(safeExplorer);
            Assert.Same(safeExplorer, application.Explorers.GetActiveExplorer());
            ((System.IDisposable)safeExplorer).Dispose();
            Assert.Empty(application.Explorers);
        }
    }
}
