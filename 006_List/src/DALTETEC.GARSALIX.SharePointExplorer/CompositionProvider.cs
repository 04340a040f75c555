/*
 * Builds the explorer's dependency container and its shared WPF resources. ComposeParts registers
 * configuration, panes, list features with their services and dialogs, the list workspace,
 * navigation, shell, settings and help types: most services and features under a contract
 * interface with an explicit creation policy, views and view models by concrete type with none. It
 * then merges six XAML resource dictionaries into the application's resources.
 * OnCompositionComplete starts the configuration service, resolves several SharePoint, navigation
 * and list services through ServiceLocator.Current, and creates and disposes a BrowserBase. Many
 * list features are registered against the one IListFeature contract, each next to the service and
 * dialog types it comes with.
 */
using System;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Outlook.Settings;
using DALTETEC.GARSALIX.Outlook.TaskPane;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Controls;
using DALTETEC.GARSALIX.SharePoint.Sx;
using DALTETEC.GARSALIX.SharePointExplorer.Help;
using DALTETEC.GARSALIX.SharePointExplorer.List;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Open.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Preview;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Utilities;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Loader;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.PropertiesEditor;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Reporter;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Uploader;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Loader;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.PropertiesEditor;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Reporter;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Views.Uploader;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.CommentsEditor;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.Confirmation;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.CommentsEditor;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.Confirmation;
using DALTETEC.GARSALIX.SharePointExplorer.List.Services;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views.Flyouts;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Services;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views;
using DALTETEC.GARSALIX.SharePointExplorer.Settings;
using DALTETEC.GARSALIX.SharePointExplorer.Settings.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.Settings.Views;
using DALTETEC.GARSALIX.SharePointExplorer.Shell;

namespace DALTETEC.GARSALIX.SharePointExplorer
{
    /// <summary>
    /// Keeps no state of its own: both methods work on the container passed in or on the
    /// process-wide Application.Current and ServiceLocator.Current, so calling ComposeParts twice
    /// would call RegisterType again for every type and add each dictionary a second time.
    /// </summary>
    public sealed class CompositionProvider : ICompositionProvider
    {

        #region ICompositionProvider Members

        /// <summary>
        /// Each RegisterType call gives either a contract and an implementation or a single
        /// concrete type; the CreationPolicy argument sets the lifetime, and calls without one
        /// leave it to the container's default. The resource step at the end needs
        /// Application.Current: in a process with no WPF Application it is null, and the first Add
        /// throws a NullReferenceException after all types are already registered.
        /// </summary>
        public void ComposeParts(ICompositionContainer compositionContainer)
        {
            // configuration
            compositionContainer.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);

            // other services
            compositionContainer.RegisterType(typeof(AppContext), CreationPolicy.Singleton);

            // The three panes are registered by concrete class with CreationPolicy.Shared rather
            // than Singleton, so they are requested as FormPane, PreviewPane or InfoPane directly
            // instead of through an interface.
            compositionContainer.RegisterType(typeof(FormPane), CreationPolicy.Shared);
            compositionContainer.RegisterType(typeof(PreviewPane), CreationPolicy.Shared);
            compositionContainer.RegisterType(typeof(InfoPane), CreationPolicy.Shared);

            // list features
            compositionContainer.RegisterType(typeof(IListFeature), typeof(CopyDocumentsFeature), CreationPolicy.Singleton);
            // Copy, copy-hyperlinks, drag and paste are four separate IListFeature registrations;
            // the ClipboardService registered after them builds the clipboard and drag data.
            compositionContainer.RegisterType(typeof(IListFeature), typeof(CopyHyperlinksFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFeature), typeof(DragDocumentsFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFeature), typeof(PasteDocumentsFeature), CreationPolicy.Singleton);
            // ClipboardService has no fields, so its single instance carries nothing from one call
            // to the next.
            compositionContainer.RegisterType(typeof(IClipboardService), typeof(ClipboardService), CreationPolicy.Singleton);

