/*
 * Hosts a list workspace window whose data context is the given view model and keeps the window
 * title in step with the model's Title. Files dragged onto the list container are accepted for
 * upload. On drag-over, the list drag-and-drop service decides which effect to show; on drop, the
 * data is packed into an UploadContext and the upload dialog opens through the list view model.
 * Handlers are attached on Loaded and detached on Unloaded, and each of those two handlers removes
 * itself after its first run.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.Settings.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views {
    /// <summary>
    /// Interaction logic for ListWorkspace.xaml
    /// </summary>
    public partial class ListWorkspace : DALTETEC.GARSALIX.Infrastructure.Controls.Window
    {
        #region Contruction

        public ListWorkspace(ListWorkspaceViewModel viewModel)
        {
            if (viewModel == null) {
                throw new ArgumentNullException("viewModel");
            }

            this.ViewModel = viewModel;
            // The data context is set before InitializeComponent, so bindings declared in the
            // markup find this model as soon as they are created.
            this.DataContext = this.ViewModel;

            this.Loaded += this.ListWorkspace_Loaded;
            this.Unloaded += this.ListWorkspace_Unloaded;

            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>Gets the live-model wrapper to use as the underlying view model for this window.</summary>
        public ListWorkspaceViewModel ViewModel { get; private set; }

        public Boolean IsNewWindow { get; set; }

        /// <summary>
        /// Navigation is refused for a separate window, for a model that carries a Tag, or while
        /// the list shows a dialog. Otherwise it is allowed.
        /// </summary>
        internal Boolean CanNavigateContent
        {
            get
            {
                Boolean canNavigateContent = true;
                if (this.IsNewWindow)
                {
                    canNavigateContent = false;
                }
                if (this.ViewModel != null)
                {
                    if (this.ViewModel.Tag != null)
                    {
                        canNavigateContent = false;
                    }
                    else if (this.ViewModel.List != null && this.ViewModel.List.DialogName != null)
                    {
                        canNavigateContent = false;
                    }
                }
                return canNavigateContent;
            }
        }

        #endregion

        #region Event handlers

        private void ListWorkspace_Loaded(Object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes this handler run only once. PART_ListContainer exists only
            // after InitializeComponent, so the drag handlers are attached here.
            this.Loaded -= this.ListWorkspace_Loaded;

            this.PART_ListContainer.DragEnter += this.PART_ListContainer_DragEnter;
            this.PART_ListContainer.DragOver += this.PART_ListContainer_DragOver;
            this.PART_ListContainer.Drop += this.PART_ListContainer_Drop;
            
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only Title changes are mirrored. A null title shows the placeholder text instead.
            if (e.PropertyName == "Title") {
                if (this.ViewModel.Title == null) {
                    this.Title = "Working on it...";
                }
                else {
                    this.Title = this.ViewModel.Title;
                }
            }
        }

        private void ListWorkspace_Unloaded(Object sender, RoutedEventArgs e)
        {
            this.Unloaded -= this.ListWorkspace_Unloaded;

            this.PART_ListContainer.DragEnter -= this.PART_ListContainer_DragEnter;
            this.PART_ListContainer.DragOver -= this.PART_ListContainer_DragOver;
            this.PART_ListContainer.Drop -= this.PART_ListContainer_Drop;
            
            this.ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
        }

        private void PART_ListContainer_DragEnter(Object sender, DragEventArgs e)
        {
            // Entering shows no effect. The effect the user sees is decided on each DragOver.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void PART_ListContainer_DragOver(Object sender, DragEventArgs e)
        {
            e.Handled = true;
            try {
                // A drop is offered only when a list and its selected view exist, no dialog is
                // open and neither is busy. Any exception while asking the service also yields
                // None, so a failed check never breaks the drag.
                if (this.ViewModel.List != null && this.ViewModel.List.SelectedView != null &&
                    this.ViewModel.List.DialogName == null && this.ViewModel.List.IsBusy == false && this.ViewModel.List.SelectedView.IsBusy == false) {
                    var dataObject = e.Data as DataObject;
                    var service   = ServiceLocator.Current.GetInstance<IListDragDropService>();
                    e.Effects = service.DragOver(this.ViewModel.List.SPList.NavigationModel, dataObject);
                }
                else {
                    e.Effects = DragDropEffects.None;
                }
            }
            catch {
                e.Effects = DragDropEffects.None;
            }
        }
        private void PART_ListContainer_Drop(Object sender, DragEventArgs e)
        {
            e.Handled = true;
            try {
                // The same conditions are checked again at drop time and the service is asked once
                // more, so state that changed since the last DragOver cannot start an upload.
                if (e.Effects != DragDropEffects.None && this.ViewModel.List != null && this.ViewModel.List.SelectedView != null &&
                    this.ViewModel.List.IsBusy == false && this.ViewModel.List.SelectedView.IsBusy == false && this.ViewModel.List.DialogName == null) {
                    var dataObject = e.Data as DataObject;
                    var service = ServiceLocator.Current.GetInstance<IListDragDropService>();
                    if (service.DragOver(this.ViewModel.List.SPList.NavigationModel, dataObject) != DragDropEffects.None) {
                        // The upload dialog reads its input from DialogData, so the context is
                        // assigned before ShowDialogCommand runs.
                        var context = new UploadContext();
                        context.SPList = this.ViewModel.List.SPList;
                        context.Data = service.ConvertDataObject(dataObject);
                        var listViewModel = this.ViewModel.List as ListViewModel;
                        listViewModel.DialogData = context;
                        listViewModel.ShowDialogCommand.Execute(ViewNames.UploadDialog);
                    }
                }
            }
            catch {
            }
        }

        #endregion
    }
}
