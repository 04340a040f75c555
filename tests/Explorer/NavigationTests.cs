/*
 * Drives the explorer's navigation view model end to end against a SharePoint test server that is
 * built from an XML seed. Compose registers the explorer's services on top of the SharePoint
 * container and puts a recorder in place of the list workspace. Each test then adds groups and
 * links through the dialogs' view models, expands nodes by pumping the test thread's dispatcher,
 * and checks what was opened, saved or shown. Every test calls Compose before it resolves anything
 * through ServiceLocator.Current, and Compose deletes the saved navigation file, so each test
 * starts from an empty tree. A dialog always runs in this order: its command sets DialogName, its
 * view model is resolved and loaded with the navigation, and its save command clears DialogName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Serialization;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.Client.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Services;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;
using DALTETEC.GARSALIX.Tests.SharePoint;
using Xunit;
using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;

namespace DALTETEC.GARSALIX.Tests.Explorer
{
    /// <summary>
    /// The task pane's navigation jobs through NavigationViewModel and the view models of its dialogs, as NavigationView binds
    /// them: a dialog is shown by its command (DialogName), its view model is resolved and loaded with the navigation as the
    /// view's dialog host does, and the tree's nodes are expanded as the tree's toggle binds IsExpanded; against the
    /// SharePoint stand-in. The explorer's CompositionProvider registers WPF views, so the services and view models it
    /// registers are composed here as it composes them; the list workspace is a window, so its service is a recorder.
    /// </summary>
    public class NavigationTests
    {
        /// <summary>
        /// Team-site seed: one web with a library and a task list. The library holds two top-level
        /// folders, one of which contains a subfolder and a file. The first test expects exactly
        /// Plans and Reports, in that order, under the library, so renaming or reordering these
        /// folders breaks that assertion.
        /// </summary>
        private const string SiteSeed =
            "<Site Title=\"Contoso\">" +
            "  <Web Url=\"/\" Title=\"Contoso\" Template=\"STS#0\">" +
            "    <List Title=\"Documents\" Url=\"Shared Documents\" Template=\"101\">" +
            "      <View DisplayName=\"All Documents\" Url=\"/Shared Documents/Forms/AllItems.aspx\" DefaultView=\"TRUE\"><ViewFields><FieldRef Name=\"LinkFilename\" /></ViewFields></View>" +
            "      <Folder Name=\"Plans\"><Folder Name=\"Archive\" /><File Name=\"Budget.xlsx\" Content=\"figures\" /></Folder>" +
            "      <Folder Name=\"Reports\" />" +
            "    </List>" +
            "    <List Title=\"Tasks\" Url=\"Lists/Tasks\" Template=\"100\">" +
            "      <View DisplayName=\"All Tasks\" Url=\"/Lists/Tasks/AllItems.aspx\" DefaultView=\"TRUE\"><ViewFields><FieldRef Name=\"LinkTitle\" /></ViewFields></View>" +
            "      <Item Title=\"Order paper\" />" +
            "    </List>" +
            "  </Web>" +
            "</Site>";

        /// <summary>
        /// Personal-site seed: the root web has one subweb, and a Followed entry points at that
        /// subweb's URL. The personal-site test expects that subweb to appear as a Web node under
        /// Followed, with the URL server.Url + "/projects".
        /// </summary>
        private const string PersonalSiteSeed =
            "<Site Title=\"Alice Smith\">" +
            "  <Followed Url=\"/projects\" Name=\"Projects\" />" +
            "  <Web Url=\"/\" Title=\"Alice Smith\" Template=\"SPSPERS#0\">" +
            "    <Web Url=\"/projects\" Title=\"Projects\" Template=\"STS#0\" />" +
            "  </Web>" +
            "</Site>";

        /// <summary>
        /// Records the lists the navigation asks to open (the real service shows the ListWorkspace window).
        /// </summary>
        private sealed class WorkspaceRecorder : IListWorkspaceService
        {
            /// <summary>
            /// The elements the navigation asked to open, kept in call order. The tests compare the
            /// whole sequence or use Single, so one extra OpenWorkspace call makes them fail.
            /// </summary>
            public readonly List<ISPNavigationElement> Opened = new List<ISPNavigationElement>();

            /// <summary>
            /// Only the element is kept; the source element and the window flag are dropped.
            /// Opening in a new window is therefore recorded the same way as a plain open.
            /// </summary>
            public void OpenWorkspace(ISPNavigationElement spNavigation, object sourceFrameworkElement, bool openInWindow)
            {
                this.Opened.Add(spNavigation);
            }

            /// <summary>
            /// Nothing is recorded for upload requests.
            /// </summary>
            public void OpenWorkspaceAndUploadData(ISPNavigationElement spNavigation, object sourceFrameworkElement, object dataObject)
            {
            }

            /// <summary>
            /// Because the recorder never closes a workspace, it reports active workspaces as soon
            /// as anything has been opened.
            /// </summary>
            public bool HadActiveWorkspaces()
            {
                return this.Opened.Count > 0;
            }
        }

        private static WorkspaceRecorder Compose()
        {
            // Starts from the container that already holds the SharePoint client services; the
            // explorer's own registrations are added on top of it.
            var container = TestComposition.ComposeSharePoint();
            container.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);
            // A singleton, so the navigation view models and the dialogs all share one tree, and
            // the instance that MarkLoaded changes below is the same one they use.
            container.RegisterType(typeof(INavigationCacheService), typeof(NavigationCacheService), CreationPolicy.Singleton);
            container.RegisterType(typeof(INavigationChangeNotificationService), typeof(NavigationChangeNotificationService), CreationPolicy.Singleton);
            container.RegisterType(typeof(NavigationViewModel));
            container.RegisterType(typeof(NewGroupViewModel));
            container.RegisterType(typeof(NewLinkViewModel));
            container.RegisterType(typeof(MoveToViewModel));
            container.RegisterType(typeof(RenameLinkFlyoutViewModel));
            var explorer = typeof(IListWorkspaceService).Assembly;
            // These two implementations, and the field-provider interface, are looked up by full
            // name in the explorer assembly. If any of them is renamed or moved, Assembly.GetType
            // returns null here.
            container.RegisterType(typeof(IListFeatureService), explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.Services.ListFeatureService"), CreationPolicy.Singleton);
            container.RegisterType(explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.IListFieldProviderService"), explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.Services.ListFieldProviderService"), CreationPolicy.Singleton);
            var workspaces = new WorkspaceRecorder();
            // Registered as an instance, so the recorder returned to the test is the same object
            // the navigation calls.
            container.RegisterInstance(typeof(IListWorkspaceService), workspaces);

            var configurationService = container.GetInstance<IConfigurationService>();
            // Run comes before ConfigurationPath is read. File.Delete does nothing when no saved
            // tree exists, and otherwise removes one left by an earlier run or test.
            configurationService.Run();
            File.Delete(Path.Combine(configurationService.ConfigurationPath, "DALTETEC.GARSALIX.Navigation.xml"));

            // AppContext's start action loads the saved tree behind the licence (INavigationCacheService.LoadCommand), which
            // allows saving; that load names WPF's Application, which Mono lacks: the tests start as after loading no file.
            MarkLoaded(container.GetInstance<INavigationCacheService>());
            return workspaces;
        }

        private static void MarkLoaded(INavigationCacheService cache)
        {
            // SetValue takes the cache as an object. The resolved cache must be a
            // NavigationCacheService, or reflection throws.
            typeof(NavigationCacheService).GetProperty("IsLoaded").SetValue(cache, true);
        }

        /// <summary>
        /// Runs the dispatcher of the test's thread (the navigation hands its results to it) until the condition holds.
        /// </summary>
        private static void RunDispatcherUntil(Func<bool> condition)
        {
            // A nested frame keeps processing dispatcher work, including the results the
            // navigation posts, until frame.Continue turns false.
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            var deadline = DateTime.Now.AddSeconds(30);
            // The condition is checked only on ticks, so every wait lasts at least 50 ms. For
            // example, a condition that becomes true at 120 ms is seen false at 50 and 100 ms and
            // true at 150 ms, when the frame ends.
            timer.Tick += (s, e) => frame.Continue = !condition() && DateTime.Now < deadline;
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
            // If the 30-second deadline runs out, this assert turns the timeout into a test
            // failure instead of a hang.
            Assert.True(condition());
        }

        /// <summary>
        /// Shows a dialog of the navigation and loads its view model as NavigationView's dialog host does.
        /// </summary>
        private static T ShowDialog<T>(NavigationViewModel navigation, Action showCommand, string viewName) where T : DALTETEC.GARSALIX.Infrastructure.MVVM.ViewModel
        {
            showCommand();
            // The command alone must set DialogName to the expected view; nothing else is called
            // before this check.
            Assert.Equal(viewName, navigation.DialogName);
            var dialog = ServiceLocator.Current.GetInstance<T>();
            dialog.LoadCommand.Execute(navigation);
            return dialog;
        }

        private static NavigationItemGroupViewModel AddGroup(NavigationViewModel navigation, string title)
        {
            // The dialog is loaded with the navigation and then saved. Saving clears DialogName
            // and adds the group under the root.
            var newGroup = ShowDialog<NewGroupViewModel>(navigation, () => navigation.NewGroupCommand.Execute(null), ViewNames.NewGroupView);
            newGroup.GroupTitle = title;
            newGroup.SaveCommand.Execute(null);
            Assert.Null(navigation.DialogName);
            // Single requires the title to be unique among the root's groups, so adding a second
            // group with the same title throws here.
            return navigation.RootItem.SubItems.OfType<NavigationItemGroupViewModel>().Single(g => g.Title == title);
        }

        private static NavigationItemViewModel Expand(NavigationViewModel navigation, NavigationItemViewModel item)
        {
            // a list first asks whether it has folders (UpdateChildrenRequest), which decides whether it can expand
            RunDispatcherUntil(() => !item.UpdateOnDemand || item.IsUpdatedOnDemand);
            // Checked only after the first wait, because whether the node can expand depends on
            // that answer.
            Assert.True(navigation.ExpandItemCommand.CanExecute(item));
            navigation.ExpandItemCommand.Execute(item);
            // Waiting for either population or an error ends the wait early on a failed load, so
            // the next assert reports the error instead of the wait running to its 30-second
            // deadline.
            RunDispatcherUntil(() => item.IsPopulatedOnDemand || item.HasError);
            Assert.False(item.HasError);
            return item;
        }

        private static NavigationItemViewModel Child(NavigationItemViewModelBase parent, string title)
        {
            // Throws when no child, or more than one, has that title.
            return parent.SubItems.OfType<NavigationItemViewModel>().Single(i => i.Title == title);
        }

        [Fact]
        public void Site_added_by_url_into_a_group_expands_into_lists_and_folders_that_open_their_workspace()
        {
            var workspaces = Compose();
            using (var server = SharePointStandInHost.Start(SiteSeed))
            {
                var navigation = ServiceLocator.Current.GetInstance<NavigationViewModel>();
                AddGroup(navigation, "Customers");

                // The 'new link' dialog: its group list is the navigation's, as the view binds it.
                var newLink = ShowDialog<NewLinkViewModel>(navigation, () => navigation.NewLinkCommand.Execute(null), ViewNames.NewLinkView);
                // This URL points at a view page inside the library, not at the web root. The
                // assertion on the node's URL further down still expects the web at server.Url, so
                // LoadWebNode is expected to resolve the page URL to its web.
                newLink.LinkUrl = server.Url + "/Shared Documents/Forms/AllItems.aspx";

                // ConnectToSiteAsyncCommand's work; its completion names WPF's CommandManager, which Mono lacks.
                newLink.SPSiteNavigation = newLink.SPNavigationService.LoadWebNode(new Uri(newLink.LinkUrl), CancellationToken.None);
                // The link title comes from the loaded node, so the later child lookup uses the
                // site's own title.
                newLink.LinkTitle = newLink.SPSiteNavigation.DisplayName;
                // The destination is taken from ViewGroups, the same group objects the dialog's
                // view binds.
                newLink.DestinationGroup = navigation.ViewGroups.Single(g => g.Title == "Customers");
                newLink.SaveSiteToCacheCommand.Execute(null);
                Assert.Null(navigation.DialogName);

                var group = navigation.RootItem.SubItems.OfType<NavigationItemGroupViewModel>().Single();
                group.IsExpanded = true;
                var site = Expand(navigation, Child(group, "Contoso"));
                Assert.Equal(SPNavigationElementType.Web, site.SPNavigationElement.Type);
                // TrimEnd lets the comparison pass whether or not the node's URL ends in a slash.
                Assert.Equal(server.Url, site.SPNavigationElement.Url.TrimEnd('/'));

                var library = Expand(navigation, Child(site, "Documents"));
                var list = Child(site, "Tasks");
                var folder = Child(library, "Plans");
                // Only the library's top-level folders become children: the nested subfolder and
                // the file from the seed do not appear here.
                Assert.Equal(new[] { "Plans", "Reports" }, library.SubItems.Select(i => i.Title).ToArray());
                Assert.Equal(SPNavigationElementType.Folder, folder.SPNavigationElement.Type);

                // Open (the menu), double-click (the tree hands the item with the clicked element) and a new window.
                Assert.True(navigation.OpenItemCommand.CanExecute(list));
                navigation.OpenItemCommand.Execute(list);
                // The list holds the item and then the clicked element, which is null here.
                navigation.OpenItemFromHeaderCommand.Execute(new List<object> { folder, null });
                Assert.True(navigation.OpenItemInNewWindowCommand.CanExecute(library));
                navigation.OpenItemInNewWindowCommand.Execute(library);
                // All three routes reach OpenWorkspace, and the recorder keeps them in the order
                // they were called.
                Assert.Equal(new[] { list.SPNavigationElement, folder.SPNavigationElement, library.SPNavigationElement }, workspaces.Opened.ToArray());
                // A web node cannot be opened as a workspace.
                Assert.False(navigation.OpenItemCommand.CanExecute(site));

                // The workspace makes a list of the opened list or folder.
                var workspace = new ListWorkspaceViewModel();
                // Navigating to a folder element gives a plain ListViewModel, titled with the
                // folder's name.
                workspace.NavigateCommand.Execute(folder.SPNavigationElement);
                Assert.Equal(typeof(ListViewModel), workspace.List.GetType());
                Assert.Equal("Plans", workspace.Title);

                // A site that no longer answers: the node cannot expand and the navigation shows its error dialog.
                server.Dispose();
                navigation.RefreshItemCommand.Execute(site);
                // The error alone ends the wait; the node then reports that it cannot expand, and
                // the error dialog is shown.
                RunDispatcherUntil(() => site.HasError);
                Assert.False(site.CanExpand);
                Assert.Equal(ViewNames.ErrorView, navigation.DialogName);
            }
        }

        [Fact]
        public void Personal_site_expands_its_followed_sites_and_opens_its_recent_documents()
        {
            var workspaces = Compose();
            using (var server = SharePointStandInHost.Start(PersonalSiteSeed))
            {
                var cache = ServiceLocator.Current.GetInstance<INavigationCacheService>();
                var navigation = ServiceLocator.Current.GetInstance<NavigationViewModel>();
                // The node is added straight to the shared cache, without a group, and the next
                // line expects it to appear as a direct child of RootItem.
                cache.SPNavigationElements.Add(ServiceLocator.Current.GetInstance<ISPNavigationService>().LoadWebNode(new Uri(server.Url + "/"), CancellationToken.None));

                var mySite = Expand(navigation, Child(navigation.RootItem, "Alice Smith"));
                // The Followed node's children come from the seed's Followed entries.
                var followed = Expand(navigation, Child(mySite, "Followed"));
                Assert.Equal(SPNavigationElementType.Follows, followed.SPNavigationElement.Type);
                var project = Child(followed, "Projects");
                Assert.Equal(SPNavigationElementType.Web, project.SPNavigationElement.Type);
                Assert.Equal(server.Url + "/projects", project.SPNavigationElement.Url.TrimEnd('/'));

                // Found without expanding it, right after the personal site itself was expanded.
                var recent = Child(mySite, "Recent Documents");
                Assert.True(navigation.OpenItemCommand.CanExecute(recent));
                navigation.OpenItemCommand.Execute(recent);
                // The workspace receives the node's own element instance, not a copy.
                Assert.Same(recent.SPNavigationElement, workspaces.Opened.Single());

                var workspace = new ListWorkspaceViewModel();
                workspace.NavigateCommand.Execute(recent.SPNavigationElement);
                // Navigating to a recent-documents element gives RecentDocumentsListViewModel
                // instead of ListViewModel.
                Assert.IsType<RecentDocumentsListViewModel>(workspace.List);
            }
        }

        [Fact]
        public void Link_moved_to_another_group_and_renamed_is_saved_and_loaded_back()
        {
            // No server is started: this test never expands or refreshes the link, so its URL is
            // never contacted.
            Compose();
            var cache = ServiceLocator.Current.GetInstance<INavigationCacheService>();
            var navigation = ServiceLocator.Current.GetInstance<NavigationViewModel>();
            var customers = AddGroup(navigation, "Customers");
            var partners = AddGroup(navigation, "Partners");
            // The link is added to the group's observable elements, and the next line expects the
            // group's SubItems to reflect that addition.
            customers.ObservableSPNavigationElements.Add(new SPNavigationElement { Id = Guid.NewGuid(), DisplayName = "Contoso", Url = "http://127.0.0.1:1/", Type = SPNavigationElementType.Web });
            var link = Child(customers, "Contoso");

            var moveTo = ShowDialog<MoveToViewModel>(navigation, () => navigation.MoveItemToCommand.Execute(link), ViewNames.MoveToView);
            // The move dialog is handed the same item that was passed to MoveItemToCommand.
            Assert.Same(link, moveTo.NavigationItem);
            moveTo.DestinationGroup = navigation.ViewGroups.Single(g => g.Title == "Partners");
            moveTo.SaveCommand.Execute(null);
            Assert.Null(navigation.DialogName);
            // The move removes the link from Customers and leaves that group empty.
            Assert.Empty(customers.SubItems);
            var moved = Child(partners, "Contoso");

            // The tree's "Rename" menu item hands the rename dialog its link.
            var rename = ShowDialog<RenameLinkFlyoutViewModel>(navigation, () => navigation.ShowDialogCommand.Execute(new List<object> { ViewNames.RenameLinkView, moved }), ViewNames.RenameLinkView);
            Assert.Equal("Contoso", rename.LinkTitle);
            // A whitespace-only title is rejected and sets HasError.
            rename.LinkTitle = " ";
            rename.SaveSiteToCacheCommand.Execute(null);
            Assert.True(rename.HasError);
            rename.LinkTitle = "Contoso Ltd";
            // A valid title closes the dialog and renames the node in the tree.
            rename.SaveSiteToCacheCommand.Execute(null);
            Assert.Null(navigation.DialogName);
            Assert.Equal("Contoso Ltd", moved.Title);

            // The next run's cache reads the saved file (LoadNavigationFromCacheCommand itself names WPF's Application, for
            // the favorites of older versions, so Mono cannot compile it: its read and hand-over are done here as it does them).
            var configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
            var serializationService = ServiceLocator.Current.GetInstance<ISerializationService>();
            // The file read here was written by the dialogs' saves above; this test never calls
            // SaveCommand directly.
            var saved = serializationService.DeserializeFromFile<SPNavigationElementCollection>(Path.Combine(configurationService.ConfigurationPath, "DALTETEC.GARSALIX.Navigation.xml"));
            // Passes null as the third argument, as the cache tests do.
            var nextCache = new NavigationCacheService(configurationService, serializationService, null);
            // Each saved entry is cast to SPNavigationElement by the foreach.
            foreach (SPNavigationElement element in saved)
            {
                nextCache.SPNavigationElements.Add(element);
            }

            // A new change-notification service is used instead of the container's singleton, so
            // this view model shares only the configuration with the first one.
            var next = new NavigationViewModel(configurationService, nextCache, new NavigationChangeNotificationService());
            var groups = next.RootItem.SubItems.OfType<NavigationItemGroupViewModel>().ToList();
            Assert.Equal(new[] { "Customers", "Partners" }, groups.Select(g => g.Title).ToArray());
            // The emptied Customers group survives the save and load. Groups come back in the
            // order they were added.
            Assert.Empty(groups[0].SubItems);
            Assert.Equal("Contoso Ltd", Child(groups[1], "Contoso Ltd").SPNavigationElement.DisplayName);
        }
    }
}
