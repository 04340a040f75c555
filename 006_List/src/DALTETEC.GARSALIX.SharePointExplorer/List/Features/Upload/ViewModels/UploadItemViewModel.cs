/*
 * Wraps one upload item for display, exposing its name as Title, whether it has direct children,
 * and a total count of descendants. The count is computed on each read by walking the item's
 * Children tree recursively, so it always reflects the current tree rather than a cached number.
 */
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using System.Security.Cryptography;
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels
{
    public class UploadItemViewModel : ViewModel
    {
        public UploadItemViewModel(IUploadItem uploadItem)
        {
            this.UploadItem = uploadItem;
        }

        public IUploadItem UploadItem {get; set;}

        /// <summary>
        /// True only when an item is set and it has at least one direct child; a null or empty
        /// Children collection both give false.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                if (this.UploadItem != null && 
                    this.UploadItem.Children != null &&
                    this.UploadItem.Children.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public string Title
        {
            get
            {
                if (this.UploadItem != null)
                {
                    return this.UploadItem.Name;
                }

                return null;
            }
        }

        /// <summary>
        /// Counts every descendant at all depths, not just direct children; for example, a root
        /// with 2 children where one has 3 children gives 2 + 3 = 5.
        /// </summary>
        public int ChildrenCount
        {
            get
            {
                int childrenCount = 0;
                this.GetChildrenCount(this.UploadItem, ref childrenCount);
                return childrenCount;
            }
        }

        /// <summary>
        /// Adds the item's direct child count to the running total, then recurses into each child;
        /// a null item or null Children adds nothing and stops that branch.
        /// </summary>
        private void GetChildrenCount(IUploadItem item, ref int childrenCount)
        {
            if (item != null && item.Children != null)
            {
                childrenCount = childrenCount + item.Children.Count;

                foreach (var child in item.Children)
                {
                    this.GetChildrenCount(child, ref childrenCount);
                }
            }
        }
    }
}
