/*
 * Wraps one navigation element as a bindable breadcrumb entry. The title is read through from the
 * element, and selection is held locally and raised as a change notification so bound views can
 * follow it.
 */
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class BredcrumbNavigationItemViewModel : ViewModel
    {
        #region CTOR

        #region BredcrumbNavigationItemViewModel
        public BredcrumbNavigationItemViewModel(ISPNavigationElement navigation)
            : base()
        {
            this.Navigation = navigation;
        }
        #endregion

        #endregion

        #region PROPERTIES

        #region Navigation
        /// <summary>
        /// The setter raises no notification, so a view bound to Title does not refresh when
        /// Navigation is replaced after construction.
        /// </summary>
        public ISPNavigationElement Navigation
        {
            get;
            set;
        }

        #endregion 

        #region Title
        public string Title
        {
            get
            {
                // Returns an empty string rather than null when no element is set, for example
                // when the constructor was given null.
                if (Navigation != null)
                {
                    return Navigation.DisplayName;
                }
                return string.Empty;
            }
        }
        #endregion

        #region IsSelected
        private bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Notification fires only on an actual change, so assigning the same value twice
                // raises nothing the second time.
                if (isSelected != value)
                {
                    isSelected = value;
                    this.NotifyPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        #endregion
    }
}