            compositionContainer.RegisterType(typeof(IListFeature), typeof(DeleteFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IDeleteService), typeof(DeleteService), CreationPolicy.Singleton);
            // Dialog views and their view models are registered with no policy, unlike the feature
            // and service singletons around them, so their lifetime follows the container's
            // default.
            compositionContainer.RegisterType(typeof(DeleteDialog));
            compositionContainer.RegisterType(typeof(DeleteDialogViewModel));

            // Download follows the same pattern as delete: a feature under IListFeature, a
            // singleton service behind its interface, and a window with its view model.
            compositionContainer.RegisterType(typeof(IListFeature), typeof(DownloadDocumentsFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IDownloadService), typeof(DownloadService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(DownloadWindow));
            compositionContainer.RegisterType(typeof(DownloadWindowViewModel));

            // Both email features, one for documents and one for a hyperlink, are listed next to
            // the one singleton IEmailService.
            compositionContainer.RegisterType(typeof(IListFeature), typeof(EmailDocumentsFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFeature), typeof(EmailHyperlinkFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IEmailService), typeof(EmailService), CreationPolicy.Singleton);

            // Edit, new and view item are three IListFeature registrations, followed by the form
            // dialog and the content-type selection dialog, each with its view model.
            compositionContainer.RegisterType(typeof(IListFeature), typeof(EditItemFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFeature), typeof(NewItemFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFeature), typeof(ViewItemFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(FormDialog));
            compositionContainer.RegisterType(typeof(FormDialogViewModel));
            compositionContainer.RegisterType(typeof(SelectContentTypeDialog));
            compositionContainer.RegisterType(typeof(SelectContentTypeDialogViewModel));

            // Opening a document or folder uses the same feature-plus-service pairing; the preview
            // feature after it is registered alone, with no service of its own here.
            compositionContainer.RegisterType(typeof(IListFeature), typeof(OpenDocumentOrFolderFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IOpenDocumentService), typeof(OpenDocumentService), CreationPolicy.Singleton);

            compositionContainer.RegisterType(typeof(IListFeature), typeof(EmailPreviewFeature), CreationPolicy.Singleton);

            // The upload types have no IListFeature entry in this block: a singleton service and
            // path utility, then the dialog stages as view and view model pairs (loader,
            // properties editor, reporter, uploader, issue resolver), with session and
            // item-properties types alongside.
            compositionContainer.RegisterType(typeof(IUploadService), typeof(UploadService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IUploadPathUtility), typeof(UploadPathUtility), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(EditPropertiesItemView));
            compositionContainer.RegisterType(typeof(UploadDialog));
            compositionContainer.RegisterType(typeof(UploadDialogViewModel));
            compositionContainer.RegisterType(typeof(UploadSessionViewModel));
            // Namespace-qualified because the upload and versioning features each have an
            // IssueResolverView and IssueResolverViewModel, and neither IssueResolver namespace is
            // imported at the top.
            compositionContainer.RegisterType(typeof(List.Features.Upload.Views.IssueResolver.IssueResolverView));
            compositionContainer.RegisterType(typeof(List.Features.Upload.ViewModels.IssueResolver.IssueResolverViewModel));
            compositionContainer.RegisterType(typeof(LoaderView));
            compositionContainer.RegisterType(typeof(LoaderViewModel));
            compositionContainer.RegisterType(typeof(PropertiesEditorView));
            compositionContainer.RegisterType(typeof(PropertiesEditorViewModel));
            compositionContainer.RegisterType(typeof(ReporterView));
            compositionContainer.RegisterType(typeof(ReporterViewModel));
            compositionContainer.RegisterType(typeof(UploaderView));
            compositionContainer.RegisterType(typeof(UploaderViewModel));

            // Check-in, check-out and discard check-out are three IListFeature registrations
            // beside one singleton IVersioningService; the versioning dialog is made of comments
            // editor, confirmation, issue resolver and progress stages, each a view and view model
            // pair.
            compositionContainer.RegisterType(typeof(IListFeature), typeof(CheckInDocumentsFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFeature), typeof(CheckOutDocumentsFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFeature), typeof(DiscardCheckOutDocumentsFeature), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IVersioningService), typeof(VersioningService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(VersioningDialog));
            compositionContainer.RegisterType(typeof(VersioningDialogViewModel));
            compositionContainer.RegisterType(typeof(VersioningSessionViewModel));
            compositionContainer.RegisterType(typeof(CommentsEditorView));
            compositionContainer.RegisterType(typeof(CommentsEditorViewModel));
            compositionContainer.RegisterType(typeof(ConfirmationView));
            compositionContainer.RegisterType(typeof(ConfirmationViewModel));
            compositionContainer.RegisterType(typeof(List.Features.Versioning.Views.IssueResolver.IssueResolverView));
            compositionContainer.RegisterType(typeof(List.Features.Versioning.ViewModels.IssueResolver.IssueResolverViewModel));
            compositionContainer.RegisterType(typeof(List.Features.Versioning.Views.Progress.ProgressView));
            compositionContainer.RegisterType(typeof(List.Features.Versioning.ViewModels.Progress.ProgressViewModel));

            // Workspace-wide services: the feature, drag-drop, field provider, field template
            // provider and workspace services are singletons, while ListWorkspace and its view
            // model take the default lifetime.
            compositionContainer.RegisterType(typeof(IListFeatureService), typeof(ListFeatureService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListDragDropService), typeof(ListDragDropService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFieldProviderService), typeof(ListFieldProviderService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListFieldTemplateProviderService), typeof(ListFieldTemplateProviderService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IListWorkspaceService), typeof(ListWorkspaceService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(ListWorkspace));
            compositionContainer.RegisterType(typeof(ListWorkspaceViewModel));

            compositionContainer.RegisterType(typeof(ListFieldFlyout));

            // navigation
            compositionContainer.RegisterType(typeof(INavigationCacheService), typeof(NavigationCacheService), CreationPolicy.Singleton);
            // Navigation keeps singleton services for caching, drag-drop and change notification;
            // INavigationCacheService is also resolved by name in OnCompositionComplete.
            compositionContainer.RegisterType(typeof(INavigationDragDropService), typeof(NavigationDragDropService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(INavigationChangeNotificationService), typeof(NavigationChangeNotificationService), CreationPolicy.Singleton);
            // ErrorView has no view model of its own; the rest come in view and view model pairs:
            // navigation, new group, new link, properties, extend to mail library, save to and
            // move to.
            compositionContainer.RegisterType(typeof(ErrorView));
            compositionContainer.RegisterType(typeof(NavigationView));
            compositionContainer.RegisterType(typeof(NavigationViewModel));
            compositionContainer.RegisterType(typeof(NewGroupView));
            compositionContainer.RegisterType(typeof(NewGroupViewModel));
            compositionContainer.RegisterType(typeof(NewLinkView));
            compositionContainer.RegisterType(typeof(NewLinkViewModel));
            compositionContainer.RegisterType(typeof(PropertiesView));
            compositionContainer.RegisterType(typeof(PropertiesViewModel));
            compositionContainer.RegisterType(typeof(ExtendToMailLibraryView));
            compositionContainer.RegisterType(typeof(ExtendToMailLibraryViewModel));
            compositionContainer.RegisterType(typeof(SaveToView));
            compositionContainer.RegisterType(typeof(SaveToViewModel));
            compositionContainer.RegisterType(typeof(MoveToView));
            compositionContainer.RegisterType(typeof(MoveToViewModel));
            // Fully qualified because Navigation.Views.Flyouts is not among the imported
            // namespaces, whereas List.Views.Flyouts is.
            compositionContainer.RegisterType(typeof(Navigation.Views.Flyouts.NewLinkFlyout));
            compositionContainer.RegisterType(typeof(RenameLinkFlyoutViewModel));

            // The task pane shell is the only singleton in this group and the only shell type
            // requested through an interface; its context panel and the shell, sites, favorites,
            // activation and progress views take the default lifetime.
            compositionContainer.RegisterType(typeof(ITaskPaneShell), typeof(TaskPaneShell), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(TaskPaneShellContextPanel));
            compositionContainer.RegisterType(typeof(ShellView));
            compositionContainer.RegisterType(typeof(SitesView));
            compositionContainer.RegisterType(typeof(FavoritesView));
            compositionContainer.RegisterType(typeof(ActivationView));
            // Qualified as Shell.ProgressView to keep it apart from the versioning
            // Progress.ProgressView registered earlier.
            compositionContainer.RegisterType(typeof(Shell.ProgressView));

            // AppInfo and SettingsPage are singletons behind IAppInfo and ISettingsPage, while
            // SettingsView, the page's view and view model, MenuPage and UploadPage take the
            // default lifetime.
            compositionContainer.RegisterType(typeof(SettingsView));
            compositionContainer.RegisterType(typeof(IAppInfo), typeof(AppInfo), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(ISettingsPage), typeof(SettingsPage), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(SettingsPageView));
            compositionContainer.RegisterType(typeof(SettingsPageViewModel));
            compositionContainer.RegisterType(typeof(MenuPage));
            compositionContainer.RegisterType(typeof(UploadPage));

            compositionContainer.RegisterType(typeof(HelpView));

            // resources
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/Assets/Resources/Strings.xaml")
            });

            // Setting Source loads the XAML from a pack URI naming a file compiled into the
            // DALTETEC.GARSALIX.SharePointExplorer assembly, at the path after component; a wrong
            // path fails at this point, before the dictionary is merged.
            var iconsResourceDictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/Assets/Icons.xaml")
            };
            // Merged dictionaries are searched from the last added back to the first, so a key
            // defined both here and in a later dictionary resolves to the later one.
            Application.Current.Resources.MergedDictionaries.Add(iconsResourceDictionary);

            var navigationTemplatesResourceDictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/Navigation/Templates/NavigationTemplates.xaml")
            };
            // Added after strings and icons, so the navigation templates take precedence over both
            // on any shared key.
            Application.Current.Resources.MergedDictionaries.Add(navigationTemplatesResourceDictionary);

            var listWorkspaceTemplatesResourceDictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/List/Views/Workspace/Templates/ListTemplates.xaml")
            };
            Application.Current.Resources.MergedDictionaries.Add(listWorkspaceTemplatesResourceDictionary);

            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/List/Views/TableView/Templates/FieldTemplates.xaml")
            });

            // Added last, so TableViewTemplates.xaml wins any key clash with all five earlier
            // dictionaries.
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.SharePointExplorer;component/List/Templates/TableViewTemplates.xaml")
            });
        }

        /// <summary>
        /// Resolves services through ServiceLocator.Current rather than the compositionContainer
        /// argument, in a fixed sequence: start the configuration service, resolve the navigation,
        /// SX data, navigation cache and list services, then create and dispose a BrowserBase.
        /// </summary>
        public void OnCompositionComplete(ICompositionContainer compositionContainer)
        {

            // start configuration service
            var configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
            // Run is called before any of the services below are resolved, so they are resolved
            // with the configuration service already running.
            configurationService.Run();

            // warm up connection settings
            var spNavigationService = ServiceLocator.Current.GetInstance<ISPNavigationService>();

            // warm up simplexml service
            var sxDataService = ServiceLocator.Current.GetInstance<SxDataService>();

            // initialize navigation cache service
            var navigationCacheService = ServiceLocator.Current.GetInstance<INavigationCacheService>();

            // initialize list service
            var spListService = ServiceLocator.Current.GetInstance<ISPListService>();

            // The using block has an empty body, so only the BrowserBase constructor and its
            // Dispose run, one straight after the other.
            using (var browserBase = new BrowserBase())
            { }
        }

        #endregion

    }
}
