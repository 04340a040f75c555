/*
 * Shows one SharePoint list or one of its folders inside a workspace window, and exposes the
 * commands the UI binds to. The constructor resolves services and builds the breadcrumb trail.
 * LoadCommand starts LoadListAsyncCommand, whose completion stores the list, selects the default
 * view, then builds or loads the views and loads the content types. Every service call reads the
 * shared CancellationTokenSource; Unload and Navigate cancel it, and Navigate also replaces it.
 * Three mutually exclusive pane toggles decide which task pane content shows. An overlay dialog is
 * driven by DialogName through the show and close commands, and new items start from a selected
 * content type.
 */
#region Namespace Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.Infrastructure.Diagnostics;

using DALTETEC.GARSALIX.SharePointExplorer.List.Views;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace;
using DALTETEC.GARSALIX.SharePointExplorer.List.Views.Workspace.Controls;

#endregion

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    #region ListViewModel

    /// <summary>
    /// Implements IListContext so that other components, such as the list feature service that
    /// receives this instance, can reach the list, the selected view, the workspace and the dialog
    /// commands.
    /// </summary>
    public class ListViewModel : ViewModel, IListContext
    {
        #region Fields

        private ISPNavigationElement navigation;
        private ISPList spList;
        /// <summary>
        /// Internal rather than private; it is passed to every LoadList call so the service knows
        /// which fields to fetch.
        /// </summary>
        internal IListFieldProviderService spFieldProvider;
        private Exception error;
        private ListWorkspaceViewModel workspace;
        private ItemsSource<BredcrumbNavigationItemViewModel> breadcrumbNavigation;
        private ItemsSource<ViewViewModel> views;
        private string startupDialogName;

        #endregion

        #region Constructor

        /// <summary>
        /// Navigation must be non-null, since its Type is read below. Commands are created only for
        /// List or Folder elements; for any other type every command property stays null.
        /// </summary>
        public ListViewModel(ISPNavigationElement navigation, ListWorkspaceViewModel workspaceWindow)
        {
            // Created first, because every service call reads CancellationTokenSource.Token at the
            // moment it runs. Replacing the source later affects only calls made afterwards.
            this.CancellationTokenSource = new CancellationTokenSource();
            this.Navigation = navigation;
            this.BreadcrumbNavigation = this.BuildBreadcrumbNavigation(navigation);
            this.Workspace = workspaceWindow;

            // Services are resolved from the global ServiceLocator rather than passed in, so it
            // must be configured before any instance is created.
            this.SPListService = ServiceLocator.Current.GetInstance<ISPListService>();
            this.ListFeatureService = ServiceLocator.Current.GetInstance<IListFeatureService>();
            this.spFieldProvider = ServiceLocator.Current.GetInstance<IListFieldProviderService>();

            this.ConfigurationProvider = ServiceLocator.Current
                .GetInstance<IConfigurationService>()
                .GetConfigurationProvider<ConfigurationProvider>();

            // Folder navigation uses the same command set as list navigation; a folder is handled
            // as the same list with a different navigation model.
            if (this.Navigation.Type == SPNavigationElementType.List || this.Navigation.Type == SPNavigationElementType.Folder)
            {
                this.LoadCommand = new Command(this.LoadCommandExecute, this.LoadCommandCanExecute);
                this.LoadListAsyncCommand = new AsyncCommand(this.LoadListAsyncCommandExecute, this.LoadListAsyncCommandCanExecute, this.LoadListAsyncCommandOnCancelled, this.LoadListAsyncCommandOnError);
                this.LoadViewsAsyncCommand = new AsyncCommand(this.LoadViewsAsyncCommandExecute, this.LoadViewsAsyncCommandCanExecute, this.LoadViewsAsyncCommandOnCancelled, this.LoadViewsCommandOnError);
                this.LoadContentTypesAsyncCommand = new AsyncCommand(this.LoadContentTypesAsyncCommandExecute, this.LoadContentTypesAsyncCommandCanExecute, this.LoadContentTypesAsyncCommandOnCancelled, this.LoadContentTypesAsyncCommandOnError);
                this.UnloadCommand = new Command(this.UnloadCommandExecute, this.UnloadCommandCanExecute);
                this.NavigateCommand = new Command(this.NavigateCommandExecute, this.NavigateCommandCanExecute);
                this.NavigateToParentCommand = new Command(this.NavigateToParentCommandExecute, this.NavigateToParentCommandCanExecute);
                this.SelectViewCommand = new Command(this.SelectViewCommandExecute, this.SelectViewCommandCanExecute);
                this.SelectContentTypeCommand = new Command(this.SelectContentTypeCommandExecute, this.SelectContentTypeCommandCanExecute);
                this.ReloadCommand = new Command(this.ReloadCommandExecute, this.ReloadCommandCanExecute);
                this.ShowDialogCommand = new Command(this.ShowDialogCommandExecute, this.ShowDialogCommandCanExecute);
                this.CloseDialogCommand = new Command(this.CloseDialogCommandExecute, this.CloseDialogCommandCanExecute);
                this.RunFeatureCommand = new Command(this.RunFeatureCommandExecute, this.RunFeatureCommandCanExecute);

                // HideTaskPane is the only task pane command assigned in this constructor.
                this.HideTaskPane = new Command(this.HideTaskPaneCommandExecute, this.HideTaskPaneCommandCanExecute);
            }
        }

        #endregion

        #region Properties

        #region CancellationTokenSource
        /// <summary>
        /// Get the CancellationTokenSource
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }
        #endregion

        #region ConfigurationProvider
        /// <summary>
        /// Gets the configuration provider.
        /// </summary>
        /// <value>
        /// The configuration provider.
        /// </value>
        public ConfigurationProvider ConfigurationProvider { get; private set; }
        #endregion

        #region SPListService
        /// <summary>
        /// Gets the SharePoint List Service
        /// </summary>
        public ISPListService SPListService { get; private set; }
        #endregion

        #region ListFeatureService
        /// <summary>
        /// Gets the list feature service.
        /// </summary>
        /// <value>
        /// The list feature service.
        /// </value>
        public IListFeatureService ListFeatureService { get; private set; }
        #endregion

        #region Error
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public Exception Error
        {
            get { return this.error; }
            set
            {
                // The value is stored with no equality check, so assigning the same exception
                // again still raises all three notifications.
                this.error = value;
                this.NotifyPropertyChanged("Error");
                // ErrorMessage and ErrorText are computed from Error, so they are notified here;
                // they have no setters of their own.
                this.NotifyPropertyChanged("ErrorMessage");
                this.NotifyPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Gets the ErrorMessage
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                // Yields only the exception's message, or null when there is no error; the UI can
                // test it for null to hide the error display.
                if (this.Error != null)
                    return this.Error.Message;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the ErrorText
        /// </summary>
        public string ErrorText
        {
            get
            {
                // Exception.ToString adds the type name, inner exceptions and stack trace, so this
                // is the detailed form of ErrorMessage.
                if (this.Error != null)
                    return this.Error.ToString();
                else
                    return null;
            }
        }
        #endregion

        #region Workspace
        /// <summary>
        /// Gets or sets the Workspace window that this list is being shown in.
        /// </summary>
        public ListWorkspaceViewModel Workspace
        {
            get { return this.workspace; }
            set
            {
                // Uses reference comparison; assigning the same instance raises no notification.
                if (this.workspace != value)
                {
                    this.workspace = value;
                    base.NotifyPropertyChanged("Workspace");
                }
            }
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Gets or sets the SharePoint List Folder for this list view
        /// </summary>
        public ISPNavigationElement Navigation
        {
            get { return this.navigation; }
            set
            {
                if (this.navigation != value)
                {
                    this.navigation = value;
                    base.NotifyPropertyChanged("Navigation");
                }
            }
        }
        #endregion

        #region BreadcrumbNavigation
        /// <summary>
        /// Gets or sets the breadcrumb navigation model.
        /// </summary>
        /// <value>
        /// The breadcrumb navigation model.
        /// </value>
        public ItemsSource<BredcrumbNavigationItemViewModel> BreadcrumbNavigation
        {
            get { return this.breadcrumbNavigation; }
            set
            {
                if (this.breadcrumbNavigation != value)
                {
                    this.breadcrumbNavigation = value;
                    this.NotifyPropertyChanged("BreadcrumbNavigation");
                }
            }
        }
        #endregion

        #region SPList
        /// <summary>
        /// Gets or sets the SharePoint List being shown
        /// </summary>
        public ISPList SPList
        {
            get { return this.spList; }
            set
            {
                if (this.spList != value)
                {
                    this.spList = value;
                    base.NotifyPropertyChanged("SPList");
                }
            }
        }
        #endregion

        #region Title
        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                // Comes from Navigation, so after NavigateCommand moves to a folder this yields
                // the folder's display name.
                if (Navigation != null)
                {
                    return Navigation.DisplayName;
                }
                return null;
            }
        }
        #endregion

        #region IsDocumentLibrary
        /// <summary>
        /// Gets a value indicating if the SharePoint List for this view is a document library.
        /// </summary>
        public bool IsDocumentLibrary
        {
            get
            {
                // Is false until LoadListAsyncCommand has stored a list, whatever the list really
                // is.
                if (this.SPList != null && this.SPList.IsDocumentLibrary)
                    return true;

                return false;
            }
        }
        #endregion

        #region IsMailLibrary
        /// <summary>
        /// Gets a value indicating if the SharePoint List for this view is a mail library.
        /// </summary>
        public bool IsMailLibrary
        {
            get
            {
                // A list counts as a mail library when looking up a field named EmailFrom gives a
                // non-null result. Before the list loads this is false.
                if (this.SPList != null && this.SPList.Fields["EmailFrom"] != null)
                    return true;

                return false;
            }
        }
        #endregion

        #region Views
        /// <summary>
        /// Gets or sets the views of the list.
        /// </summary>
        public ItemsSource<ViewViewModel> Views
        {
            get { return views; }
            set
            {
                if (views != value)
                {
                    views = value;
                    base.NotifyPropertyChanged("Views");
                }
            }
        }
        #endregion

        #region SelectedView
        /// <summary>
        /// Holds the one ViewViewModel that SelectViewCommand loaded. CreateViews puts this same
        /// instance into Views when the internal names match.
        /// </summary>
        private ViewViewModel selectedView = null;

        /// <summary>
        /// Gets or sets the SelectedView.
        /// </summary>
        public ViewViewModel SelectedView
        {
            get { return this.selectedView; }
            set
            {
                // Only stores the value. Unloading the old view and loading the new one is done in
                // SelectViewCommandExecute, not here.
                if (this.selectedView != value)
                {
                    this.selectedView = value;
                    base.NotifyPropertyChanged("SelectedView");
                }
            }
        }
        #endregion

        #region ContentTypes
        /// <summary>
        /// Stays null until content types load. LoadListAsyncCommandOnExecuted uses null to decide
        /// whether to request them, so they load at most once per instance unless the load returns
        /// null.
        /// </summary>
        private ItemsSource<ContentTypeViewModel> contentTypes;

        /// <summary>
        /// Gets or sets the <see cref="IEnumerable{ISPContentType}"/> collection of avaliable content types.
        /// </summary>
        public ItemsSource<ContentTypeViewModel> ContentTypes
        {
            get { return contentTypes; }
            set
            {
                if (contentTypes != value)
                {
                    contentTypes = value;
                    base.NotifyPropertyChanged("ContentTypes");
                }
            }
        }
        #endregion

        #region IsTaskPaneVisible
        /// <summary>
        /// Set to true by IsTaskPaneContentChanged when any pane toggle is on. It is set to false
        /// there when none is on, and also by HideTaskPane.
        /// </summary>
        private bool isTaskPaneVisible;

        /// <summary>
        /// Gets or sets a value indicating whether the task pane is visible.
        /// </summary>
        public bool IsTaskPaneVisible
        {
            get { return this.isTaskPaneVisible; }
            set
            {
                if (this.isTaskPaneVisible != value)
                {
                    this.isTaskPaneVisible = value;
                    this.NotifyPropertyChanged("IsTaskPaneVisible");
                }
            }
        }
        #endregion

        #region IsTaskPanePinned
        /// <summary>
        /// Stored and notified only; nothing in this class reads it.
        /// </summary>
        private bool isTaskPanePinned;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is task pane pinned.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is task pane pinned; otherwise, <c>false</c>.
        /// </value>
        public bool IsTaskPanePinned
        {
            get { return this.isTaskPanePinned; }
            set
            {
                if (this.isTaskPanePinned != value)
                {
                    this.isTaskPanePinned = value;
                    this.NotifyPropertyChanged("IsTaskPanePinned");
                }
            }
        }
        #endregion

        #region IsTaskPaneMaximized
        /// <summary>
        /// Stored and notified only; nothing in this class reads it.
        /// </summary>
        private bool isTaskPaneMaximized;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is task pane maximized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is task pane maximized; otherwise, <c>false</c>.
        /// </value>
        public bool IsTaskPaneMaximized
        {
            get { return this.isTaskPaneMaximized; }
            set
            {
                if (this.isTaskPaneMaximized != value)
                {
                    this.isTaskPaneMaximized = value;
                    this.NotifyPropertyChanged("IsTaskPaneMaximized");
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the LoadListAsyncCommand.
        /// </summary>
        public AsyncCommand LoadListAsyncCommand { get; set; }

        /// <summary>
        /// Gets or sets the LoadViewsAsyncCommand.
        /// </summary>
        public AsyncCommand LoadViewsAsyncCommand { get; private set; }

        /// <summary>
        /// Gets or sets the LoadContentTypesAsyncCommand.
        /// </summary>
        public AsyncCommand LoadContentTypesAsyncCommand { get; private set; }

        /// <summary>
        /// Gets or sets the ReloadCommand.
        /// </summary>
        public Command ReloadCommand { get; set; }

        /// <summary>
        /// Gets or sets the NavigateCommand.
        /// </summary>
        public Command NavigateCommand { get; set; }

        /// <summary>
        /// Gets or sets the NavigateToParentCommand.
        /// </summary>
        public Command NavigateToParentCommand { get; set; }

        /// <summary>
        /// Gets or sets the SelectViewCommand.
        /// </summary>
        public Command SelectViewCommand { get; private set; }

        /// <summary>
        /// Gets or sets the RunFeatureCommand.
        /// </summary>
        public Command RunFeatureCommand { get; set; }

        /// <summary>
        /// Gets or sets the ShowTaskPane.
        /// </summary>
        public Command ShowTaskPane { get; private set; }

        /// <summary>
        /// Gets or sets the HidedTaskPane.
        /// </summary>
        public Command HideTaskPane { get; private set; }

        /// <summary>
        /// Gets or sets the MaximizeTaskPane.
        /// </summary>
        public Command MaximizeTaskPane { get; private set; }

        /// <summary>
        /// Gets or sets the RestoreTaskPane.
        /// </summary>
        public Command RestoreTaskPane { get; private set; }

        #region IsFormPaneToggled
        /// <summary>
        /// Toggles the form pane. The setter calls IsFormPaneToggledChanged after notifying, which
        /// switches the other two panes off.
        /// </summary>
        private bool isFormPaneToggled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is form pane toggled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is form pane toggled; otherwise, <c>false</c>.
        /// </value>
        public bool IsFormPaneToggled
        {
            get { return this.isFormPaneToggled; }
            set
            {
                if (this.isFormPaneToggled != value)
                {
                    this.isFormPaneToggled = value;
                    this.NotifyPropertyChanged("IsFormPaneToggled");

                    // Runs only on a real change, so setting a toggle to its current value cannot
                    // start the exclusivity cascade.
                    this.IsFormPaneToggledChanged();
                }
            }
        }
        #endregion

        #region IsPreviewPaneToggled
        private bool isPreviewPaneToggled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is Preview pane toggled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is Preview pane toggled; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreviewPaneToggled
        {
            get { return this.isPreviewPaneToggled; }
            set
            {
                if (this.isPreviewPaneToggled != value)
                {
                    this.isPreviewPaneToggled = value;
                    this.NotifyPropertyChanged("IsPreviewPaneToggled");

                    // Switches the form and info toggles off when preview turns on, then updates
                    // the task pane.
                    this.IsPreviewPaneToggledChanged();
                }
            }
        }
        #endregion

        #region IsInfoPaneToggled
        private bool isInfoPaneToggled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is Info pane toggled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is Info pane toggled; otherwise, <c>false</c>.
        /// </value>
        public bool IsInfoPaneToggled
        {
            get { return this.isInfoPaneToggled; }
            set
            {
                if (this.isInfoPaneToggled != value)
                {
                    this.isInfoPaneToggled = value;
                    this.NotifyPropertyChanged("IsInfoPaneToggled");

                    // Switches the form and preview toggles off when info turns on, then updates
                    // the task pane.
                    this.IsInfoPaneToggledChanged();
                }
            }
        }
        #endregion

        #region Toggle task panes

        /// <summary>
        /// Nesting depth of the toggle handlers. IsTaskPaneContentChanged acts only at depth 0, so
        /// the pane is updated once, after the cascade settles. Example: Preview is on and Form is
        /// set on. The form handler raises depth to 1 and clears Preview; that handler goes to
        /// depth 2 and then back to 1 and returns at once. Info is already off. At depth 0 the pane
        /// is shown with FormPane.
        /// </summary>
        private int taskPaneScope;

        /// <summary>
        /// Turning Form on clears the other two toggles. Turning it off touches nothing, and may
        /// leave no pane toggled, which then hides the task pane.
        /// </summary>
        private void IsFormPaneToggledChanged()
        {
            this.taskPaneScope++;
            if (this.IsFormPaneToggled)
            {
                this.IsPreviewPaneToggled = false;
                this.IsInfoPaneToggled = false;
            }
            this.taskPaneScope--;
            this.IsTaskPaneContentChanged();
        }

        /// <summary>
        /// Same pattern as the form handler, with Preview as the winning toggle.
        /// </summary>
        private void IsPreviewPaneToggledChanged()
        {
            this.taskPaneScope++;
            if (this.IsPreviewPaneToggled)
            {
                this.IsFormPaneToggled = false;
                this.IsInfoPaneToggled = false;
            }
            this.taskPaneScope--;
            this.IsTaskPaneContentChanged();
        }

        /// <summary>
        /// Same pattern as the form handler, with Info as the winning toggle.
        /// </summary>
        private void IsInfoPaneToggledChanged()
        {
            this.taskPaneScope++;
            if (this.IsInfoPaneToggled)
            {
                this.IsFormPaneToggled = false;
                this.IsPreviewPaneToggled = false;
            }
            this.taskPaneScope--;
            this.IsTaskPaneContentChanged();
        }

        /// <summary>
        /// Applies the toggles to the task pane, but only at scope 0. If any toggle is on, the pane
        /// is made visible and its content is set by priority Form, then Preview, then Info.
        /// Exclusivity means only one is normally on. If none is on, a visible pane is hidden.
        /// TaskPaneContent is left unchanged when the pane hides.
        /// </summary>
        private void IsTaskPaneContentChanged()
        {
            if (this.taskPaneScope == 0)
            {
                if (this.IsFormPaneToggled || this.IsPreviewPaneToggled || this.IsInfoPaneToggled)
                {
                    if (!this.IsTaskPaneVisible)
                    {
                        this.IsTaskPaneVisible = true;
                    }

                    if (this.IsFormPaneToggled)
                    {
                        this.TaskPaneContent = TaskPaneViewNames.FormPane;
                        return;
                    }

                    if (this.IsPreviewPaneToggled)
                    {
                        this.TaskPaneContent = TaskPaneViewNames.PreviewPane;
                        return;
                    }

                    if (this.IsInfoPaneToggled)
                    {
                        this.TaskPaneContent = TaskPaneViewNames.InfoPane;
                        return;
                    }
                }
                else if (this.IsTaskPaneVisible)
                {
                    this.IsTaskPaneVisible = false;
                }
            }
        }
        #endregion

        #region TaskPaneContent
        /// <summary>
        /// Holds one of the TaskPaneViewNames values chosen in IsTaskPaneContentChanged; the view
        /// uses it to pick the pane content.
        /// </summary>
        private object taskPaneContent;

        /// <summary>
        /// Gets or sets the content of the task pane.
        /// </summary>
        /// <value>
        /// The content of the task pane.
        /// </value>
        public object TaskPaneContent
        {
            get { return this.taskPaneContent; }
            set
            {
                if (this.taskPaneContent != value)
                {
                    this.taskPaneContent = value;
                    this.NotifyPropertyChanged("TaskPaneContent");
                }
            }
        }

        #endregion

        #region CustomListType
        /// <summary>
        /// Gets or sets the list of custom list type names avaliable for this list.
        /// </summary>
        private string customListTypeName;

        /// <summary>
        /// Stored and notified only. Its doc comment sits above the backing field rather than the
        /// property.
        /// </summary>
        public string CustomListTypeName
        {
            get { return this.customListTypeName; }
            set
            {
                if (this.customListTypeName != value)
                {
                    this.customListTypeName = value;
                    this.NotifyPropertyChanged("CustomListTypeName");
                }
            }
        } 
        #endregion

        #endregion

        #region Command Methods

        #region "Command" Methods

        #region LoadCommand
        /// <summary>
        /// Defers to LoadListAsyncCommand.CanExecute, so both commands are enabled under the same
        /// conditions.
        /// </summary>
        private bool LoadCommandCanExecute(object param)
        {
            return this.LoadListAsyncCommand.CanExecute(null);
        }

        /// <summary>
        /// Sets IsBusy before the load starts. LoadListAsyncCommandOnExecuted or
        /// LoadListAsyncCommandOnError clears it.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            if (this.LoadListAsyncCommand.CanExecute(null))
            {
                base.IsBusy = true;
                this.LoadListAsyncCommand.Execute(null);
            }
        }
        #endregion


        #region UnloadCommand
        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Cancels the shared token so that running service calls can stop, and marks the model as
        /// not loaded. Any exception from Cancel or from the IsLoaded setter is discarded, so
        /// Unload never throws.
        /// </summary>
        private void UnloadCommandExecute(object param)
        {
            try
            {
                this.CancellationTokenSource.Cancel();

                if (this.IsLoaded)
                    this.IsLoaded = false;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #endregion

        #region Asynchronous "Command" Methods

        #region LoadListAsyncCommand
        private bool LoadListAsyncCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// This is the work of LoadListAsyncCommand. One LoadList call fills the list, its default
        /// view and possibly the view collection through out parameters, all under the current
        /// token.
        /// </summary>
        private void LoadListAsyncCommandExecute(object param)
        {
            ISPList spList;
            ISPView spView;
            ISPViewCollection spViews;

            using (var scope = new PerformanceMonitoredScope("ListViewModel.LoadListAsyncCommandExecute"))
            {
                spList = null;
                spView = null;
                spViews = null;
                // The two bool arguments are passed as they stand; their meaning lies in
                // ISPListService.LoadList.
                SPListService.LoadList(this.Navigation, this.spFieldProvider, true, false, out spList, out spView, out spViews, CancellationTokenSource.Token);
                // Results go through OnCompleted in the order list, views, default view. This
                // matches the OnExecuted signature and differs from the out parameter order, so
                // keep the two in step if either changes.
                this.LoadListAsyncCommand.OnCompleted(this.LoadListAsyncCommandOnExecuted, spList, spViews, spView);
            }
        }

        /// <summary>
        /// SPList is assigned first, because LoadViewsAsyncCommandExecute and
        /// LoadContentTypesAsyncCommandExecute read this.SPList. Next the default view is wrapped
        /// and selected, so CreateViews can reuse that instance. The views come from the LoadList
        /// results when present; otherwise a separate load fetches them.
        /// </summary>
        private void LoadListAsyncCommandOnExecuted(ISPList spList, ISPViewCollection spViews, ISPView defaultView)
        {
            this.SPList = spList;
            this.SelectViewCommand.Execute(new ViewViewModel(defaultView, this));

            if (spViews != null)
            {
                this.CreateViews(spViews);
            }
            else
            {
                // Gated by LoadViewsAsyncCommandCanExecute, so the extra load runs only while
                // Views is still null.
                if (LoadViewsAsyncCommand.CanExecute(null))
                    LoadViewsAsyncCommand.Execute(null);
            }

            // Content types are requested only once per instance; reloading the same instance
            // after they arrived keeps the existing collection.
            if (ContentTypes == null)
            {
                if (this.LoadContentTypesAsyncCommand.CanExecute(null))
                    this.LoadContentTypesAsyncCommand.Execute(null);
            }

            // Clears IsBusy now, while the views and content type loads may still be running. The
            // content type completion clears it again.
            base.IsBusy = false;
        }

        private void LoadListAsyncCommandOnError(Exception error)
        {
            // Clears IsBusy first so the busy overlay does not hide the error, then publishes the
            // exception through Error for the UI.
            base.IsBusy = false;
            this.Error = error;
        }

        private void LoadListAsyncCommandOnCancelled()
        {
        }
        #endregion

        #region LoadViewsAsyncCommand
        /// <summary>
        /// Enabled only while Views is null, so the views load at most once; a failed load leaves
        /// Views null and can be retried.
        /// </summary>
        private bool LoadViewsAsyncCommandCanExecute(object param)
        {
            return this.Views == null;
        }

        /// <summary>
        /// Reads the current SPList and token when it runs, so it must start after
        /// LoadListAsyncCommandOnExecuted has assigned the list.
        /// </summary>
        private void LoadViewsAsyncCommandExecute(object param)
        {
            var spViews = this.SPListService.LoadViews(this.SPList, CancellationTokenSource.Token);
            this.LoadViewsAsyncCommand.OnCompleted(this.LoadViewsAsyncCommandOnExecuted, spViews);
        }

        private void LoadViewsAsyncCommandOnExecuted(ISPViewCollection spViews)
        {
            // CreateViews reuses the already selected ViewViewModel for the matching view, so the
            // selection stays the same instance.
            this.CreateViews(spViews);
        }

        private void LoadViewsCommandOnError(Exception error)
        {
            // A failed views load is only logged as a warning; Error is not set, so the list stays
            // usable with just the selected view.
            Logger.Current.Log(error.ToString(), Category.Warn, Priority.High);
        }

        private void LoadViewsAsyncCommandOnCancelled()
        {
        }

        #endregion

        #region LoadContentTypesAsyncCommand
        /// <summary>
        /// Always enabled; repeated loads are prevented only by the ContentTypes null check in
        /// LoadListAsyncCommandOnExecuted.
        /// </summary>
        private bool LoadContentTypesAsyncCommandCanExecute(object param)
        {
            return true;
        }

        private void LoadContentTypesAsyncCommandExecute(object param)
        {
            var spContentTypes = this.SPListService.LoadContentTypes(this.SPList, CancellationTokenSource.Token);
            this.LoadContentTypesAsyncCommand.OnCompleted(this.LoadContentTypesAsyncCommandOnExecuted, spContentTypes);
        }

        /// <summary>
        /// Builds the whole collection first and then assigns it once, so bindings see one
        /// ContentTypes change and never a half-filled list. A null input leaves ContentTypes null.
        /// </summary>
        private void LoadContentTypesAsyncCommandOnExecuted(ISPContentTypeCollection spContentTypes)
        {
            try
            {
                if (spContentTypes != null)
                {
                    ItemsSource<ContentTypeViewModel> contentTypeCollectionViewModel = new ItemsSource<ContentTypeViewModel>();

                    foreach (ISPContentType spContentType in spContentTypes)
                    {
                        contentTypeCollectionViewModel.Add(new ContentTypeViewModel(spContentType));
                    }

                    this.ContentTypes = contentTypeCollectionViewModel;
                }
            }
            catch (Exception ex)
            {
                // An exception while wrapping content types is logged and ContentTypes keeps its
                // previous value; IsBusy is still cleared below.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            base.IsBusy = false;
        }

        /// <summary>
        /// Failures of the content type load are not published through Error; ContentTypes stays as
        /// it was.
        /// </summary>
        private void LoadContentTypesAsyncCommandOnError(Exception error)
        {
        }

        private void LoadContentTypesAsyncCommandOnCancelled()
        {
        }
        #endregion

        #endregion

        #region ReloadCommand
        /// <summary>
        /// Enabled only when a workspace exists and its CleanAndNavigateCommand accepts the current
        /// navigation element.
        /// </summary>
        private bool ReloadCommandCanExecute(object param)
        {
            return this.Workspace != null && this.Workspace.CleanAndNavigateCommand.CanExecute(this.Navigation);
        }

        private void ReloadCommandExecute(object param)
        {
            if (this.Workspace != null && this.Workspace.CleanAndNavigateCommand.CanExecute(this.Navigation))
            {
                // A reload is a clean navigation by the workspace to the same element, rather than
                // a refresh of this instance's state.
                this.Workspace.CleanAndNavigateCommand.Execute(this.Navigation);
            }
        }
        #endregion

        #region NavigateCommand
        /// <summary>
        /// True only for a List or Folder element whose InternalName equals that of the loaded
        /// list's navigation model, meaning movement within this same list. It is false before
        /// SPList loads and for elements of other lists.
        /// </summary>
        private bool NavigateCommandCanExecute(object param)
        {
            if (param is ISPNavigationElement)
            {
                if (navigation != null)
                {
                    ISPNavigationElement targetNavigation = ((ISPNavigationElement)param);
                    if (targetNavigation.Type == SPNavigationElementType.List || targetNavigation.Type == SPNavigationElementType.Folder)
                    {
                        if (this.SPList != null && targetNavigation.InternalName.Equals(this.SPList.NavigationModel.InternalName))
                        {
                            // is in same list;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves this instance to another folder of the same list without rebuilding it. It cancels
        /// running loads and swaps in a fresh token. It then updates the navigation on both this
        /// model and the list, rebuilds the breadcrumb and reloads the selected view. It does not
        /// check NavigateCommandCanExecute, and it needs SPList to be non-null.
        /// </summary>
        private void NavigateCommandExecute(object param)
        {
            if (param is ISPNavigationElement)
            {
                if (navigation != null)
                {
                    try
                    {
                        this.CancellationTokenSource.Cancel();

                        if (this.IsLoaded)
                            this.IsLoaded = false;
                    }
                    catch (Exception)
                    {
                    }
                    // A cancelled token stays cancelled, so a new source is needed before any
                    // further load; otherwise the reload below would be cancelled at once.
                    this.CancellationTokenSource = new CancellationTokenSource();

                    this.Navigation = ((ISPNavigationElement)param);
                    // Keeps the list's navigation model in step with this model.
                    // NavigateCommandCanExecute compares targets against its InternalName.
                    this.SPList.NavigationModel = this.Navigation;

                    // The breadcrumb is rebuilt from the new element, so NavigateToParentCommand
                    // targets the new folder's parent.
                    this.BreadcrumbNavigation = this.BuildBreadcrumbNavigation(((ISPNavigationElement)param));

                    if (this.SelectedView != null)
                    {
                        // A view that has never loaded gets its full LoadCommand. A loaded view is
                        // cleared and only its items are fetched again for the new folder.
                        if (!this.SelectedView.SPView.Loaded)
                        {
                            if (this.SelectedView.LoadCommand.CanExecute(null))
                            {
                                this.SelectedView.LoadCommand.Execute(null);
                                return;
                            }

                        }
                        else
                        {
                            this.SelectedView.IsBusy = true;
                            // The seven Clear flags are passed as they stand. The item reload that
                            // follows runs under the new token.
                            this.SelectedView.Clear(true, true, false, false, false, false, true);
                            if (this.SelectedView.LoadItemsCommand.CanExecute(null))
                            {
                                this.SelectedView.LoadItemsCommand.Execute(null);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region NavigateToParentCommand
        /// <summary>
        /// Needs at least two breadcrumb entries. A list root has a trail of one and cannot go up.
        /// </summary>
        private bool NavigateToParentCommandCanExecute(object param)
        {
            if (this.BreadcrumbNavigation != null && this.BreadcrumbNavigation.Count > 1)
            {
                return true;
            }
            return false;
        }

        private void NavigateToParentCommandExecute(object param)
        {
            if (this.BreadcrumbNavigation != null && this.BreadcrumbNavigation.Count > 1)
            {
                // The breadcrumb runs from root to current, so the parent is the second-to-last
                // entry. Example: with [Lib, A, B] and Count 3, index 1 gives A.
                var parent = this.BreadcrumbNavigation[this.BreadcrumbNavigation.Count - 2].Navigation;
                // Goes up through the workspace's NavigateCommand rather than this model's, so the
                // workspace decides how the move is handled.
                if (Workspace.NavigateCommand.CanExecute(parent))
                {
                    Workspace.NavigateCommand.Execute(parent);
                }
            }
        }
        #endregion

        #region SelectViewCommand
        private bool SelectViewCommandCanExecute(object param)
        {
            return param is ViewViewModel;
        }

        /// <summary>
        /// Selecting the view that is already selected, judged by InternalName, does nothing.
        /// Otherwise the old view is unloaded before the new one is stored and loaded, so only one
        /// view holds loaded state at a time.
        /// </summary>
        private void SelectViewCommandExecute(object param)
        {
            ViewViewModel targetFolder = param as ViewViewModel;
            if (targetFolder != null)
            {
                if (this.SelectedView != null && this.SelectedView.SPView.InternalName == targetFolder.SPView.InternalName)
                {
                    return;
                }

                if (this.SelectedView != null)
                {
                    this.SelectedView.UnloadCommand.Execute(null);
                }

                this.SelectedView = targetFolder;
                this.SelectedView.LoadCommand.Execute(null);
            }
        }
        #endregion

        #region RunFeatureCommand
        /// <summary>
        /// The parameter's ToString result is the feature name. The feature service receives this
        /// instance as its IListContext and decides on it; null disables the command.
        /// </summary>
        private bool RunFeatureCommandCanExecute(object param)
        {
            if (param != null)
            {
                string featureName = param.ToString();
                return this.ListFeatureService.CanRunFeature(featureName, this);
            }
            return false;
        }

        private void RunFeatureCommandExecute(object param)
        {
            if (param != null)
            {
                string featureName = param.ToString();
                // Runs the feature by name, with this instance as context; any error handling is
                // left to the feature service.
                this.ListFeatureService.RunFeature(featureName, this);
            }
        }
        #endregion

        #region HideTaskPaneCommand
        private bool HideTaskPaneCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Hides the pane only and leaves all three toggles as they are. Toggling another pane on
        /// shows it again.
        /// </summary>
        private void HideTaskPaneCommandExecute(object param)
        {
            this.IsTaskPaneVisible = false;
        }

        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the breadcrumb navigation models.
        /// </summary>
        /// <param name="navigation">The SharePoint Navigation Element.</param>
        /// <returns></returns>
        private ItemsSource<BredcrumbNavigationItemViewModel> BuildBreadcrumbNavigation(ISPNavigationElement navigation)
        {
            ItemsSource<BredcrumbNavigationItemViewModel> breadcrumbNavigationItems = new ItemsSource<BredcrumbNavigationItemViewModel>();

            ISPNavigationElement tmp = navigation;
            while (tmp != null)
            {
                BredcrumbNavigationItemViewModel breadcrumbItem = new BredcrumbNavigationItemViewModel(tmp);

                if (tmp == navigation)
                {
                    breadcrumbItem.IsSelected = true;
                }
                breadcrumbNavigationItems.Insert(0, breadcrumbItem);
                tmp = BuildParentNavigation(tmp);
            }

            return breadcrumbNavigationItems;
        }

        /// <summary>
        /// Builds the parent navigation.
        /// </summary>
        /// <param name="spNavigation">The SharePoint Folder Navigation Element.</param>
        /// <returns>Parent SharePoint Navigation Element</returns>
        private ISPNavigationElement BuildParentNavigation(ISPNavigationElement spNavigation)
        {
            ISPNavigationElement parent = null;

            if (spNavigation != null && spNavigation.Type == SPNavigationElementType.Folder)
            {
                try
                {
                    // if not root folder of library
                    if (spNavigation.RootFolderUrl != spNavigation.Url)
                    {
                        // Works on a clone, so the element passed in, which may be the current
                        // Navigation, is never changed.
                        parent = spNavigation.Clone();
                        // cut the folder url
                        parent.Url = parent.Url.Remove(parent.Url.LastIndexOf("/"), parent.Url.Length - parent.Url.LastIndexOf("/"));

                        // check if root folder after cut
                        if (parent.RootFolderUrl == parent.Url)
                        {
                            // is root folder
                            parent.Type = SPNavigationElementType.List;
                            // Once the trimmed Url equals the root folder Url, the parent is the
                            // list itself, so it takes the List type and the list's name.
                            parent.DisplayName = parent.ListName;

                        }
                        else
                        {
                            // is folder
                            parent.DisplayName = parent.Url.Remove(0, (parent.Url.LastIndexOf("/") + 1));
                        }
                    }
                }
                catch
                {
                    // Any failure ends the breadcrumb at the current element rather than breaking
                    // construction or navigation.
                    parent = null;
                }
            }

            return parent;
        }

        /// <summary>
        /// Creates the views.
        /// </summary>
        /// <param name="spViews">The views.</param>
        private void CreateViews(ISPViewCollection spViews)
        {
            if (spViews != null)
            {
                ItemsSource<ViewViewModel> viewsCollectionViewModel = new ItemsSource<ViewViewModel>();
                foreach (ISPView spView in spViews)
                {
                    if (this.SelectedView != null && this.SelectedView.SPView.InternalName == spView.InternalName)
                    {
                        viewsCollectionViewModel.Add(this.SelectedView);
                    }
                    else
                    {
                        viewsCollectionViewModel.Add(new ViewViewModel(spView, this));
                    }
                }
                this.Views = viewsCollectionViewModel;
            }
        }

        /// <summary>
        /// Creates the views.
        /// </summary>
        /// <param name="spViews">The views.</param>
        /// <param name="defaultView">The default view.</param>
        private void CreateViews(ISPViewCollection spViews, ISPView defaultView, bool deletethismethod)
        {
            if (defaultView != null && spViews == null)
            {
                var view = new ViewViewModel(defaultView, this);
                if (SelectViewCommand.CanExecute(view))
                {
                    SelectViewCommand.Execute(view);
                }
            }

            if (spViews != null)
            {
                ViewViewModel defaultViewModel = new ViewViewModel(defaultView, this);

                if (spViews != null)
                {
                    ItemsSource<ViewViewModel> viewsCollectionViewModel = new ItemsSource<ViewViewModel>();
                    for (int i = 0; i < spViews.Count; i++)
                    {
                        ViewViewModel viewViewModel = null;
                        ISPView spView = spViews[i];
                        if (spView.DefaultView)
                        {
                            viewViewModel = defaultViewModel;
                        }
                        else
                        {
                            viewViewModel = new ViewViewModel(spView, this);
                        }
                        viewsCollectionViewModel.Add(viewViewModel);
                    }
                    this.Views = viewsCollectionViewModel;
                }

                if (SelectViewCommand.CanExecute(defaultViewModel))
                {
                    SelectViewCommand.Execute(defaultViewModel);
                }
            }
        }
        #endregion

        #region Overlay Dialog
        /// <summary>
        /// Gets a value indicating whether this instance is overlay closed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is overlay closed; otherwise, <c>false</c>.
        /// </value>
        public bool IsOverlayClosed
        {
            // The overlay counts as closed exactly when no dialog is set. DialogName's setter
            // raises this property's notification.
            get { return this.DialogName == null; }
        }

        /// <summary>
        /// Holds whatever ShowDialogCommand received, for example the FormDialog built in
        /// SelectContentTypeCommandExecute. The view uses it to choose the overlay content.
        /// </summary>
        private object dialogName;

        /// <summary>
        /// Gets or sets the name of the dialog.
        /// </summary>
        /// <value>
        /// The name of the dialog.
        /// </value>
        public object DialogName
        {
            get { return this.dialogName; }
            set
            {
                if (this.dialogName != value)
                {
                    this.dialogName = value;
                    this.NotifyPropertyChanged("DialogName");
                    this.NotifyPropertyChanged("IsOverlayClosed");
                }
            }
        }

        private object dialogData;

        /// <summary>
        /// Gets or sets the dialog data.
        /// </summary>
        /// <value>
        /// The dialog data.
        /// </value>
        public object DialogData
        {
            get { return this.dialogData; }
            set
            {
                // Raises no change notification, so a binding sees new data only when it rereads
                // the property, for example when DialogName changes.
                this.dialogData = value;
            }
        }


        /// <summary>
        /// Gets or sets the ShowDialogCommand.
        /// </summary>
        public Command ShowDialogCommand { get; private set; }

        /// <summary>
        /// Gets or sets the CloseDialogCommand.
        /// </summary>
        public Command CloseDialogCommand { get; private set; }

        #region ShowDialogCommand

        private bool ShowDialogCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// A null parameter is ignored, so this command cannot close the overlay;
        /// CloseDialogCommand does that.
        /// </summary>
        private void ShowDialogCommandExecute(object param)
        {
            if (param != null)
            {
                this.DialogName = param;
            }
        }

        #endregion

        #region CloseDialogCommand

        private bool CloseDialogCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Clears the overlay. A parameter whose text parses as a bool true ("True" or "true") also
        /// reloads the selected view's items and notifies the navigation change service about the
        /// current element. A null or unparseable value means no refresh;
        /// SelectContentTypeCommandExecute passes null.
        /// </summary>
        private void CloseDialogCommandExecute(object param)
        {
            bool refreshView = false;

            if (param != null)
            {
                bool.TryParse(param.ToString(), out refreshView);
            }

            this.DialogName = null;
            this.DialogData = null;

            if (refreshView)
            {
                if (this.SelectedView != null && this.SelectedView.LoadItemsCommand.CanExecute(null))
                {
                    // The view is cleared before IsBusy is set and its items are reloaded. The
                    // final Clear flag differs from the one NavigateCommandExecute passes.
                    this.SelectedView.Clear(true, true, false, false, false, false, false);
                    this.SelectedView.IsBusy = true;
                    this.SelectedView.LoadItemsCommand.Execute(null);
                }
            }

            if (refreshView)
            {
                // Other parts of the explorer are told the current list or folder may have
                // changed, since the dialog may have added or edited items.
                var n = ServiceLocator.Current.GetInstance<Navigation.INavigationChangeNotificationService>();
                n.NotifyChange(Navigation);
            }
        }


        #endregion

        #endregion

        /// <summary>
        /// Gets or sets the name of the startup dialog.
        /// </summary>
        /// <value>
        /// The name of the startup dialog.
        /// </value>
        public string StartupDialogName
        {
            // Stored and notified only; nothing in this class reads it.
            get { return this.startupDialogName; }
            set
            {
                if (this.startupDialogName != value)
                {
                    this.startupDialogName = value;
                    base.NotifyPropertyChanged("StartupDialogName");
                }
            }
        }

        #region IListContext Properties

        /// <summary>
        /// Explicit interface members expose the list, the selected view as IViewContext, the
        /// workspace and the dialog commands as ICommand, without a second public API.
        /// </summary>
        ISPList IListContext.SPList
        {
            get { return this.SPList; }
        }

        IViewContext IListContext.SelectedViewContext
        {
            get { return this.SelectedView; }
        }

        IListWorkspaceContext IListContext.WorkspaceContext
        {
            get { return this.Workspace; }
        }

        System.Windows.Input.ICommand IListContext.ShowDialogCommand
        {
            get { return this.ShowDialogCommand; }
        }

        System.Windows.Input.ICommand IListContext.CloseDialogCommand
        {
            get { return this.CloseDialogCommand; }
        }
        #endregion

        /// <summary>
        /// Gets or sets the SelectContentTypeCommand.
        /// </summary>
        public Command SelectContentTypeCommand { get; private set; }

        #region SelectContentTypeCommand
        /// <summary>
        /// Always enabled; a parameter that is not a ContentTypeViewModel is ignored in the execute
        /// method.
        /// </summary>
        private bool SelectContentTypeCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Document content types close any open dialog and create the document through the
        /// OpenDocuments ActiveX control. Other content types open a FormDialog on the list's New
        /// form with the ContentTypeId parameter and isdlg=1. That dialog's close command is this
        /// CloseDialogCommand, so closing it clears the overlay. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        private void SelectContentTypeCommandExecute(object param)
        {
            try
            {
                ContentTypeViewModel contentType = param as ContentTypeViewModel;
                if (contentType != null)
                {
                    if (contentType.SPContentType.IsDocumentContentType)
                    {
                        this.CloseDialogCommand.Execute(null);
                        NewDocument(contentType.SPContentType);
                    }
                    else
                    {
                        // show dialog
                        SharePointExplorer.List.Features.Forms.Views.FormDialog fd = ServiceLocator.Current.GetInstance<SharePointExplorer.List.Features.Forms.Views.FormDialog>();
                        Features.Forms.FormInfo fi = new Features.Forms.FormInfo(this.SPList, Features.Forms.FormType.New);
                        fi.UrlParameters.Add("ContentTypeId", contentType.Id);
                        fd.ViewModel.FormInfo = new Features.DialogPages.DialogPageInfo() { Url = fi.BuildUrl() + "&isdlg=1", SPList = this.spList };
                        fd.ViewModel.Title = contentType.Description;
                        // Wiring the dialog to this CloseDialogCommand means closing it resets
                        // DialogName and DialogData on this model.
                        fd.ViewModel.CloseCommand = this.CloseDialogCommand;
                        if (this.ShowDialogCommand.CanExecute(fd))
                        {
                            this.ShowDialogCommand.Execute(fd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Resolves the content type's template against the list's absolute URL: a relative path
        /// resolves under it, and an absolute template URL is kept. It then creates the COM object
        /// and late-binds CreateNewDocument with the template URL and the destination library URL.
        /// Failures are logged; if the COM type was found, its full name is also shown in a message
        /// box.
        /// </summary>
        private void NewDocument(ISPContentType spContentType)
        {
            Type oType = null;
            try
            {
                //SharePoint Open Documents ActiveX Control http://www.microsoft.com/downloads/details.aspx?FamilyId=0D4B428F-5827-4E79-8014-E76CE0E57D95&displaylang=en

                // resolve content type template url
                string documentTemplateUrl = new Uri(new Uri(this.SPList.AbsoluteUrl), spContentType.DocumentTemplate).OriginalString;

                string destDocLibraryUrl = this.SPList.AbsoluteUrl;

                oType = GetOpenDocumentsActiveXType();
                if (oType != null)
                {
                    object openDocuments = Activator.CreateInstance(oType);
                    object[] param = new object[] { documentTemplateUrl, destDocLibraryUrl };
                    object result = oType.InvokeMember("CreateNewDocument", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod, null, openDocuments, param);
                }
                else
                {
                    // Thrown so that a missing control takes the same logging path as other
                    // failures; in this case oType is null and no message box appears.
                    throw new Exception("Cannot resolve SharePoint.OpenDocuments ActiveX");
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                if (oType != null)
                {
                    System.Windows.MessageBox.Show(oType.FullName.ToString());
                }
            }
        }

        /// <summary>
        /// Tries the OpenDocuments ProgIDs from version 5 down to 1 and returns the first one
        /// registered on the machine. GetTypeFromProgID returns null for an unregistered ProgID, so
        /// the result is null when none is installed.
        /// </summary>
        private Type GetOpenDocumentsActiveXType()
        {
            Type oType = null;
            oType = System.Type.GetTypeFromProgID("SharePoint.OpenDocuments.5");
            if (oType == null)
                oType = System.Type.GetTypeFromProgID("SharePoint.OpenDocuments.4");
            if (oType == null)
                oType = System.Type.GetTypeFromProgID("SharePoint.OpenDocuments.3");
            if (oType == null)
                oType = System.Type.GetTypeFromProgID("SharePoint.OpenDocuments.2");
            if (oType == null)
                oType = System.Type.GetTypeFromProgID("SharePoint.OpenDocuments.1");
            return oType;
        }
        #endregion
    }
    #endregion
}
