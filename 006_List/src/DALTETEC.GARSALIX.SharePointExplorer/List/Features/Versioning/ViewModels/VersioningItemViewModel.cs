/*
 * Wraps one versioning item so a view can bind to it, raising a change notification when the
 * wrapped item is replaced. Its title is read through to the underlying SharePoint item.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels
{
    public class VersioningItemViewModel : ViewModel
    {
        public VersioningItemViewModel(IVersioningItem versioningItem)
        {
            this.VersioningItem = versioningItem;
        }

        private IVersioningItem versioningItem;

        public IVersioningItem VersioningItem
        {
            get
            {
                return this.versioningItem;
            }
            set
            {
                // Reference comparison, so assigning the same instance again raises no
                // notification.
                if (this.versioningItem != value)
                {
                    this.versioningItem = value;
                    this.NotifyPropertyChanged("VersioningItem");
                }
            }
        }

        /// <summary>
        /// Falls back to an empty string rather than null when either the wrapper's item or its
        /// SharePoint item is missing; because it is computed, replacing VersioningItem does not
        /// raise a change notification for Title by itself.
        /// </summary>
        public string Title
        {
            get
            {
                if (this.VersioningItem != null && this.VersioningItem.SPItem != null)
                {
                    return this.VersioningItem.SPItem.Title;
                }

                return string.Empty;
            }
        }
    }
}
