/*
 * Backs the dialog that moves a saved navigation element between groups. The load command takes
 * the NavigationViewModel and reads the element to move from its DialogData. The save command
 * removes the element from its parent group's collection and adds it to the destination group's
 * collection, or to the root collection. It then saves the navigation cache and closes the dialog.
 * Exceptions are logged rather than thrown.
 */
using System;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    /// <summary>
    /// The view model of the 'move to' dialog: moves a saved link or group from its group to another group (or the root).
    /// </summary>
    public class MoveToViewModel : ViewModel
    {
        #region Variables

        private NavigationItemViewModelBase navigationItem;
        private NavigationItemGroupViewModel destinationGroup;

        #endregion

        #region Constructor

        public MoveToViewModel()
        {
            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.SaveCommand = new Command(SaveCommandExecute, SaveCommandCanExecute);
        }

        #endregion

        #region Properties

        public NavigationViewModel Navigation { get; set; }

        public NavigationItemViewModelBase NavigationItem
        {
            get { return this.navigationItem; }
            set
            {
                if (this.navigationItem != value)
                {
                    this.navigationItem = value;
                    NotifyPropertyChanged("NavigationItem");
                }
            }
        }

        public NavigationItemGroupViewModel DestinationGroup
        {
            get { return this.destinationGroup; }
            set
            {
                if (this.destinationGroup != value)
                {
                    this.destinationGroup = value;
                    NotifyPropertyChanged("DestinationGroup");
                }
            }
        }

        #endregion

        #region Commands

        public Command SaveCommand { get; private set; }

        #endregion

        #region Commands actions

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        private void LoadCommandExecute(object param)
        {
            // Any other parameter leaves Navigation null, which keeps SaveCommand disabled.
            this.Navigation = param as NavigationViewModel;
            if (this.Navigation != null)
            {
                this.NavigationItem = this.Navigation.DialogData as NavigationItemViewModelBase;
            }
        }

        private bool SaveCommandCanExecute(object param)
        {
            // The parent must be a group, because saving removes the element from that parent's
            // collection.
            return this.Navigation != null && this.NavigationItem != null && this.NavigationItem.SPNavigationElement != null &&
                this.NavigationItem.ParentItem is NavigationItemGroupViewModel;
        }

        private void SaveCommandExecute(object param)
        {
            try
            {
                ISPNavigationElement spNavigationElement = this.NavigationItem.SPNavigationElement;
                NavigationItemGroupViewModel sourceGroup = (NavigationItemGroupViewModel)this.NavigationItem.ParentItem;
                // A null destination, or one that is not a navigation group, means the root of the
                // saved navigation.
                ItemsSource<ISPNavigationElement> destination = this.DestinationGroup != null && this.DestinationGroup.IsNavigationGroup
                    ? this.DestinationGroup.ObservableSPNavigationElements
                    : this.Navigation.NavigationCacheService.SPNavigationElements;

                // Nothing moves when the destination is the current group, or when it is the moved
                // group itself or lies below it. For the root destination, DestinationGroup is
                // null and the check passes.
                if (destination != sourceGroup.ObservableSPNavigationElements && !IsItemOrSubItem(this.DestinationGroup))
                {
                    // The element is removed before it is added, so it sits in only one collection
                    // at a time.
                    sourceGroup.ObservableSPNavigationElements.Remove(spNavigationElement);
                    destination.Add(spNavigationElement);

                    // The cache is saved only after an actual move.
                    if (this.Navigation.NavigationCacheService.SaveCommand.CanExecute(null))
                    {
                        this.Navigation.NavigationCacheService.SaveCommand.Execute(null);
                    }
                }

                // The dialog closes even when nothing was moved.
                if (this.Navigation.CloseDialogCommand.CanExecute(null))
                {
                    this.Navigation.CloseDialogCommand.Execute(null);
                }
            }
            catch (Exception exception)
            {
                // When an exception is thrown before this point, the dialog stays open.
                Logger.Current.Log(exception);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the group is the moved item or lies below it (a group cannot be moved into itself).
        /// </summary>
        private bool IsItemOrSubItem(NavigationItemViewModelBase group)
        {
            // Walks from the destination up its parents to the root, looking for the moved item.
            for (NavigationItemViewModelBase item = group; item != null; item = item.ParentItem)
            {
                if (item == this.NavigationItem)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
