/*
 * Holds the shared state of one upload run: configuration, upload service, upload context, a
 * cancellation source and the item collections that the upload views bind to. A loader fills Items
 * through CreateItems. Callers walk Items or EditableItems with GetNextItem and
 * GetNextEditableItem. RemoveItem moves an item and its descendants from Items to FailedItems.
 * LoadCommand marks the session loaded, and UnloadCommand, allowed only after that, cancels the
 * session token that the asynchronous work reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Outlook;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard.Models;
using DALTETEC.GARSALIX.Infrastructure.DragDrop.Ole;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels
{
    public class UploadSessionViewModel : ViewModel
    {
        private IUploadContext uploadContext;
        private ISPList spList;
        private ItemsSource<UploadItemViewModel> items;
        private ItemsSource<UploadItemViewModel> addedItems;
        private ItemsSource<UploadItemViewModel> replacedItems;
        private ItemsSource<UploadItemViewModel> failedItems;
        private ItemsSource<UploadItemViewModel> editableItems;

        public UploadSessionViewModel(IConfigurationService configurationService, IUploadService uploadService)
        {
            this.ConfigurationService = configurationService;
            this.ConfigurationProvider = this.ConfigurationService.GetConfigurationProvider<ConfigurationProvider>();
            this.UploadService = uploadService;

            // One source serves the whole session. Once UnloadCommand cancels it, every token
            // taken from it stays cancelled.
            this.CancellationTokenSource = new CancellationTokenSource();

            this.items = new ItemsSource<UploadItemViewModel>();
            this.AddedItems = new ItemsSource<UploadItemViewModel>();
            this.ReplacedItems = new ItemsSource<UploadItemViewModel>();
            this.FailedItems = new ItemsSource<UploadItemViewModel>();

            this.EditableItems = new ItemsSource<UploadItemViewModel>();

            this.LoadCommand = new Command(
                this.LoadCommandExecute,
                this.LoadCommandCanExecute);

            this.UnloadCommand = new Command(
                this.UnloadCommandExecute,
                this.UnloadCommandCanExecute);
        }

        public IConfigurationService ConfigurationService { get; private set; }
        public ConfigurationProvider ConfigurationProvider { get; private set; }
        public IUploadService UploadService { get; private set; }

        /// <summary>
        /// Raises no change notification, so bindings do not see a replaced context.
        /// </summary>
        public IUploadContext UploadContext
        {
            get { return this.uploadContext; }
            set
            {
                if (this.uploadContext != value)
                {
                    this.uploadContext = value;
                }
            }
        }

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        public UploadDialogViewModel Dialog { get; set; }

        public ItemsSource<UploadItemViewModel> Items
        {
            get { return this.items; }
            set
            {
                if (this.items != value)
                {
                    this.items = value;
                    this.NotifyPropertyChanged("Items");
                }
            }
        }

        public ItemsSource<UploadItemViewModel> AddedItems
        {
            get { return this.addedItems; }
            set
            {
                if (this.addedItems != value)
                {
                    this.addedItems = value;
                    this.NotifyPropertyChanged("AddedItems");
                }
            }
        }

        public ItemsSource<UploadItemViewModel> ReplacedItems
        {
            get { return this.replacedItems; }
            set
            {
                if (this.replacedItems != value)
                {
                    this.replacedItems = value;
                    this.NotifyPropertyChanged("ReplacedItems");
                }
            }
        }

        public ItemsSource<UploadItemViewModel> FailedItems
        {
            get { return this.failedItems; }
            set
            {
                if (this.failedItems != value)
                {
                    this.failedItems = value;
                    this.NotifyPropertyChanged("FailedItems");
                }
            }
        }

        public ItemsSource<UploadItemViewModel> EditableItems
        {
            get { return this.editableItems; }
            set
            {
                if (this.editableItems != value)
                {
                    this.editableItems = value;
                    this.NotifyPropertyChanged("EditableItems");
                }
            }
        }

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        private void LoadCommandExecute(object param)
        {
            this.IsLoaded = true;
        }

        private bool UnloadCommandCanExecute(object param)
        {
            return this.IsLoaded;
        }

        /// <summary>
        /// Exceptions thrown while cancelling, including those from callbacks registered on the
        /// token, are logged rather than rethrown.
        /// </summary>
        private void UnloadCommandExecute(object param)
        {
            try
            {
                if (this.CancellationTokenSource != null)
                {
                    this.CancellationTokenSource.Cancel();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Appends a wrapper for each item in collection order without clearing Items, so calling
        /// it twice adds the items twice.
        /// </summary>
        public void CreateItems(IUploadItemCollection uploadItems)
        {
            foreach (IUploadItem uploadItem in uploadItems)
            {
                this.Items.Add(new UploadItemViewModel(uploadItem));
            }
        }

        /// <summary>
        /// Builds a new collection from the wrapped items in the current order of Items. Items that
        /// RemoveItem moved out are not included.
        /// </summary>
        public IUploadItemCollection GetUploadItemCollection()
        {
            var uploadItems = new DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models.UploadItemCollection();

            foreach (UploadItemViewModel uploadItemViewModel in this.Items)
            {
                uploadItems.Add(uploadItemViewModel.UploadItem);
            }

            return uploadItems;
        }

        /// <summary>
        /// Searches linearly, comparing the wrapped items by reference, and returns the first match
        /// or null.
        /// </summary>
        public UploadItemViewModel GetItem(IUploadItem uploadItem)
        {
            UploadItemViewModel uploadItemViewModelResult = null;

            foreach (UploadItemViewModel uploadItemViewModel in this.Items)
            {
                if (uploadItemViewModel.UploadItem == uploadItem)
                {
                    uploadItemViewModelResult = uploadItemViewModel;
                    break;
                }
            }

            return uploadItemViewModelResult;
        }

        /// <summary>
        /// Moves the wrapper from Items to FailedItems, then recurses into the children of the
        /// underlying item. For a folder item with two file children, three wrappers move, parent
        /// first; a child not found in Items is skipped. Returns false only when the given item
        /// itself is not in Items.
        /// </summary>
        public bool RemoveItem(IUploadItem uploadItem)
        {
            bool result = false;

            UploadItemViewModel uploadItemViewModel = this.GetItem(uploadItem);

            if (uploadItemViewModel != null)
            {
                this.Items.Remove(uploadItemViewModel);

                this.FailedItems.Add(uploadItemViewModel);

                if (uploadItemViewModel.HasChildren)
                {
                    foreach (IUploadItem childUploadItem in uploadItemViewModel.UploadItem.Children)
                    {
                        this.RemoveItem(childUploadItem);
                    }
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns the item after currentItem, or the item after index startIndex when currentItem
        /// is null or not in Items. With Items A, B, C: (null, 0) gives A, (B) gives C, (C) gives
        /// null and (null, 1) gives C. An item not in the list with startIndex 0 gives B, not A,
        /// and an empty list gives null.
        /// </summary>
        public UploadItemViewModel GetNextItem(UploadItemViewModel currentItem, int startIndex = 0)
        {
            UploadItemViewModel result = null;

            if (Items.Count > 0)
            {
                if (currentItem == null && startIndex == 0)
                {
                    result = Items[0];
                }
                else
                {
                    int currentIndex = startIndex;

                    if (currentItem != null && Items.Contains(currentItem))
                    {
                        currentIndex = Items.IndexOf(currentItem);
                    }

                    int nextIndex = currentIndex + 1;

                    if (nextIndex < Items.Count)
                    {
                        result = Items[nextIndex];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Steps the same way as GetNextItem but over EditableItems. Any exception is caught and
        /// null is returned, so callers cannot tell a failure from reaching the end.
        /// </summary>
        public UploadItemViewModel GetNextEditableItem(UploadItemViewModel currentEditableItem, int startIndex = 0)
        {
            UploadItemViewModel result = null;

            try
            {
                if (EditableItems.Count > 0)
                {
                    if (currentEditableItem == null && startIndex == 0)
                    {
                        result = EditableItems[0];
                    }
                    else
                    {
                        int currentIndex = startIndex;

                        if (currentEditableItem != null && EditableItems.Contains(currentEditableItem))
                        {
                            currentIndex = EditableItems.IndexOf(currentEditableItem);
                        }

                        int nextIndex = currentIndex + 1;

                        if (nextIndex < EditableItems.Count)
                        {
                            result = EditableItems[nextIndex];
                        }
                    }
                }
            }
            catch
            {
                // Basta, inte kolla next
            }

            return result;
        }
    }
}
