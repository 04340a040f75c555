/*
 * Drives the list workspace end to end against a SharePointStandInHost started from the Seed XML,
 * with no window. Each test starts a host, builds the container with Compose and sends a node to
 * ListWorkspaceViewModel.NavigateCommand. It then pumps the current Dispatcher through WaitUntil,
 * because the view models finish their loads later. OpenLibrary bundles the usual path: compose,
 * navigate to the library node, then wait for views, content types, a selected view and that
 * view's first page. Assertions read items, fields, groups, breadcrumb and command states as the
 * bound UI would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.Client.Services;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePointExplorer.Extensibility.List.View;
using DALTETEC.GARSALIX.SharePointExplorer.List;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields;
using DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.ContactLookup;
using DALTETEC.GARSALIX.Tests.SharePoint;
using SharePointStandIn;
using Xunit;
using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;

namespace DALTETEC.GARSALIX.Tests.Explorer
{
    /// <summary>
    /// The list workspace against the SharePoint stand-in, driven as its templates drive it: ListWorkspaceService hands the
    /// node to ListWorkspaceViewModel.NavigateCommand, the view buttons run ListViewModel.SelectViewCommand, the column
    /// headers and the field flyout run FieldViewModel's commands, the finder box and "More" run the view's Finder and
    /// Paginator, the breadcrumb runs the workspace's NavigateCommand with the crumb's node. The explorer's and the
    /// extensions' CompositionProviders register WPF views and merge dictionaries into Application.Current, so the services
    /// they register for this job are composed here as they compose them.
    /// </summary>
    public class ListWorkspaceTests
    {
        /// <summary>
        /// The library's id in the Seed's List element. LibraryNode passes it as the node's
        /// InternalName, and Unknown_list_shows_the_load_error replaces it with a fresh GUID in the
        /// same braced "B" format.
        /// </summary>
        private const string LibraryId = "{0C3A9E11-2B7D-4F55-8E61-7A2C4D9B1E01}";

        /// <summary>
        /// One web with one document library: two custom columns, three views and five files, two
        /// of them inside the Plans folder. All Documents orders by FileLeafRef, so the root shows
        /// Agenda, Plans, Welcome, Zebra. By Category groups on Category, and Two a page has a row
        /// limit of 2, which gives two pages for the four root items. Contacts holds lookup values
        /// as id;#title pairs.
        /// </summary>
        private const string Seed =
            "<Site Title='Contoso' UserId='7' UserLogin='i:0#.w|contoso\\alice' UserTitle='Alice Smith' UserAccount='contoso\\alice'>" +
            "<Web Url='/' Title='Contoso' Template='STS#0'>" +
            "<List Title='Documents' Url='Shared Documents' Template='101' Id='" + LibraryId + "'>" +
            "<Field Name='Category' Type='Choice' DisplayName='Category'><CHOICES><CHOICE>Plan</CHOICE><CHOICE>Report</CHOICE></CHOICES></Field>" +
            "<Field Name='Contacts' Type='ContactLookup' DisplayName='Contacts' Mult='TRUE' />" +
            "<View DisplayName='All Documents' Url='/Shared Documents/Forms/AllItems.aspx' DefaultView='TRUE'>" +
            "<Query><OrderBy><FieldRef Name='FileLeafRef' /></OrderBy></Query>" +
            "<ViewFields><FieldRef Name='LinkFilename' /><FieldRef Name='Title' /><FieldRef Name='Category' /><FieldRef Name='Contacts' /></ViewFields>" +
            "<RowLimit Paged='TRUE'>30</RowLimit></View>" +
            "<View DisplayName='By Category' Url='/Shared Documents/Forms/ByCategory.aspx'>" +
            "<Query><GroupBy Collapse='FALSE'><FieldRef Name='Category' /></GroupBy><OrderBy><FieldRef Name='FileLeafRef' /></OrderBy></Query>" +
            "<ViewFields><FieldRef Name='LinkFilename' /><FieldRef Name='Category' /></ViewFields>" +
            "<RowLimit Paged='TRUE'>30</RowLimit></View>" +
            "<View DisplayName='Two a page' Url='/Shared Documents/Forms/Paged.aspx'>" +
            "<Query><OrderBy><FieldRef Name='FileLeafRef' /></OrderBy></Query>" +
            "<ViewFields><FieldRef Name='LinkFilename' /></ViewFields>" +
            "<RowLimit Paged='TRUE'>2</RowLimit></View>" +
            "<ContentType ID='0x0101' Name='Document' Description='Create a new document.' DocumentTemplate='template.dotx' />" +
            "<ContentType ID='0x0120' Name='Folder' Description='Create a new folder.' />" +
            "<Folder Name='Plans'>" +
            "<File Name='Budget.xlsx' Title='Budget 2024' Category='Plan' Content='budget' />" +
            "<File Name='Roadmap.docx' Title='Roadmap' Category='Plan' Content='roadmap' />" +
            "</Folder>" +
            "<File Name='Agenda.docx' Title='Meeting agenda' Category='Report' Contacts='1;#Contoso;#2;#Fabrikam' Content='agenda' />" +
            "<File Name='Welcome.docx' Title='Welcome' Category='Report' Contacts='2;#Fabrikam' Content='welcome' />" +
            "<File Name='Zebra.docx' Title='Zebra budget' Category='Plan' Content='zebra' />" +
            "</List></Web></Site>";

        private static void Compose()
        {
            // ComposeSharePoint supplies the SharePoint client services, and the registrations
            // below add the explorer's and the extensions' services to that same container.
            var container = TestComposition.ComposeSharePoint();

            // As the explorer's CompositionProvider registers them (its list services are internal).
            Assembly explorer = typeof(ListViewModel).Assembly;
            container.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);
            container.RegisterType(typeof(IListFeature), typeof(OpenDocumentOrFolderFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IOpenDocumentService), typeof(OpenDocumentService), CreationPolicy.Singleton);
            // These service types are internal to the explorer assembly, so they are looked up by
            // full name through reflection. A renamed or moved type makes GetType return null
            // here.
            container.RegisterType(typeof(IListFeatureService), explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.Services.ListFeatureService"), CreationPolicy.Singleton);
            container.RegisterType(explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.IListFieldProviderService"), explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.Services.ListFieldProviderService"), CreationPolicy.Singleton);
            // Each test resolves the workspace from ServiceLocator.Current after Compose returns,
            // so this registration has to come before that resolve.
            container.RegisterType(typeof(ListWorkspaceViewModel));

            // As the extensions' CompositionProvider registers it.
            container.RegisterType(typeof(ICustomFieldProvider), typeof(CustomFieldsProvider), CreationPolicy.Shared);

            // Run is called only once every registration above is in place.
            container.GetInstance<IConfigurationService>().Run();
        }

        /// <summary>The library's node as the navigation tree hands it to ListWorkspaceService.OpenWorkspace.</summary>
        private static SPNavigationElement LibraryNode(SharePointServer server)
        {
            return new SPNavigationElement
            {
                Type = SPNavigationElementType.List,
                DisplayName = "Documents",
                ListName = "Documents",
                WebName = "Contoso",
                InternalName = LibraryId,
                Url = "/Shared Documents",
                RootFolderUrl = "/Shared Documents",
                WebServiceContract = new WebServiceContract(server.Url),
            };
        }

        /// <summary>
        /// Runs the dispatcher (where the commands complete) until the condition holds. The view models end their item
        /// loads with WPF's CommandManager.InvalidateRequerySuggested, which does not exist under Mono (PresentationCore):
        /// that one call fails after the load's work is done, and is let pass here.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            // A 30-second budget covers the whole wait and is checked before each pump, so a
            // condition that never holds fails with "timed out" instead of hanging the run.
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                // Each pass pushes a nested frame and queues a Background-priority callback that
                // ends it. PushFrame therefore returns only after the dispatcher has run the work
                // queued at higher priority, such as command completions.
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                try
                {
                    Dispatcher.PushFrame(frame);
                }
                catch (TargetInvocationException error)
                {
                    // The dispatcher hands callback exceptions on wrapped in
                    // TargetInvocationException. Only a missing-file error naming PresentationCore
                    // is swallowed, and any other error is rethrown unchanged.
                    var missing = error.InnerException as FileNotFoundException;
                    if (missing == null || !missing.Message.Contains("PresentationCore"))
                    {
                        throw;
                    }
                }

                // A short pause between passes lets background loads progress without a busy spin.
                Thread.Sleep(10);
            }
        }

        private static void WaitForItems(ViewViewModel view)
        {
            // A view counts as loaded once it has its fields, is no longer busy and its paginator
            // holds at least one page.
            WaitUntil(() => view.Fields != null && !view.IsBusy && view.Paginator.Pages.Count > 0);
        }

        private static ListViewModel OpenLibrary(SharePointServer server)
        {
            Compose();
            var workspace = ServiceLocator.Current.GetInstance<ListWorkspaceViewModel>();

            // The command sets workspace.List before returning, as the assertion after it shows,
            // but views and items arrive later, hence the waits.
            workspace.NavigateCommand.Execute(LibraryNode(server));

            Assert.NotNull(workspace.List);
            WaitUntil(() => workspace.List.Views != null && workspace.List.ContentTypes != null && workspace.List.SelectedView != null);
            WaitForItems(workspace.List.SelectedView);
            return workspace.List;
        }

        private static string[] Names(ViewViewModel view)
        {
            // Names are the LinkFilename values, which hide file extensions, so a file reads
            // "Agenda" rather than "Agenda.docx".
            return view.Items.Select(i => (string)i["LinkFilename"]).ToArray();
        }

        [Fact]
        public void Opened_library_shows_its_views_and_the_default_views_items_then_the_chosen_views()
        {
            using (var server = SharePointStandInHost.Start(Seed))
            {
                var list = OpenLibrary(server);

                Assert.True(list.IsDocumentLibrary);
                // Titles are sorted before comparing, because the order in which the views arrive
                // is not what is tested.
                Assert.Equal(new[] { "All Documents", "By Category", "Two a page" }, list.Views.Select(v => v.Title).OrderBy(t => t).ToArray());
                Assert.Contains(list.ContentTypes, c => c.Name == "Document");
                Assert.Same(list.SelectedView, list.Views.Single(v => v.Title == "All Documents"));

                // The default view: the root folder's items, as the view orders them, with their display values.
                var view = list.SelectedView;
                // Items follow the view's FileLeafRef order with the folder mixed in, which puts
                // Plans between Agenda and Welcome. Files inside Plans stay out of the root level.
                Assert.Equal(new[] { "Agenda", "Plans", "Welcome", "Zebra" }, Names(view));
                var agenda = view.Items.Single(i => (string)i["LinkFilename"] == "Agenda");
                Assert.Equal("Meeting agenda", agenda["Title"]);
                Assert.Equal("Report", agenda["Category"]);

                // The custom field of the extensions (004) is the column's field, and its cells show its display value.
                Assert.IsType<ContactLookupField>(view.Fields.Single(f => f.InternalName == "Contacts").SPField);
                // The stored "id;#title" pairs become the list of titles, in stored order.
                Assert.Equal(new List<string> { "Contoso", "Fabrikam" }, agenda["Contacts"]);

                // "Select all" selects every item, and clears the selection when there is one.
                view.SelectAllItemsCommand.Execute(null);
                // Four rows at the root: three files and the Plans folder.
                Assert.Equal(4, view.GetSelectedItems().Count);
                view.SelectAllItemsCommand.Execute(null);
                Assert.Empty(view.Selection);

                // Another view chosen: the previous one is unloaded, the chosen one loads its own fields and items.
                var byCategory = list.Views.Single(v => v.Title == "By Category");
                list.SelectViewCommand.Execute(byCategory);
                WaitForItems(byCategory);

                Assert.Same(byCategory, list.SelectedView);
                Assert.True(byCategory.IsSelected);
                Assert.False(view.IsSelected);
                // Fields follow the chosen view's ViewFields order, not the four columns of the
                // default view.
                Assert.Equal(new[] { "LinkFilename", "Category" }, byCategory.Fields.Select(f => f.InternalName).ToArray());
            }
        }

        [Fact]
        public void Items_are_sorted_filtered_and_grouped_by_a_column()
        {
            using (var server = SharePointStandInHost.Start(Seed))
            {
                var list = OpenLibrary(server);
                var view = list.SelectedView;
                var name = view.Fields.Single(f => f.InternalName == "LinkFilename");

                // The column header sorts ascending first, then descending (its CommandParameter).
                Assert.False(name.SortCommand.CanExecute(null));
                name.SortCommand.Execute("False");
                WaitForItems(view);
                Assert.True(name.IsSortedInDescendingOrder);
                Assert.Equal(new[] { "Zebra", "Welcome", "Plans", "Agenda" }, Names(view));

                // The field flyout loads the column's values; checking one filters the view on it.
                var category = view.Fields.Single(f => f.InternalName == "Category");
                category.LoadCommand.Execute(null);
                WaitUntil(() => category.Filters != null);
                // Filters lists values from the column, and the entry whose FormattedValue is
                // "Report" is the one checked.
                var report = category.Filters.Single(f => "Report".Equals(f.FormattedValue));
                category.AddFilterCommand.Execute(report);
                WaitForItems(view);
                // Only Agenda and Welcome have Category Report. They come back in descending order
                // because the sort set above still applies alongside the filter.
                Assert.Equal(new[] { "Welcome", "Agenda" }, Names(view));

                category.ClearFiltersCommand.Execute(null);
                WaitForItems(view);
                // Clearing the filters restores all four root items.
                Assert.Equal(4, view.Items.Count);

                // A view grouped by a column: one expanded group row per value (the folder's is empty), each followed by its items.
                var byCategory = list.Views.Single(v => v.Title == "By Category");
                list.SelectViewCommand.Execute(byCategory);
                WaitForItems(byCategory);
                var groups = byCategory.Items.OfType<ItemGroupViewModel>().ToList();
                // Three groups: Plan, Report and one with a null value for the Plans folder, which
                // has no Category. OrderBy puts null first, which makes the comparison stable.
                Assert.Equal(new[] { null, "Plan", "Report" }, groups.Select(g => (string)g.GroupDisplayValue).OrderBy(v => v).ToArray());
                Assert.Equal(new[] { "Agenda", "Welcome" }, groups.Single(g => "Report".Equals(g.GroupDisplayValue)).GroupItems.Select(i => (string)i["LinkFilename"]).ToArray());
                var plan = groups.Single(g => "Plan".Equals(g.GroupDisplayValue));
                Assert.True(plan.IsExpanded);
                // Only Zebra, because Budget and Roadmap sit inside the Plans folder and the
                // grouped view shows the root level.
                Assert.Equal(new[] { "Zebra" }, plan.GroupItems.Select(i => (string)i["LinkFilename"]).ToArray());

                // Collapsing a group takes its items out of the rows.
                plan.IsExpanded = false;
                // Items is the flattened row list, so clearing IsExpanded takes the group's items
                // out at once, with no wait or reload.
                Assert.DoesNotContain(byCategory.Items, i => "Zebra".Equals(i["LinkFilename"]));
            }
        }

        [Fact]
        public void Finder_narrows_to_the_items_matching_the_text_and_paginator_loads_the_next_page()
        {
            using (var server = SharePointStandInHost.Start(Seed))
            {
                var list = OpenLibrary(server);
                var view = list.SelectedView;

                // Found in every folder of the library, in the name or the title.
                view.Finder.Text = "budget";
                view.Finder.FindCommand.Execute(null);
                WaitForItems(view);
                Assert.Equal(new[] { "Budget", "Zebra" }, Names(view).OrderBy(n => n).ToArray());

                // An empty text shows the folder's items again.
                view.Finder.Text = string.Empty;
                view.Finder.FindCommand.Execute(null);
                WaitForItems(view);
                Assert.Equal(4, view.Items.Count);

                // Two items a page: "More" adds the next page after the first, while SharePoint has one.
                var paged = list.Views.Single(v => v.Title == "Two a page");
                list.SelectViewCommand.Execute(paged);
                WaitForItems(paged);
                // A row limit of 2 on the FileLeafRef order puts Agenda and Plans on the first
                // page.
                Assert.Equal(new[] { "Agenda", "Plans" }, Names(paged));
                Assert.True(paged.Paginator.HasNextPage);

                paged.Paginator.NextPageCommand.Execute(null);
                // This waits for a second page rather than calling WaitForItems, which would
                // already pass with only the first page loaded.
                WaitUntil(() => !paged.IsBusy && paged.Paginator.Pages.Count == 2);
                Assert.Equal(new[] { "Agenda", "Plans", "Welcome", "Zebra" }, Names(paged));
                // With four root items at two a page, the second page is the last, so HasNextPage
                // turns false and the More command is disabled.
                Assert.False(paged.Paginator.HasNextPage);
                Assert.False(paged.Paginator.NextPageCommand.CanExecute(null));
            }
        }

        [Fact]
        public void Folder_opens_from_its_item_and_the_breadcrumb_goes_back_to_the_library()
        {
            using (var server = SharePointStandInHost.Start(Seed))
            {
                var list = OpenLibrary(server);
                var view = list.SelectedView;

                // A double-click on the folder runs the open feature with the folder selected.
                view.Items.Single(i => (string)i["LinkFilename"] == "Plans").IsSelected = true;
                list.RunFeatureCommand.Execute(BuiltInListFeatureId.OpenDocumentOrFolder);
                WaitForItems(view);

                Assert.Equal(new[] { "Budget", "Roadmap" }, Names(view));
                // The breadcrumb gains a crumb for the opened folder after the library's crumb.
                Assert.Equal(new[] { "Documents", "Plans" }, list.BreadcrumbNavigation.Select(b => b.Title).ToArray());
                Assert.True(list.NavigateToParentCommand.CanExecute(null));

                // The library's crumb, as the breadcrumb button runs it.
                var root = list.BreadcrumbNavigation[0];
                // Navigating to the first crumb's node reloads the same ViewViewModel instance at
                // the root folder, which is why the existing view is awaited again.
                list.Workspace.NavigateCommand.Execute(root.Navigation);
                WaitForItems(view);

                Assert.Equal(new[] { "Agenda", "Plans", "Welcome", "Zebra" }, Names(view));
                Assert.Single(list.BreadcrumbNavigation);
                Assert.False(list.NavigateToParentCommand.CanExecute(null));
            }
        }

        [Fact]
        public void Unknown_list_shows_the_load_error()
        {
            using (var server = SharePointStandInHost.Start(Seed))
            {
                Compose();
                var workspace = ServiceLocator.Current.GetInstance<ListWorkspaceViewModel>();
                var node = LibraryNode(server);
                // A fresh random GUID names no list in Seed, so loading the list fails.
                node.InternalName = Guid.NewGuid().ToString("B");

                workspace.NavigateCommand.Execute(node);
                WaitUntil(() => workspace.List.Error != null);

                // The failure leaves the list not busy, with no selected view, and with a message
                // set for display.
                Assert.False(workspace.List.IsBusy);
                Assert.Null(workspace.List.SelectedView);
                Assert.NotNull(workspace.List.ErrorMessage);
            }
        }

        [Fact]
        public void Recent_documents_node_opens_the_recent_documents_list()
        {
            using (var server = SharePointStandInHost.Start(Seed))
            {
                Compose();
                var workspace = ServiceLocator.Current.GetInstance<ListWorkspaceViewModel>();
                // The node points at the server URL rather than a list, and its ClientType selects
                // recent documents.
                var node = new SPNavigationElement
                {
                    Type = SPNavigationElementType.AllItems,
                    ClientType = SPNavigationElement.ClientTypes.RecentDocuments,
                    DisplayName = "Recent documents",
                    Url = server.Url,
                    WebServiceContract = new WebServiceContract(server.Url),
                };

                workspace.NavigateCommand.Execute(node);

                // The workspace builds the recent-documents view model for this node instead of a
                // ListViewModel, and its selected view exists right after navigation.
                var recent = Assert.IsType<RecentDocumentsListViewModel>(workspace.List);
                var view = Assert.IsType<RecentDocumentsViewViewModel>(recent.SelectedView);
                WaitUntil(() => !view.IsBusy);

                var names = view.Items.Cast<RecentDocumentsItemViewModel>().Select(i => i.Title).OrderBy(n => n).ToArray();
                // Titles here are full file names with extensions, taken from every folder, unlike
                // the library view's LinkFilename values.
                Assert.Equal(new[] { "Agenda.docx", "Budget.xlsx", "Roadmap.docx", "Welcome.docx", "Zebra.docx" }, names);
                // Features are checked by id string: copying hyperlinks is allowed in this list,
                // but deleting items is not.
                Assert.True(recent.RunFeatureCommand.CanExecute("CopyHyperlinksFeature"));
                Assert.False(recent.RunFeatureCommand.CanExecute("DeleteItemsFeature"));
            }
        }
    }
}
