/*
 * Remembers which item ids are selected, as a list without blanks or duplicates. Every read and
 * write takes the same private lock. Adding checks membership first, so adding an id twice keeps
 * one copy, and removing an absent or blank id does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class ItemSelectionCacheViewModel : ViewModel
    {
        private readonly object syncLock = new Object();
        private List<String> cachedItemIds;

        public ItemSelectionCacheViewModel()
        {
            this.cachedItemIds = new List<string>();
        }

        #region Public methods
        public void Clear()
        {
            lock (this.syncLock)
            {
                this.cachedItemIds.Clear();
            }
        }

        public IEnumerable<String> GetSelectedItemIds()
        {
            lock (this.syncLock)
            {
                // Returns the cached list itself, not a copy, so the caller sees later changes and
                // reads it outside the lock.
                return this.cachedItemIds;
            }
        }

        public Boolean GetSelectedState(String itemId)
        {
            lock (this.syncLock)
            {
                // Blank ids are never stored, so they report false without a search.
                if (!String.IsNullOrWhiteSpace(itemId))
                    return this.cachedItemIds.Contains(itemId);

                return false;
            }
        }

        public void SetSelectedState(String itemId)
        {
            lock (this.syncLock)
            {
                if (!String.IsNullOrWhiteSpace(itemId) && !this.cachedItemIds.Contains(itemId))
                    this.cachedItemIds.Add(itemId);
            }
        }

        public void SetSelectedState(IEnumerable<String> itemIds)
        {
            lock (this.syncLock)
            {
                // Each id goes through the same blank and duplicate checks as the single-id
                // overload; a null sequence throws.
                foreach (var item in itemIds)
                {
                    if (!String.IsNullOrWhiteSpace(item) && !this.cachedItemIds.Contains(item))
                        this.cachedItemIds.Add(item);
                }
            }
        }

        public void Remove(String itemId)
        {
            lock (this.syncLock)
            {
                if (!String.IsNullOrWhiteSpace(itemId) && this.cachedItemIds.Contains(itemId))
                    this.cachedItemIds.Remove(itemId);
            }
        }

        #endregion
    }
}
