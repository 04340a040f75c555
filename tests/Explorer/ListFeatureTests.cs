/*
 * Runs the SharePoint explorer's list features end to end against an in-process SharePoint server
 * seeded from XML; each test gets its own server, scratch folder and composition. The constructor
 * starts the server, creates the folder and registers the features, services and dialog view
 * models. OpenList drives a ListWorkspaceViewModel as the navigation does, and pumps the
 * dispatcher until the list, its default view's items, its views and its content types have
 * loaded. Tests then run features through RunFeatureCommand, or call dialog view models and
 * services in the order their views would. PumpUntil waits for asynchronous completions, and
 * outcomes are checked on the server's in-memory site.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
using DALTETEC.GARSALIX.SharePointExplorer.List;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Utilities;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.IssueResolver;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.CommentsEditor;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.Confirmation;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.Progress;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Services;
using DALTETEC.GARSALIX.Outlook.Utilities;
using DALTETEC.GARSALIX.Tests.SharePoint;
using OutlookHost;
using SharePointStandIn;
using Xunit;
using ConfigurationProvider = DALTETEC.GARSALIX.SharePointExplorer.ConfigurationProvider;
using ViewNames = DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewNames;

namespace DALTETEC.GARSALIX.Tests.Explorer
{
    /// <summary>
    /// The list features as the item menu raises them: ListViewModel.RunFeatureCommand with the feature's id, against the
    /// SharePoint stand-in. The explorer's CompositionProvider registers WPF views too, which cannot load under Mono, so
    /// the features, services and dialog view models are registered here as it registers them. The dialogs' own views
    /// (and the view type names the features pass to ShowDialogCommand) are WPF: where a feature opens one, the test
    /// goes on with the dialog's view model as the view binds it.
    /// </summary>
    public class ListFeatureTests : IDisposable
    {
        /// <summary>
        /// One site holds a document library, Docs, with five files, and a list, Contacts, with two
        /// items. Draft.docx is checked out to the current user (UserId 7) and Locked.docx to user
        /// 9, so check-out availability differs between them. Category is the editable text field
        /// that the property-copy test fills.
        /// </summary>
        private const string Seed =
            "<Site Title='Team' UserId='7' UserLogin='i:0#.w|contoso\\alice' UserTitle='Alice Smith' UserAccount='contoso\\alice'>" +
            "<Web Url='/' Title='Team' Id='{5B7E2D8A-1C4F-4E7A-9C2B-3D1A6F0E9B11}'>" +
            "<List Title='Docs' Url='Docs' Template='101' Id='{0C3A9E11-2B7D-4F55-8E61-7A2C4D9B1E01}'>" +
            "<Field Name='Category' Type='Text' DisplayName='Category' />" +
            "<Field Name='ID' Type='Counter' DisplayName='ID' ReadOnly='TRUE' /><Field Name='FileRef' Type='Lookup' DisplayName='URL Path' ReadOnly='TRUE' />" +
            "<View DisplayName='All Documents' Url='/Docs/Forms/AllItems.aspx' DefaultView='TRUE'>" +
            "<ViewFields><FieldRef Name='LinkFilename' /><FieldRef Name='Category' /></ViewFields><RowLimit Paged='TRUE'>30</RowLimit></View>" +
            "<ContentType ID='0x0101' Name='Document' />" +
            "<File Name='Budget.xlsx' Title='Budget' Content='budget figures' />" +
            "<File Name='Plan.docx' Title='Plan' Content='plan text' />" +
            "<File Name='Notes.txt' Title='Notes' Content='notes' />" +
            "<File Name='Draft.docx' Title='Draft' CheckoutUser='7;#Alice Smith' Content='draft' />" +
            "<File Name='Locked.docx' Title='Locked' CheckoutUser='9;#Bob Jones' Content='locked' />" +
            "</List>" +
            "<List Title='Contacts' Url='Lists/Contacts' Template='100' Id='{6E2F1A33-4C8B-4D0E-A7F2-9B3C5E1D2A02}'>" +
            "<View DisplayName='All Items' Url='/Lists/Contacts/AllItems.aspx' DefaultView='TRUE'>" +
            "<ViewFields><FieldRef Name='LinkTitle' /></ViewFields><RowLimit Paged='TRUE'>30</RowLimit></View>" +
            "<ContentType ID='0x01' Name='Item' /><Item ID='1' Title='Contoso' /><Item ID='2' Title='Fabrikam' /></List>" +
            "</Web></Site>";

        private readonly SharePointServer server;
        private readonly string folder;
        /// <summary>
        /// Counts dispatcher rounds that ended in a failure to load a Presentation assembly.
        /// OpenList compares it before and after loading to know that the items' completion has
        /// run.
        /// </summary>
        private int wpfSteps;

        public ListFeatureTests()
        {
            // xUnit creates a new instance for each test, so every test gets a freshly seeded
            // server. Features that delete or check out documents therefore cannot affect the next
            // test.
            this.server = SharePointStandInHost.Start(Seed);
            // A unique folder name keeps repeated runs apart. Dispose deletes the folder
            // recursively, since downloads and upload sources are written inside it.
            this.folder = Path.Combine(Path.GetTempPath(), "garsalix-features-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.folder);
            Compose();
        }

        public void Dispose()
        {
            // Completions still queued run against this test's site, not the next test's.
            var drained = DateTime.UtcNow.AddMilliseconds(300);
            PumpUntil(() => DateTime.UtcNow > drained);
            // The server is stopped only after the drain, so late completions still find it
            // running.
            this.server.Dispose();
            Directory.Delete(this.folder, true);
        }

        private static void Compose()
        {
            // The features are added as several IListFeature registrations and the services as
            // singletons. The dialog view models are registered without a creation policy.
            var container = TestComposition.ComposeSharePoint();

            var explorer = typeof(IListFeatureService).Assembly;
            container.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);
            container.RegisterType(typeof(IListFeature), typeof(CopyHyperlinksFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IClipboardService), typeof(ClipboardService), CreationPolicy.Singleton);
            container.RegisterType(typeof(IListFeature), typeof(DeleteFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IDeleteService), typeof(DeleteService), CreationPolicy.Singleton);
            container.RegisterType(typeof(DeleteDialogViewModel));
            container.RegisterType(typeof(IListFeature), typeof(DownloadDocumentsFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IDownloadService), typeof(DownloadService), CreationPolicy.Singleton);
            container.RegisterType(typeof(DownloadWindowViewModel));
            container.RegisterType(typeof(IListFeature), typeof(EmailDocumentsFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IListFeature), typeof(EmailHyperlinkFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IEmailService), typeof(EmailService), CreationPolicy.Singleton);
            container.RegisterType(typeof(IUploadService), typeof(UploadService), CreationPolicy.Singleton);
            container.RegisterType(typeof(IUploadPathUtility), typeof(UploadPathUtility), CreationPolicy.Singleton);
            container.RegisterType(typeof(IListFeature), typeof(CheckInDocumentsFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IListFeature), typeof(CheckOutDocumentsFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IListFeature), typeof(DiscardCheckOutDocumentsFeature), CreationPolicy.Singleton);
            container.RegisterType(typeof(IVersioningService), typeof(VersioningService), CreationPolicy.Singleton);
            container.RegisterType(typeof(VersioningDialogViewModel));
            container.RegisterType(typeof(VersioningSessionViewModel));
            container.RegisterType(typeof(CommentsEditorViewModel));
            container.RegisterType(typeof(ConfirmationViewModel));
            container.RegisterType(typeof(ProgressViewModel));
            // These types are reached by their full names in the explorer assembly.
            // Assembly.GetType returns null for a name it does not find, which would break the
            // registration.
            container.RegisterType(typeof(IListFeatureService), explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.Services.ListFeatureService"), CreationPolicy.Singleton);
            container.RegisterType(explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.IListFieldProviderService"), explorer.GetType("DALTETEC.GARSALIX.SharePointExplorer.List.Services.ListFieldProviderService"), CreationPolicy.Singleton);
            container.RegisterType(typeof(INavigationChangeNotificationService), typeof(NavigationChangeNotificationService), CreationPolicy.Singleton);
            // Run is called only after every type is registered. The upload test later reads the
            // explorer's ConfigurationProvider from this configuration service.
            container.GetInstance<IConfigurationService>().Run();
        }

        /// <summary>
        /// Runs the dispatcher (where the async commands complete) until the condition holds. A completion that reaches
        /// WPF (PresentationCore, which Mono lacks) is counted in <see cref="wpfSteps"/> and the pump goes on.
        /// </summary>
        private void PumpUntil(Func<bool> condition)
        {
            // After twenty seconds the loop stops, and the final assertion fails if the condition
            // is still false.
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < end)
            {
                var frame = new DispatcherFrame();
                // Each round queues a Background callback that stops the frame. PushFrame
                // therefore processes whatever is queued ahead of it and then returns.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                try
                {
                    Dispatcher.PushFrame(frame);
                }
                catch (Exception error) when ((error.InnerException ?? error) is FileNotFoundException && error.ToString().Contains("Presentation"))
                {
                    // The filter admits only a FileNotFoundException, thrown directly or as an
                    // inner exception, whose text names a Presentation assembly. Any other
                    // exception leaves PumpUntil and fails the test.
                    this.wpfSteps++;
                }

                // The short pause lets work on other threads progress between rounds.
                Thread.Sleep(10);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// Opens a list in a workspace as the navigation tree does, lets it load as the workspace's view starts it, then
        /// selects the named items as the user does.
        /// </summary>
        private ListViewModel OpenList(string title, string id, string url, params string[] selected)
        {
            // The navigation element is built as the tree builds it for a list. Its contract
            // points at the test server's URL with the trailing slash removed.
            var navigation = new SPNavigationElement
            {
                Type = SPNavigationElementType.List,
                DisplayName = title,
                ListName = title,
                InternalName = id,
                Url = url,
                RootFolderUrl = url,
                WebServiceContract = new WebServiceContract(this.server.Url.TrimEnd('/'))
            };
            var workspace = new ListWorkspaceViewModel();
            workspace.NavigateCommand.Execute(navigation);
            var list = workspace.List;

            // The list, its default view with its items, its views and content types load in turn; the items' completion
            // ends in CommandManager (WPF), counted by the pump.
            var steps = this.wpfSteps;
            list.LoadCommand.Execute(null);
            // Waits either for an error, which is checked next, or for everything to be loaded
            // together with at least one new WPF failure since steps was read; that failure marks
            // the items' completion.
            PumpUntil(() => list.Error != null || (this.wpfSteps > steps && list.SelectedView != null && !list.SelectedView.IsBusy
                && list.SelectedView.Items.Count > 0 && list.Views != null && list.ContentTypes != null));
            Assert.Null(list.Error);
            foreach (var item in list.SelectedView.Items)
            {
                // Selection compares file names: the FileRef /Docs/Plan.docx gives Plan.docx.
                // Items not named are explicitly deselected.
                item.IsSelected = selected.Contains(Path.GetFileName(item.SPItem.FileRef));
            }

            return list;
        }

        private ListViewModel OpenDocs(params string[] selected)
        {
            return this.OpenList("Docs", "{0C3A9E11-2B7D-4F55-8E61-7A2C4D9B1E01}", "/Docs", selected);
        }

        private ItemModel Document(string name)
        {
            ListModel list;
            // Looks an item up by its server-relative FileRef. It returns null once the item is
            // gone, which the delete assertions rely on.
            return this.server.Site.FindItem("/Docs/" + name, out list);
        }

        [Fact]
        public void Download_saves_the_selected_documents_and_an_existing_name_stops_on_its_issue()
        {
            // Three documents are selected. A folder named Notes.txt is then created in the target
            // folder, so the third download hits an existing name and raises an issue.
            var list = this.OpenDocs("Budget.xlsx", "Plan.docx", "Notes.txt");
            Assert.True(list.RunFeatureCommand.CanExecute(BuiltInListFeatureId.DownloadDocuments));

            // The feature asks for the folder (WinForms FolderBrowserDialog) and shows the DownloadWindow (WPF), whose
            // Loaded trigger runs the view model's LoadCommand: the same steps with the chosen folder.
            Directory.CreateDirectory(Path.Combine(this.folder, "Notes.txt"));
            var window = ServiceLocator.Current.GetInstance<DownloadWindowViewModel>();
            window.CreateDownloadItems(list.SelectedView.GetSelectedSPFiles(), list.SPList.NavigationModel.WebServiceContract, this.folder);
            var closed = false;
            // The close command is replaced so the test can see whether the window asked to close.
            window.CloseCommand = new DALTETEC.GARSALIX.Infrastructure.MVVM.Command(p => closed = true);
            window.LoadCommand.Execute(null);

            // By the time the issue appears, the first two files are already on disk.
            PumpUntil(() => window.CurrentIssue != null);
            Assert.Equal("budget figures", File.ReadAllText(Path.Combine(this.folder, "Budget.xlsx")));
            Assert.Equal("plan text", File.ReadAllText(Path.Combine(this.folder, "Plan.docx")));
            Assert.Equal("Notes", window.CurrentIssue.Title);
            Assert.False(closed);

            // Ignoring the only issue ends the run. The window closes, and all three items count
            // as handled, the ignored one included.
            window.IgnoreIssueCommand.Execute(null);
            Assert.True(closed);
            Assert.Equal(3, window.DownloadItemsCount);
            Assert.Equal(3, window.DownloadedItemsCount);
        }

        [Fact]
        public void Delete_waits_for_the_confirmation_then_deletes_the_selected_items()
        {
            var list = this.OpenDocs("Budget.xlsx", "Plan.docx");
            Assert.True(list.RunFeatureCommand.CanExecute(BuiltInListFeatureId.Delete));

            // DeleteFeature (first commit) names the DeleteDialog by typeof(DeleteDialog).FullName, which loads the WPF view:
            // under Mono the call stops there. The dialog's Loaded trigger hands its view model the list (the dialog host's
            // DataContext).
            var error = Assert.ThrowsAny<FileNotFoundException>(() => list.RunFeatureCommand.Execute(BuiltInListFeatureId.Delete));
            Assert.Contains("PresentationFramework", error.Message);
            // The view model is resolved as the view would get it, and LoadCommand receives the
            // list as its parameter.
            var dialog = ServiceLocator.Current.GetInstance<DeleteDialogViewModel>();
            dialog.LoadCommand.Execute(list);
            // The count of 2 comes from the two selected documents.
            Assert.Equal(2, dialog.ItemsCount);
            // For one second the pump ends on the deadline rather than on a deletion. This shows
            // that nothing is deleted before the user confirms.
            var waited = DateTime.UtcNow.AddSeconds(1);
            PumpUntil(() => dialog.DeletedItemsCount > 0 || DateTime.UtcNow > waited);
            Assert.Equal(0, dialog.DeletedItemsCount);
            Assert.NotNull(this.Document("Budget.xlsx"));
            Assert.NotNull(this.Document("Plan.docx"));

            // After confirming, only the two selected documents go, Notes.txt stays, and the
            // command cannot run a second time.
            dialog.ConfirmCommand.Execute(null);
            PumpUntil(() => dialog.DeletedItemsCount == 2);
            Assert.Null(this.Document("Budget.xlsx"));
            Assert.Null(this.Document("Plan.docx"));
            Assert.NotNull(this.Document("Notes.txt"));
            Assert.False(dialog.ConfirmCommand.CanExecute(null));
        }

        [Fact]
        public void Upload_fixes_an_invalid_name_replaces_an_existing_file_and_copies_properties_to_the_next_item()
        {
            var list = this.OpenDocs();
            // The dropped tree covers three cases: Plan.docx clashes with a seeded document,
            // Bad*Name.txt holds a character the fixed name must lose, and Reports holds Q1.txt
            // inside a new folder.
            var source = Path.Combine(this.folder, "dropped");
            Directory.CreateDirectory(Path.Combine(source, "Reports"));
            File.WriteAllText(Path.Combine(source, "Plan.docx"), "new plan");
            File.WriteAllText(Path.Combine(source, "Bad*Name.txt"), "bad name");
            File.WriteAllText(Path.Combine(source, "Reports", "Q1.txt"), "first quarter");

            // A drop or a paste shows the UploadDialog (WPF) with the dropped paths as DialogData; its loader, issue
            // resolver and uploader steps (whose view models name their WPF views) call the upload service so, the issue
            // resolver choosing the prefered action of each issue type.
            var service = ServiceLocator.Current.GetInstance<IUploadService>();
            var resolver = new IssueResolverViewModel();
            var context = new UploadContext { SPList = list.SPList, Data = new StringCollection { Path.Combine(source, "Bad*Name.txt"), Path.Combine(source, "Plan.docx"), Path.Combine(source, "Reports") } };

            // UploadService.LoadItems walks the dropped paths with the Win32 long-path API (kernel32): the same items, built
            // here with the framework's file API.
            var items = new UploadItemCollection();
            var configuration = ServiceLocator.Current.GetInstance<IConfigurationService>().GetConfigurationProvider<ConfigurationProvider>();
            // Upload is called in collection order, so the Reports folder comes before Q1.txt,
            // which names it as its parent.
            var reports = new UploadFolderItem(Path.Combine(source, "Reports"), configuration.UploadFolderDefaultName, "Docs", null);
            items.Add(new UploadFileItem(Path.Combine(source, "Bad*Name.txt"), configuration.UploadFileDefaultName, "Docs", null));
            items.Add(new UploadFileItem(Path.Combine(source, "Plan.docx"), configuration.UploadFileDefaultName, "Docs", null));
            items.Add(reports);
            items.Add(new UploadFileItem(Path.Combine(source, "Reports", "Q1.txt"), configuration.UploadFileDefaultName, "Docs", reports));
            var found = new List<UploadIssueType>();
            // Each pass fixes its issues before the next issue type is looked up.
            foreach (var issueType in new[] { UploadIssueType.InvalidName, UploadIssueType.InvalidPath, UploadIssueType.FolderExists, UploadIssueType.FileExists })
            {
                // Replace keeps the item and drops its issue; the others are fixed by the service.
                var issues = service.GetIssues(context, items, issueType, CancellationToken.None);
                var toFix = new UploadIssueCollection();
                foreach (IUploadIssue issue in issues)
                {
                    found.Add(issue.Type);
                    issue.Action = resolver.GetPreferedActionForIssueType(issueType);
                    if (issue.Action != UploadIssueAction.Replace)
                    {
                        toFix.Add(issue);
                    }
                }

                // Every issue handed to FixIssues must come back fixed. When nothing needed
                // fixing, the empty collection passes the check trivially.
                Assert.All(service.FixIssues(context, items, toFix, CancellationToken.None), issue => Assert.True(issue.IsFixed));
            }

            foreach (IUploadItem item in items)
            {
                service.Upload(context, item, CancellationToken.None);
            }

            // Apart from invalid names, only the existing Plan.docx is reported.
            Assert.Equal(new[] { UploadIssueType.FileExists }, found.Where(t => t != UploadIssueType.InvalidName).ToArray());
            Assert.Equal("new plan", System.Text.Encoding.UTF8.GetString(this.Document("Plan.docx").Content));
            Assert.Equal("first quarter", System.Text.Encoding.UTF8.GetString(this.Document("Reports/Q1.txt").Content));
            Assert.True(this.Document("Reports").IsFolder);
            // The fixed name is read back from the item, and the document stored under that name
            // must hold the original content.
            var fixedName = items.Cast<IUploadItem>().Single(i => i.LocalPath.EndsWith("Bad*Name.txt")).Name;
            Assert.DoesNotContain("*", fixedName);
            Assert.Equal("bad name", System.Text.Encoding.UTF8.GetString(this.Document(fixedName).Content));

            // The properties editor: the edit form (IE) of the first document saves its properties; copying them to the next
            // document goes through the service.
            var plan = items.Cast<IUploadItem>().Single(i => i.Name == "Plan.docx");
            var next = items.Cast<IUploadItem>().Single(i => i.Name == "Q1.txt");
            // Category is set on the server after the upload. GetSPItemById then reads the item
            // back with only the ID and Category fields.
            this.Document("Plan.docx").Values["Category"] = "Report";
            var fields = new SPFieldCollection { list.SPList.Fields["ID"], list.SPList.Fields["Category"] };
            plan.ListItem = service.GetSPItemById(context, plan, fields, CancellationToken.None);
            // The only thing checked here is that Category reaches Q1.txt on the server.
            service.CopyFileProperties(context, plan, next, false, CancellationToken.None);
            Assert.Equal("Report", this.Document("Reports/Q1.txt")["Category"]);
        }

        /// <summary>
        /// Runs a versioning feature as the item menu raises it and follows the VersioningDialog as its views bind it: the
        /// dialog's Loaded trigger hands its view model the list (the dialog host's DataContext), each step's view hands its
        /// view model the dialog's session; a confirmation is accepted.
        /// </summary>
        private VersioningSessionViewModel RunVersioning(ListViewModel list, string featureId)
        {
            // The feature only names the dialog through list.DialogName. The asserted name is the
            // view type's full name, and that view is never loaded.
            list.RunFeatureCommand.Execute(featureId);
            Assert.Equal("DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.VersioningDialog", list.DialogName);
            var dialog = ServiceLocator.Current.GetInstance<VersioningDialogViewModel>();
            dialog.LoadCommand.Execute(list);
            // A confirmation step shows for some runs. It is accepted through the view model that
            // the confirmation view would bind.
            if (ViewNames.ConfirmationView.Equals(dialog.CurrentViewName))
            {
                var confirmation = ServiceLocator.Current.GetInstance<ConfirmationViewModel>();
                confirmation.LoadCommand.Execute(dialog.Session);
                confirmation.ConfirmVersioningCommand.Execute(null);
            }

            Assert.Equal(ViewNames.ProgressView, dialog.CurrentViewName);
            // The progress view model gets the dialog's session, as the progress view would hand
            // it over.
            ServiceLocator.Current.GetInstance<ProgressViewModel>().LoadCommand.Execute(dialog.Session);
            return dialog.Session;
        }

        [Fact]
        public void Check_out_check_in_with_a_comment_and_discard_reach_the_documents()
        {
            var list = this.OpenDocs("Budget.xlsx", "Plan.docx");
            // None of the selected documents is checked out yet, so check in is not offered.
            Assert.False(list.RunFeatureCommand.CanExecute(BuiltInListFeatureId.CheckInDocuments));
            this.RunVersioning(list, BuiltInListFeatureId.CheckOutDocuments);
            // DialogName returns to null once the dialog has closed after its progress.
            PumpUntil(() => list.DialogName == null);
            // Both documents now carry the current user's id 7 as their checkout user.
            Assert.Equal("7;#Alice Smith", this.Document("Budget.xlsx")["CheckoutUser"]);
            Assert.Equal("7;#Alice Smith", this.Document("Plan.docx")["CheckoutUser"]);

            // Check in: the progress view asks the comments editor for the comment, then goes on.
            list = this.OpenDocs("Budget.xlsx");
            // Reopening the list reloads the check-out state: Budget.xlsx is now checked out, so
            // check out is no longer offered.
            Assert.False(list.RunFeatureCommand.CanExecute(BuiltInListFeatureId.CheckOutDocuments));
            var session = this.RunVersioning(list, BuiltInListFeatureId.CheckInDocuments);
            PumpUntil(() => ViewNames.CommentsEditorView.Equals(session.Dialog.CurrentViewName));
            var comments = ServiceLocator.Current.GetInstance<CommentsEditorViewModel>();
            comments.LoadCommand.Execute(session);
            comments.Comment = "reviewed";
            comments.CheckInCommand.Execute(null);
            // The progress view model is loaded again with the same session, as the progress view
            // would be once the editor hands back.
            ServiceLocator.Current.GetInstance<ProgressViewModel>().LoadCommand.Execute(session);
            PumpUntil(() => list.DialogName == null);
            Assert.Null(this.Document("Budget.xlsx")["CheckoutUser"]);
            // The comment typed in the editor is stored in the document's _CheckinComment field.
            Assert.Equal("reviewed", this.Document("Budget.xlsx")["_CheckinComment"]);

            // Plan.docx is still checked out from the first step, so discarding it clears its
            // checkout user.
            this.RunVersioning(this.OpenDocs("Plan.docx"), BuiltInListFeatureId.DiscardCheckOutDocuments);
            PumpUntil(() => this.Document("Plan.docx")["CheckoutUser"] == null);
        }

        [Fact]
        public void Check_out_of_a_document_checked_out_to_someone_else_takes_the_error_path()
        {
            // Checked out when the list loaded: the item menu hides check out.
            var list = this.OpenDocs("Locked.docx");
            // In the seed, Locked.docx is checked out to user 9.
            Assert.False(list.RunFeatureCommand.CanExecute(BuiltInListFeatureId.CheckOutDocuments));

            // Checked out by someone else after the list loaded: SharePoint answers false and the progress view shows the
            // issue resolver (ignore or try again).
            list = this.OpenDocs("Notes.txt");
            // This change on the server comes after the list has loaded, so check out is still
            // offered.
            this.Document("Notes.txt")["CheckoutUser"] = "9;#Bob Jones";
            var session = this.RunVersioning(list, BuiltInListFeatureId.CheckOutDocuments);
            PumpUntil(() => session.HasError);
            Assert.Equal(ViewNames.IssueResolverView, session.Dialog.CurrentViewName);
            // The other user's checkout is left unchanged on the server.
            Assert.Equal("9;#Bob Jones", this.Document("Notes.txt")["CheckoutUser"]);

            // Checked in together after they were deleted on the server: loading them fails and the progress view shows
            // the issue resolver.
            list = this.OpenDocs("Budget.xlsx", "Plan.docx");
            // The documents are first checked out to the current user, so check in is offered when
            // the list is opened again.
            this.RunVersioning(list, BuiltInListFeatureId.CheckOutDocuments);
            PumpUntil(() => list.DialogName == null);
            list = this.OpenDocs("Budget.xlsx", "Plan.docx");
            ListModel library;
            this.server.Site.FindItem("/Docs/Budget.xlsx", out library);
            // Both items are removed from the library's in-memory list after the list has loaded,
            // so the feature works on items the server no longer has.
            library.Items.RemoveAll(item => item.FileRef == "/Docs/Budget.xlsx" || item.FileRef == "/Docs/Plan.docx");
            session = this.RunVersioning(list, BuiltInListFeatureId.CheckInDocuments);
            PumpUntil(() => session.HasError);
            Assert.Equal(ViewNames.IssueResolverView, session.Dialog.CurrentViewName);
        }

        [Fact]
        public void E_mail_hyperlinks_open_a_mail_with_a_link_to_each_selected_document()
        {
            var outlook = new MailCapturingOutlook();
            // MapiUtility hands the feature this capturing Outlook, so every mail it creates can
            // be inspected.
            MapiUtility.Current.SetApplication(outlook);
            var list = this.OpenDocs("Budget.xlsx", "Plan.docx");
            Assert.True(list.RunFeatureCommand.CanExecute(BuiltInListFeatureId.CopyHyperlinks));

            list.RunFeatureCommand.Execute(BuiltInListFeatureId.EmailHyperlinks);

            // The links stand inside the new mail's body.
            var mail = outlook.Mails.Single();
            // The first mail has the body from the base CreateItem, with an upper-case BODY tag.
            // The pattern spans lines to take everything between the tags.
            var body = Regex.Match(mail.HTMLBody, "<BODY>(.*)</BODY>", RegexOptions.Singleline).Groups[1].Value;
            var root = this.server.Url.TrimEnd('/');
            Assert.Contains(root + "/Docs/Budget.xlsx", body);
            Assert.Contains(root + "/Docs/Plan.docx", body);
            Assert.True(mail.Inspector.IsDisplayed);

            // Outlook's own new mail: a lower-case body tag with attributes.
            outlook.NewMailHtmlBody = "<html><head></head><body lang=EN-US link=\"#0563C1\"><div class=WordSection1></div></body></html>";
            list.RunFeatureCommand.Execute(BuiltInListFeatureId.EmailHyperlinks);
            mail = outlook.Mails.Last();
            // The mail keeps the head and the body start tag with its attributes. This shows the
            // links are placed inside the body rather than replacing it.
            Assert.StartsWith("<html><head></head><body lang=EN-US link=\"#0563C1\">", mail.HTMLBody);
            body = Regex.Match(mail.HTMLBody, "<body[^>]*>(.*)</body>", RegexOptions.Singleline).Groups[1].Value;
            Assert.Contains(root + "/Docs/Budget.xlsx", body);
            Assert.Contains(root + "/Docs/Plan.docx", body);
        }

        /// <summary>
        /// The in-memory Outlook, keeping the mails it creates.
        /// </summary>
        private sealed class MailCapturingOutlook : OutlookApplication, Microsoft.Office.Interop.Outlook.Application
        {
            public List<OutlookMailItem> Mails = new List<OutlookMailItem>();

            public string NewMailHtmlBody;

            /// <summary>
            /// The class re-implements the interop Application interface, so calls made through
            /// that interface reach this method instead of the base CreateItem it hides.
            /// </summary>
            public new object CreateItem(Microsoft.Office.Interop.Outlook.OlItemType itemType)
            {
                var mail = (OutlookMailItem)base.CreateItem(itemType);
                // When NewMailHtmlBody is set, every new mail starts with that body instead of the
                // base one.
                if (this.NewMailHtmlBody != null)
                {
                    mail.HTMLBody = this.NewMailHtmlBody;
                }
                // Mails are kept in creation order, which the test relies on when it reads them
                // with Single and Last.
                this.Mails.Add(mail);
                return mail;
            }
        }
    }
}
