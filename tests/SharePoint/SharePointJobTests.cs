/*
 * Runs the SharePoint navigation and list services, resolved from the composed container, against
 * a SharePoint test server that each test instance starts from Seed. The seed describes one site:
 * the current user, followed webs, an icon mapping, a few served resources, and a root web with a
 * document library, a task list and two sub-webs. The constructor starts the server, composes the
 * container, runs the configuration service and then resolves the two services; Dispose stops the
 * server. ListNode and LoadList reach a list the way the navigation tree does, by loading the root
 * web node and picking a child by title, so most tests depend on navigation working.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client.Services;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePoint.WebServices.Lists;
using SharePointStandIn;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.SharePoint
{
    /// <summary>
    /// The SharePoint jobs, run through the services the explorer's view models resolve from the container, against the
    /// SharePoint stand-in started with this seed.
    /// </summary>
    public class SharePointJobTests : IDisposable
    {
        /// <summary>
        /// Attributes on Site give the signed-in user, and Followed entries list the followed webs
        /// in order. Icon maps the docx extension to an image, and each Resource is content served
        /// at its URL, including a navigation file for the team web. In the libraries, b.docx
        /// starts checked out because it carries CheckoutUser. Task items are numbered from 1 in
        /// seed order, so One is 1, Two is 2, and a new item gets 5. In the Open view, the Where
        /// clause keeps Status Open, the OrderBy sorts by Due descending, and the RowLimit pages
        /// two rows at a time.
        /// </summary>
        private const string Seed = @"<Site Title='Fabrikam' UserId='9' UserLogin='i:0#.w|fabrikam\bob' UserTitle='Bob Stone' UserAccount='fabrikam\bob'>
  <Followed Url='/team' Name='Team' />
  <Followed Url='/' Name='Fabrikam' />
  <Icon Extension='docx' Image='icdocx.png' />
  <Resource Url='/_layouts/15/images/icdocx.png' Content='docx icon' />
  <Resource Url='/_layouts/15/images/checkoutoverlay.gif' Content='checked out' />
  <Resource Url='/team/_catalogs/masterpage/SharxXNavigation.xml'><Navigation><Vertical><!-- quick links --><List RootFolder='Team Documents' /><Link Name='Intranet' TargetUrl='http://intranet.example/' /><Link Name='Old' TargetUrl='http://old.example/' Visible='False' /></Vertical></Navigation></Resource>
  <Web Url='/' Title='Fabrikam' Template='STS#0' QuickLaunch='false'>
    <List Title='Documents' Url='Shared Documents' Template='101' Id='{11111111-0000-0000-0000-000000000001}'>
      <View DisplayName='All Documents' Url='/Shared Documents/Forms/AllItems.aspx' DefaultView='TRUE'><ViewFields><FieldRef Name='DocIcon' /><FieldRef Name='LinkFilename' /></ViewFields><RowLimit Paged='TRUE'>30</RowLimit></View>
      <View DisplayName='By Name' Url='/Shared Documents/Forms/ByName.aspx'><Query><OrderBy><FieldRef Name='FileLeafRef' Ascending='FALSE' /></OrderBy></Query><ViewFields><FieldRef Name='LinkFilename' /></ViewFields><RowLimit Paged='TRUE'>10</RowLimit></View>
      <ContentType ID='0x0101' Name='Document' DocumentTemplate='memo.dotx' />
      <ContentType ID='0x0120' Name='Folder' />
      <Folder Name='Plans'>
        <File Name='a.docx' Title='Alpha' Content='alpha plan' />
        <File Name='b.docx' Title='Beta' CheckoutUser='9;#Bob Stone' _CheckinComment='draft' Content='beta plan' />
        <Folder Name='Old' />
      </Folder>
      <Folder Name='Reports' />
      <File Name='c.xlsx' Title='Gamma' Author='3;#Carol Reed' Editor='3;#Carol Reed' Content='gamma report' />
    </List>
    <List Title='Tasks' Url='Lists/Tasks' Template='100' Id='{11111111-0000-0000-0000-000000000002}'>
      <Field Name='Status' Type='Choice' DisplayName='Status'><CHOICES><CHOICE>Open</CHOICE><CHOICE>Done</CHOICE></CHOICES></Field>
      <Field Name='Due' Type='DateTime' DisplayName='Due' />
      <View DisplayName='All Tasks' Url='/Lists/Tasks/AllItems.aspx' DefaultView='TRUE'><ViewFields><FieldRef Name='LinkTitle' /><FieldRef Name='Status' /></ViewFields><RowLimit Paged='TRUE'>30</RowLimit></View>
      <View DisplayName='Open' Url='/Lists/Tasks/Open.aspx'><Query><Where><Eq><FieldRef Name='Status' /><Value Type='Choice'>Open</Value></Eq></Where><OrderBy><FieldRef Name='Due' Ascending='FALSE' /></OrderBy></Query><ViewFields><FieldRef Name='LinkTitle' /><FieldRef Name='Due' /></ViewFields><RowLimit Paged='TRUE'>2</RowLimit></View>
      <ContentType ID='0x0108' Name='Task' />
      <ContentType ID='0x01' Name='Item' />
      <Item Title='One' Status='Open' Due='2024-01-01T00:00:00Z'><Attachment Name='x.txt' Content='x' /><Attachment Name='y.txt' Content='y' /></Item>
      <Item Title='Two' Status='Done' Due='2024-02-01T00:00:00Z' />
      <Item Title='Three' Status='Open' Due='2024-03-01T00:00:00Z' />
      <Item Title='Four' Status='Open' Due='2024-04-01T00:00:00Z' />
    </List>
    <Web Url='/team' Title='Team' Template='STS#0'>
      <List Title='Team Documents' Url='Team Documents' Template='101' />
    </Web>
    <Web Url='/archive' Title='Archive' Template='STS#0' />
  </Web>
</Site>";

        /// <summary>
        /// Started again for each test instance, so changes made by one test never reach another.
        /// </summary>
        private readonly SharePointServer server;

        public SharePointJobTests()
        {
            // The server must be running before the services are used. The configuration service
            // is run before the two services are resolved.
            this.server = SharePointStandInHost.Start(Seed);
            var container = TestComposition.ComposeSharePoint();
            container.GetInstance<IConfigurationService>().Run();
            this.Navigation = container.GetInstance<ISPNavigationService>();
            this.Lists = container.GetInstance<ISPListService>();
        }

        private ISPNavigationService Navigation { get; set; }

        private ISPListService Lists { get; set; }

        /// <summary>
        /// xUnit disposes the test class after each test, which stops that test's server.
        /// </summary>
        public void Dispose()
        {
            this.server.Dispose();
        }

        [Fact]
        public void Site_added_by_url_expands_into_its_lists_sub_webs_and_folders()
        {
            // The URL points at a page inside the library, yet LoadWebNode resolves it to the web
            // that holds it, the root web.
            var web = this.Navigation.LoadWebNode(new Uri(this.server.Url + "/Shared Documents/Forms/AllItems.aspx"), CancellationToken.None);
            Assert.Equal(this.server.Url, web.Url.TrimEnd('/'));
            Assert.Equal("Fabrikam", web.DisplayName);

            // Children come as the lists in seed order followed by the sub-webs in seed order.
            var children = this.Navigation.LoadWebElementChildren(web, true, true, true, true, new List<string>(), CancellationToken.None);
            Assert.Equal(new[] { "Documents", "Tasks", "Team", "Archive" }, children.Select(c => c.DisplayName).ToArray());

            // Order is not relied on here, so names are sorted before comparing. Files are not
            // returned, only the Plans and Reports folders.
            var folders = this.Navigation.LoadListOrFolderElementChildren(children.First(), false, new List<string>(), CancellationToken.None);
            Assert.Equal(new[] { "Plans", "Reports" }, folders.Select(f => f.DisplayName).OrderBy(n => n).ToArray());
            // Only folders are listed, so Plans yields its Old subfolder and neither of its two
            // files.
            var plans = this.Navigation.LoadListOrFolderElementChildren(folders.Single(f => f.DisplayName == "Plans"), false, new List<string>(), CancellationToken.None);
            Assert.Equal(new[] { "Old" }, plans.Select(f => f.DisplayName).ToArray());
            Assert.True(this.Navigation.ListHasFolders(children.First(), CancellationToken.None));
        }

        [Fact]
        public void Web_with_a_sharxx_navigation_expands_into_its_visible_nodes()
        {
            // This web has a navigation file among the seed resources, and its children come from
            // that file's vertical nodes.
            var web = this.Navigation.LoadWebNode(new Uri(this.server.Url + "/team"), CancellationToken.None);

            var children = this.Navigation.LoadWebElementChildren(web, true, true, true, true, new List<string>(), CancellationToken.None);

            // The comment node in the navigation file adds nothing, and the link marked
            // Visible='False' is dropped, leaving the list node and one link.
            Assert.Equal(new[] { "Team Documents:List", "Intranet:Link" }, children.Select(c => c.DisplayName + ":" + c.Type).ToArray());
        }

        [Fact]
        public void Followed_sites_are_the_webs_the_user_follows()
        {
            var followed = this.Navigation.LoadFollowedSitesAndGroups(this.server.Url, new List<string>(), CancellationToken.None);

            // The followed webs come back in seed order, the team web first and then the root web.
            Assert.Equal(new[] { "Team", "Fabrikam" }, followed.Select(f => f.DisplayName).ToArray());
            Assert.Equal(this.server.Url + "/team", followed.First().Url.TrimEnd('/'));
        }

        [Fact]
        public void List_loads_with_its_fields_default_view_and_views()
        {
            ISPList list;
            ISPView defaultView;
            ISPViewCollection views;
            // This call passes true for both flags, where the LoadList helper passes true and then
            // false; the views are asserted only here.
            this.Lists.LoadList(this.ListNode("Tasks"), null, true, true, out list, out defaultView, out views, CancellationToken.None);

            Assert.Equal("Choice", list.Fields["Status"].Type.ToString());
            Assert.Equal("All Tasks", defaultView.DisplayName);
            // The two views are sorted by name because their order is not relied on.
            Assert.Equal(new[] { "All Tasks", "Open" }, views.Select(v => v.DisplayName).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void View_items_are_filtered_and_sorted_by_its_caml_and_paged()
        {
            ISPList list = this.LoadList("Tasks");
            // LoadViews finds the view by name, and LoadView then fills its Query, Fields and
            // RowLimit before they are used below.
            ISPView open = this.Lists.LoadViews(list, CancellationToken.None).Single(v => v.DisplayName == "Open");
            this.Lists.LoadView(list, open, CancellationToken.None);

            // Page one: the filter keeps One, Three and Four because Two is Done. Sorting by Due
            // descending gives Four, Three, One, and the row limit of 2 returns Four and Three.
            var options = new SPQueryOptions { Folder = list.NavigationModel.Url };
            var first = this.Lists.LoadItems(list, open, open.Query, options, open.Fields, open.RowLimit.ToString(), null, CancellationToken.None);
            // The position returned with page one becomes Paging for page two, which holds only
            // One. No further position is given, so ListItemCollectionPositionNext is null.
            options = new SPQueryOptions { Folder = list.NavigationModel.Url, Paging = first.ListItemCollectionPositionNext };
            var second = this.Lists.LoadItems(list, open, open.Query, options, open.Fields, open.RowLimit.ToString(), null, CancellationToken.None);

            Assert.Equal(new[] { "Four", "Three" }, first.Select(i => (string)i["Title"]).ToArray());
            Assert.Equal(new[] { "One" }, second.Select(i => (string)i["Title"]).ToArray());
            Assert.Null(second.ListItemCollectionPositionNext);
        }

        [Fact]
        public void View_items_get_the_icons_the_site_maps_to_their_extensions()
        {
            ISPList documents;
            ISPView view;
            ISPViewCollection views;
            this.Lists.LoadList(this.ListNode("Documents"), null, true, false, out documents, out view, out views, CancellationToken.None);

            // The icon cache starts and ends empty: the icons come from the site, and the Cleaner's tests find no leftovers.
            var cache = Path.GetDirectoryName(TempFolderHelper.EnsureCacheFolder(new Uri(this.server.Url).Host));
            Directory.Delete(cache, true);
            try
            {
                // MapToIcons fetches icon images through this provider, which talks to the
                // library's own web service contract.
                view.ResourceProvider = new SPResourceProvider(documents.NavigationModel.WebServiceContract, CancellationToken.None);
                // The folder is the library's root folder plus /Plans, so only that folder's
                // contents are loaded.
                var options = new SPQueryOptions { Folder = documents.RootFolder + "/Plans" };
                var items = this.Lists.LoadItems(documents, view, view.Query, options, view.Fields, "30", null, CancellationToken.None);

                // Both docx files get the icon mapped to their extension. Only b.docx, checked out
                // in the seed, also gets an overlay.
                this.Lists.MapToIcons(documents, view, items, useLargeIcon: true, timeout: 0, cancellationToken: CancellationToken.None);

                ISPItem alpha = items.Single(i => i.FileLeafRef == "a.docx");
                ISPItem beta = items.Single(i => i.FileLeafRef == "b.docx");
                Assert.NotNull(alpha.DocIconResource);
                Assert.Null(alpha.DocIconOverlayResource);
                Assert.NotNull(beta.DocIconOverlayResource);
            }
            finally
            {
                // Runs even when an assertion fails, so the next test again starts without cached
                // icons.
                Directory.Delete(cache, true);
            }
        }

        [Fact]
        public void Item_loads_by_path_and_by_id()
        {
            ISPList documents = this.LoadList("Documents");
            ISPList tasks = this.LoadList("Tasks");

            // Items are found by server-relative path here and by bare path further down; an id of
            // 2 is the second seeded task.
            ISPItem file = this.Lists.LoadItem(documents, "/Shared Documents/Plans/a.docx", documents.Fields, CancellationToken.None);
            ISPItem task = this.Lists.LoadItemById(tasks, "2", tasks.Fields, CancellationToken.None);

            Assert.Equal("Alpha", file["Title"]);
            Assert.Equal("Two", task["Title"]);
            Assert.Equal("Done", task["Status"]);
        }

        [Fact]
        public void Items_are_created_updated_and_deleted_in_one_batch()
        {
            ISPList tasks = this.LoadList("Tasks");

            // One batch creates item 5, sets task 2 back to Open and deletes task 3.
            var result = this.Lists.UpdateListItems(tasks, Batch(
                "<Method ID='1' Cmd='New'><Field Name='ID'>New</Field><Field Name='Title'>Five</Field><Field Name='Status'>Open</Field></Method>" +
                "<Method ID='2' Cmd='Update'><Field Name='ID'>2</Field><Field Name='Status'>Open</Field></Method>" +
                "<Method ID='3' Cmd='Delete'><Field Name='ID'>3</Field></Method>"), CancellationToken.None);

            // The test expects every one of the three result rows to carry the 0x00000000 code.
            Assert.Equal(3, result.ChildNodes.Cast<XmlNode>().Count(r => r["ErrorCode"].InnerText == "0x00000000"));
            Assert.Equal("Five", this.Lists.LoadItemById(tasks, "5", tasks.Fields, CancellationToken.None)["Title"]);
            Assert.Equal("Open", this.Lists.LoadItemById(tasks, "2", tasks.Fields, CancellationToken.None)["Status"]);
            // A deleted id makes LoadItemById return null instead of throwing.
            Assert.Null(this.Lists.LoadItemById(tasks, "3", tasks.Fields, CancellationToken.None));
        }

        [Fact]
        public void Document_is_checked_out_checked_in_with_a_comment_and_a_check_out_undone()
        {
            ISPList documents = this.LoadList("Documents");
            // Both items are loaded before any change, so beta keeps the checked-out state it had
            // in the seed.
            ISPItem alpha = this.Lists.LoadItem(documents, "Shared Documents/Plans/a.docx", documents.Fields, CancellationToken.None);
            ISPItem beta = this.Lists.LoadItem(documents, "Shared Documents/Plans/b.docx", documents.Fields, CancellationToken.None);

            // Check-out takes an absolute URL, and a fresh load of the same item shows it checked
            // out.
            Assert.True(this.Lists.CheckOutFile(documents, this.server.Url + "/Shared Documents/Plans/a.docx", false, CancellationToken.None));
            Assert.True(this.Lists.LoadItem(documents, alpha.FileRef, documents.Fields, CancellationToken.None).CheckedOut);
            // Check-in takes the loaded item with a comment and the value 1; the stored item below
            // ends at version 2.0.
            Assert.True(this.Lists.CheckInFile(documents, alpha, "reviewed", "1", CancellationToken.None));
            Assert.True(beta.CheckedOut);
            // The seed-checked-out file is released without checking it in, which clears its
            // CheckoutUser.
            Assert.True(this.Lists.UndoCheckOutFile(documents, beta, CancellationToken.None));

            // Reads the server's own stored state, bypassing the services. The first list of the
            // root web is the document library, and its items include files inside folders.
            var plans = this.server.Site.RootWeb.Lists[0].Items;
            var storedAlpha = plans.Single(i => i.FileRef == "/Shared Documents/Plans/a.docx");
            Assert.Equal("reviewed", storedAlpha["_CheckinComment"]);
            Assert.Equal("2.0", storedAlpha["_UIVersionString"]);
            Assert.Null(storedAlpha["CheckoutUser"]);
            Assert.Null(plans.Single(i => i.FileRef == "/Shared Documents/Plans/b.docx")["CheckoutUser"]);
        }

        [Fact]
        public void Attachments_are_listed_added_and_deleted()
        {
            ISPList tasks = this.LoadList("Tasks");
            ISPItem one = this.Lists.LoadItemById(tasks, "1", tasks.Fields, CancellationToken.None);
            // Adding an attachment goes straight to the Lists web service, while the list service
            // is used here only to list and delete.
            var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();

            // The first seeded task has two attachments.
            Assert.Equal(2, this.Lists.LoadAttachments(tasks, one, CancellationToken.None).Count);
            using (var lists = locator.GetService<Lists>(tasks.NavigationModel.WebServiceContract, CancellationToken.None, true, true))
            {
                lists.AddAttachment(tasks.Id.ToString(), one.Id, "z.txt", Encoding.UTF8.GetBytes("zed"));
            }

            var attachments = this.Lists.LoadAttachments(tasks, one, CancellationToken.None);
            Assert.Equal(3, attachments.Count);
            // The attachment is chosen by its URL ending. The remaining two stay in the order they
            // were added, y.txt first and then the new z.txt.
            Assert.True(this.Lists.DeleteAttachment(tasks, one, attachments.First(a => a.Url.EndsWith("/x.txt")), CancellationToken.None));
            Assert.Equal(new[] { "/y.txt", "/z.txt" }, this.Lists.LoadAttachments(tasks, one, CancellationToken.None).Select(a => a.Url.Substring(a.Url.LastIndexOf('/'))).ToArray());
        }

        [Fact]
        public void Content_types_of_a_library_carry_their_document_template()
        {
            ISPList documents = this.LoadList("Documents");

            var contentTypes = this.Lists.LoadContentTypes(documents, CancellationToken.None);

            Assert.Equal(new[] { "Document", "Folder" }, contentTypes.Select(c => c.Name).ToArray());
            // The seed gives only the template file name, and it comes back prefixed with the
            // library's folder.
            Assert.Equal("/Shared Documents/memo.dotx", contentTypes.First().DocumentTemplate);
        }

        [Fact]
        public void Keyword_search_and_recent_documents_find_the_matching_documents()
        {
            ISPList documents = this.LoadList("Documents");

            // The keyword matches a.docx and b.docx, whose content holds it, while the
            // spreadsheet's content does not.
            var found = this.Lists.FindItems(documents, new SPSearchCriteria("plan", 10), CancellationToken.None);
            var recent = this.Lists.GetRecentDocuments(this.server.Url, CancellationToken.None);

            Assert.Equal(new[] { "Alpha", "Beta" }, found.Cast<ISPSearchResult>().Select(r => r.Title).OrderBy(t => t).ToArray());
            // Both result lists are sorted before comparing because their order is not relied on.
            Assert.Equal(new[] { "a.docx", "b.docx" }, recent.Select(d => (string)d["Filename"]).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void Library_is_extended_to_a_mail_library()
        {
            // The navigation node's InternalName holds the list id as a GUID string, which
            // Guid.Parse turns into the id these calls take.
            var library = this.ListNode("Documents");
            var mappings = new XmlDocument();
            // Two text fields are mapped, both marked Generate TRUE; only their display names are
            // checked after the extension.
            mappings.LoadXml("<FieldMappings><Field Type='Text' Name='EmailFrom' DisplayName='From' Generate='TRUE' AddToDefaultView='TRUE' /><Field Type='Text' Name='EmailSubject' DisplayName='Subject' Generate='TRUE' AddToDefaultView='FALSE' /></FieldMappings>");

            Assert.True(this.Lists.CheckPermissions(this.server.Url, Guid.Parse(library.InternalName), PermissionKind.ManageLists, CancellationToken.None));
            // Permission to manage lists is checked first; the extension then adds the mapped
            // fields to the library.
            Assert.True(this.Lists.ExtendToMailLibrary(this.server.Url, Guid.Parse(library.InternalName), mappings, CancellationToken.None));

            // The list is loaded again so its Fields reflect the fields the extension added.
            ISPList list = this.LoadList("Documents");
            Assert.Equal("From", list.Fields["EmailFrom"].DisplayName);
            Assert.Equal("Subject", list.Fields["EmailSubject"].DisplayName);
        }

        [Fact]
        public void Document_uploaded_with_put_downloads_back_byte_for_byte()
        {
            ISPList documents = this.LoadList("Documents");
            var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();
            // The data holds bytes above 127 and a CR LF pair, so any text decoding or line-ending
            // change would fail the byte comparison.
            var data = new byte[] { 0, 1, 2, 250, 251, 252, 13, 10 };
            var url = new Uri(this.server.Url + "/Shared Documents/Reports/q1.bin");

            // Upload and download each use their own client from the locator, disposed after its
            // single call.
            using (var client = locator.GetServiceClient(documents.NavigationModel.WebServiceContract, CancellationToken.None, true, true))
            {
                client.UploadData(url, "PUT", data);
            }

            using (var client = locator.GetServiceClient(documents.NavigationModel.WebServiceContract, CancellationToken.None, true, true))
            {
                Assert.Equal(data, client.DownloadData(url));
            }

            // The uploaded file also shows up as a list item in the Reports folder.
            Assert.NotNull(this.Lists.LoadItem(documents, "Shared Documents/Reports/q1.bin", documents.Fields, CancellationToken.None));
        }

        [Fact]
        public void Unknown_list_and_failed_batch_row_take_their_error_paths()
        {
            ISPList tasks = this.LoadList("Tasks");
            var unknown = this.ListNode("Tasks");
            // A new random GUID matches no list in the seed, so loading it must throw; ThrowsAny
            // accepts any exception type.
            unknown.InternalName = Guid.NewGuid().ToString();
            ISPList list;
            ISPView defaultView;
            ISPViewCollection views;

            Assert.ThrowsAny<Exception>(() => this.Lists.LoadList(unknown, null, true, false, out list, out defaultView, out views, CancellationToken.None));

            // OnError Continue lets the second row run after the first fails on an id that does
            // not exist.
            var result = this.Lists.UpdateListItems(tasks, Batch(
                "<Method ID='1' Cmd='Update'><Field Name='ID'>99</Field><Field Name='Title'>Gone</Field></Method>" +
                "<Method ID='2' Cmd='Update'><Field Name='ID'>1</Field><Field Name='Title'>Uno</Field></Method>"), CancellationToken.None);
            // Error codes come back one per row in batch order: the missing item's code first,
            // then 0x00000000 for task 1.
            Assert.Equal(new[] { "0x81020016", "0x00000000" }, result.ChildNodes.Cast<XmlNode>().Select(r => r["ErrorCode"].InnerText).ToArray());
        }

        [Fact]
        public void Forms_site_signs_in_with_the_right_password_and_refuses_a_wrong_one()
        {
            // The Replace inserts forms sign-in attributes into the Site element and starts a
            // second server, stopped by the using block.
            using (var forms = SharePointStandInHost.Start(Seed.Replace("<Site ", "<Site Authentication='Forms' FormsUser='bob' FormsPassword='s3cret' ")))
            {
                var locator = ServiceLocator.Current.GetInstance<IWebServiceLocator>();

                // The wrong password fails while the service is being obtained, before any call is
                // made on it.
                Assert.Throws<UnauthorizedAccessException>(() => locator.GetService<Lists>(Contract(forms.Url, "bob", "wrong"), CancellationToken.None, true, false));

                using (var lists = locator.GetService<Lists>(Contract(forms.Url, "bob", "s3cret"), CancellationToken.None, true, false))
                {
                    Assert.Equal("Tasks", lists.GetList("Tasks").Attributes["Title"].Value);
                }
            }
        }

        private static WebServiceContract Contract(string url, string user, string password)
        {
            // Both credential strings are passed as BSTRs made with Marshal.StringToBSTR, which is
            // the form WebServiceCredential takes.
            return new WebServiceContract(url, new WebServiceCredential { Username = Marshal.StringToBSTR(user), Password = Marshal.StringToBSTR(password) });
        }

        private static XmlNode Batch(string methods)
        {
            // Builds a Batch element with OnError set to Continue and the method rows as its inner
            // XML. The element is returned without being appended to its document.
            var document = new XmlDocument();
            var batch = document.CreateElement("Batch");
            batch.SetAttribute("OnError", "Continue");
            batch.InnerXml = methods;
            return batch;
        }

        /// <summary>The navigation node of a list of the root web, as the navigation tree hands it.</summary>
        private ISPNavigationElement ListNode(string title)
        {
            // Single throws unless exactly one child of the root web has the given title.
            var web = this.Navigation.LoadWebNode(new Uri(this.server.Url), CancellationToken.None);
            return this.Navigation.LoadWebElementChildren(web, true, true, true, true, new List<string>(), CancellationToken.None).Single(c => c.DisplayName == title);
        }

        private ISPList LoadList(string title)
        {
            ISPList list;
            ISPView defaultView;
            ISPViewCollection views;
            // Only the list is returned; the default view and the views collection are discarded.
            this.Lists.LoadList(this.ListNode(title), null, true, false, out list, out defaultView, out views, CancellationToken.None);
            return list;
        }
    }
}
