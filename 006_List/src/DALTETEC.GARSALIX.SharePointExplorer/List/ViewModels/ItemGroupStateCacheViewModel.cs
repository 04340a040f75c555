using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    /// <summary>
    /// Keeps the expanded state of the groups (root groups and their sub groups) across reloads of a view.
    /// </summary>
    public class ItemGroupStateCacheViewModel : ViewModel
    {
        /// <summary>
        /// Guards both dictionaries, and every public member takes it.
        /// </summary>
        private readonly object syncLock = new Object();
        private readonly Dictionary<Object, Boolean> rootGroups = new Dictionary<Object, Boolean>();
        private readonly Dictionary<Object, Boolean> subGroups = new Dictionary<Object, Boolean>();

        #region Public methods
        public void Clear()
        {
            lock (this.syncLock)
            {
                this.rootGroups.Clear();
                this.subGroups.Clear();
            }
        }

        /// <summary>Gets the cached expanded state of a group, or null when the group is not cached.</summary>
        public Boolean? GetExpandedState(Object groupValue, Boolean isRootGroup)
        {
            lock (this.syncLock)
            {
                Boolean isExpanded;
                // A null group value is stored under String.Empty, so a null group and an
                // empty-string group share one cached state.
                if (this.GetGroups(isRootGroup).TryGetValue(groupValue ?? String.Empty, out isExpanded))
                    return isExpanded;

                return null;
            }
        }

        public void SetExpandedState(Object groupValue, Boolean isExpanded, Boolean isRootGroup)
        {
            lock (this.syncLock)
            {
                this.GetGroups(isRootGroup)[groupValue ?? String.Empty] = isExpanded;
            }
        }

        #endregion

        private Dictionary<Object, Boolean> GetGroups(Boolean isRootGroup)
        {
            // Root groups and sub groups live in separate dictionaries, so the same value can hold
            // a different state at each level.
            return isRootGroup ? this.rootGroups : this.subGroups;
        }
    }
}
