using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels
{
    /// <summary>
    /// Holds the state of a versioning session: the item list, the current item, progress flags and
    /// a cancellation source shared by the session's work.
    /// </summary>
    public class VersioningSessionViewModel : ViewModel
    {
        /// <summary>
        /// The versioning context
        /// </summary>
        private IVersioningContext versioningContext;

        /// <summary>
        /// The items
        /// </summary>
        private ItemsSource<VersioningItemViewModel> items;

        /// <summary>
        /// The current item
        /// </summary>
        private VersioningItemViewModel currentItem;

        /// <summary>
        /// The check in source item
        /// </summary>
        private VersioningItemViewModel checkInSourceItem;

        /// <summary>
        /// The progress minimum
        /// </summary>
        private int progressMinimum;

        /// <summary>
        /// The progress maximum
        /// </summary>
        private int progressMaximum = 1;

        /// <summary>
        /// The progress value
        /// </summary>
        private int progressValue;

        /// <summary>
        /// The is confirmed
        /// </summary>
        private bool isConfirmed;

        /// <summary>
        /// The is finished
        /// </summary>
        private bool isFinished;

        /// <summary>
        /// The has loaded items
        /// </summary>
        private bool hasLoadedItems;

        /// <summary>
        /// The has error
        /// </summary>
        private bool hasError;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersioningSessionViewModel"/> class.
        /// </summary>
        /// <param name="versioningService">The versioning service.</param>
        public VersioningSessionViewModel(IVersioningService versioningService)
            : base()
        {
            VersioningService = versioningService;

            // There is one token source per session. UnloadCommand cancels it and it is never
            // recreated, so once cancelled it stays cancelled.
            CancellationTokenSource = new CancellationTokenSource();

            // Items starts empty and is filled by CreateItems.
            items = new ItemsSource<VersioningItemViewModel>();

            LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
        }

        /// <summary>
        /// Gets the cancellation token source.
        /// </summary>
        /// <value>The cancellation token source.</value>
        public CancellationTokenSource CancellationTokenSource
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the versioning service.
        /// </summary>
        /// <value>The versioning service.</value>
        public IVersioningService VersioningService
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the versioning context.
        /// </summary>
        /// <value>The versioning context.</value>
        public IVersioningContext VersioningContext
        {
            get
            {
                return versioningContext;
            }
            set
            {
                // No change notification is raised here, so bindings to VersioningContext do not
                // refresh when it is replaced.
                if (versioningContext != value)
                {
                    versioningContext = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the dialog.
        /// </summary>
        /// <value>The dialog.</value>
        public VersioningDialogViewModel Dialog
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public ItemsSource<VersioningItemViewModel> Items
        {
            get
            {
                return items;
            }
            set
            {
                if (items != value)
                {
                    items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current item.
        /// </summary>
        /// <value>The current item.</value>
        public VersioningItemViewModel CurrentItem
        {
            get
            {
                return currentItem;
            }
            set
            {
                if (currentItem != value)
                {
                    currentItem = value;
                    NotifyPropertyChanged("CurrentItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the check in source item.
        /// </summary>
        /// <value>The check in source item.</value>
        public VersioningItemViewModel CheckInSourceItem
        {
            get
            {
                return checkInSourceItem;
            }
            set
            {
                if (checkInSourceItem != value)
                {
                    checkInSourceItem = value;
                    NotifyPropertyChanged("CheckInSourceItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the progress minimum.
        /// </summary>
        /// <value>The progress minimum.</value>
        public int ProgressMinimum
        {
            get
            {
                return progressMinimum;
            }
            set
            {
                if (progressMinimum != value)
                {
                    progressMinimum = value;
                    NotifyPropertyChanged("ProgressMinimum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the progress maximum.
        /// </summary>
        /// <value>The progress maximum.</value>
        public int ProgressMaximum
        {
            get
            {
                return progressMaximum;
            }
            set
            {
                if (progressMaximum != value)
                {
                    progressMaximum = value;
                    NotifyPropertyChanged("ProgressMaximum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the progress value.
        /// </summary>
        /// <value>The progress value.</value>
        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                if (progressValue != value)
                {
                    progressValue = value;
                    NotifyPropertyChanged("ProgressValue");

                    // Reaching the maximum marks the session finished, for example value 3 with
                    // maximum 3. The check runs only when the value changes and never sets
                    // IsFinished back to false. With the initial maximum of 1, a value of 1
                    // already finishes the session.
                    if (progressMaximum == value)
                    {
                        IsFinished = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is confirmed.
        /// </summary>
        /// <value><c>true</c> if this instance is confirmed; otherwise, <c>false</c>.</value>
        public bool IsConfirmed
        {
            get
            {
                return isConfirmed;
            }
            set
            {
                if (isConfirmed != value)
                {
                    isConfirmed = value;
                    NotifyPropertyChanged("IsConfirmed");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is finished.
        /// </summary>
        /// <value><c>true</c> if this instance is finished; otherwise, <c>false</c>.</value>
        public bool IsFinished
        {
            get
            {
                return isFinished;
            }
            set
            {
                if (isFinished != value)
                {
                    isFinished = value;
                    NotifyPropertyChanged("IsFinished");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has loaded items.
        /// </summary>
        /// <value><c>true</c> if this instance has loaded items; otherwise, <c>false</c>.</value>
        public bool HasLoadedItems
        {
            get
            {
                return hasLoadedItems;
            }
            set
            {
                if (hasLoadedItems != value)
                {
                    hasLoadedItems = value;
                    NotifyPropertyChanged("HasLoadedItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has error.
        /// </summary>
        /// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                if (hasError != value)
                {
                    hasError = value;
                    NotifyPropertyChanged("HasError");
                }
            }
        }

        /// <summary>
        /// Determines whether [can execute load command] [the specified param].
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can execute; otherwise, <c>false</c>.</returns>
        private bool LoadCommandCanExecute(object param)
        {
            // Load may run any number of times. It only marks the view model as loaded.
            return true;
        }

        /// <summary>
        /// Loads the command execute.
        /// </summary>
        /// <param name="param">The param.</param>
        private void LoadCommandExecute(object param)
        {
            try
            {
                IsLoaded = true;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Determines whether [can execute unload command] [the specified param].
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can execute; otherwise, <c>false</c>.</returns>
        private bool UnloadCommandCanExecute(object param)
        {
            // Unload is allowed only after Load has run.
            return IsLoaded;
        }

        /// <summary>
        /// Unload command execute.
        /// </summary>
        /// <param name="param">The param.</param>
        private void UnloadCommandExecute(object param)
        {
            try
            {
                if (CancellationTokenSource != null)
                {
                    CancellationTokenSource.Cancel();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        /// <summary>
        /// Creates the items.
        /// </summary>
        /// <param name="versioningItems">The versioning items.</param>
        public void CreateItems(IVersioningItemCollection versioningItems)
        {
            // Items are appended, so calling this twice adds duplicates. A null collection throws
            // here, and nothing in this method catches it.
            foreach (var versioningItem in versioningItems)
            {
                Items.Add(new VersioningItemViewModel(versioningItem));
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="versioningItem">The versioning item.</param>
        /// <returns>VersioningItemViewModel.</returns>
        public VersioningItemViewModel GetItem(IVersioningItem versioningItem)
        {
            VersioningItemViewModel itemViewModel = null;
            foreach (var versioningItemViewModel in Items)
            {
                // Items are compared with == on the interface type, which is reference equality.
                // The first match is returned, or null if none is found.
                if (versioningItemViewModel.VersioningItem == versioningItem)
                {
                    itemViewModel = versioningItemViewModel;
                    break;
                }
            }
            return itemViewModel;
        }

        /// <summary>
        /// Gets the next item.
        /// </summary>
        /// <param name="fromItem">From item.</param>
        /// <param name="startIndex">The remove index.</param>
        /// <returns>VersioningItemViewModel.</returns>
        public VersioningItemViewModel GetNextItem(VersioningItemViewModel fromItem, int startIndex = 0)
        {
            VersioningItemViewModel item = null;
            if (Items.Count > 0)
            {
                // A null fromItem with startIndex 0 returns the first item. Otherwise the result
                // is the item after fromItem's position, or after startIndex. With 5 items and
                // fromItem at index 2 the result is Items[3], and from the last item the result is
                // null.
                if (fromItem == null && startIndex == 0)
                {
                    item = Items[0];
                }
                else
                {
                    int index = startIndex;

                    // A fromItem that is no longer in Items falls back to startIndex. A null
                    // fromItem with startIndex -1 therefore yields Items[0].
                    if (fromItem != null && Items.Contains(fromItem))
                    {
                        index = Items.IndexOf(fromItem);
                    }

                    int nextIndex = index + 1;

                    // Going past the end of the list yields null, and an empty list always yields
                    // null.
                    if (nextIndex < Items.Count)
                    {
                        item = Items[nextIndex];
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Selects the next item.
        /// </summary>
        public void SelectNextItem()
        {
            // Moves one step forward. From the last item, CurrentItem becomes null.
            CurrentItem = GetNextItem(CurrentItem);
        }
    }
}
