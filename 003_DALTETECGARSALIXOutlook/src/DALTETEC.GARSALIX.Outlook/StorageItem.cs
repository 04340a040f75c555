using System;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Outlook
{
    /// <summary>
    /// Represents a storage item.
    /// </summary>
    public class StorageItem : OutlookItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StorageItem"/> class
        /// </summary>
        public StorageItem(Microsoft.Office.Interop.Outlook.StorageItem outlookItem)
        {
            // Storage items take part only in identification. Categorize, MarkAsRead, Move and
            // SaveAs always throw NotSupportedException, and the other members fall back to the
            // base OutlookItem.
            this.OutlookItem = outlookItem;
        }

        /// <summary>
        /// Gets the Outlook item.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.StorageItem OutlookItem { get; private set; }

        /// <summary>
        /// Not supported for storage items.
        /// </summary>
        /// <param name="categories">The list of categories to associate with the Outlook item.</param>
        public override void Categorize(string categories)
        {
            // Callers that handle items generically must expect this exception from a StorageItem,
            // or check the type first.
            throw new NotSupportedException("StorageItem.Categorize");
        }

        /// <summary>
        /// Not supported for storage items.
        /// </summary>
        public override void MarkAsRead()
        {
            throw new NotSupportedException("StorageItem.MarkAsRead");
        }

        /// <summary>
        /// Not supported for storage items.
        /// </summary>
        /// <param name="outlookFolder">The Outlook folder in which the Outlook item will be moved.</param>
        public override void Move(Microsoft.Office.Interop.Outlook.Folder outlookFolder)
        {
            throw new NotSupportedException("StorageItem.Move");
        }

        /// <summary>
        /// Not supported for storage items.
        /// </summary>
        /// <param name="filePath">The physical location for the Outlook item.</param>
        /// <param name="saveAsHtml">A value indicating is the item will be saved as plain text or in HTML format.</param>
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            // SaveAs is refused whatever the value of saveAsHtml.
            throw new NotSupportedException("StorageItem.SaveAs");
        }

        /// <summary>
        /// Gets a string that combines the storage identifier for an item and the store identifier for the folder in which the item is stored.
        /// </summary>
        public override string GetEntryId()
        {
            return this.OutlookItem.EntryID;
        }

        /// <summary>
        /// Disposes the managed resouces.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            if (this.OutlookItem != null)
            {
                // The wrapper is released only if it really is a COM object. The property is then
                // cleared so that a repeated dispose does nothing.
                if (Marshal.IsComObject(this.OutlookItem)) Marshal.ReleaseComObject(this.OutlookItem);

                this.OutlookItem = null;
            }
        }
    }
}
