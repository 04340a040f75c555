using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Outlook
{
    /// <summary>
    /// Represents a meeting item.
    /// </summary>
    public class MeetingItem : OutlookItem
    {
        /// <summary>
        /// The wrapper takes ownership of the COM meeting item; DisposeManagedResouces releases it.
        /// </summary>
        public MeetingItem(Microsoft.Office.Interop.Outlook.MeetingItem outlookItem)
        {
            this.OutlookItem = outlookItem;
        }

        /// <summary>
        /// Gets the Outlook Meeting Item.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.MeetingItem OutlookItem { get; private set; }

        public override Microsoft.Office.Interop.Outlook.Inspector GetInspector()
        {
            return this.OutlookItem.GetInspector;
        }

        public override Microsoft.Office.Interop.Outlook.PropertyAccessor GetPropertyAccessor()
        {
            return this.OutlookItem.PropertyAccessor;
        }

        /// <summary>
        /// Gets the attachments collection for this item.
        /// </summary>
        public override Microsoft.Office.Interop.Outlook.Attachments GetAttachments()
        {
            return this.OutlookItem.Attachments;
        }

        /// <summary>
        /// Gets the recipients collection for this item.
        /// </summary>
        public override Microsoft.Office.Interop.Outlook.Recipients GetRecipients()
        {
            return this.OutlookItem.Recipients;
        }

        /// <summary>
        /// Gets a string that combines the storage identifier for an item and the store identifier for the folder in which the item is stored.
        /// </summary>
        public override string GetEntryId()
        {
            return this.OutlookItem.EntryID;
        }

        /// <summary>
        /// Sets the categories associated with the Outlook item.
        /// </summary>
        /// <param name="categories">The list of categories to associate with the Outlook item.</param>
        public override void Categorize(string categories)
        {
            this.OutlookItem.Categories = categories;
            // Save commits the new categories to the store at once, so each call is a write.
            this.OutlookItem.Save();
        }

        /// <summary>
        /// Marks the Outlook item as read.
        /// </summary>
        public override void MarkAsRead()
        {
            this.OutlookItem.UnRead = false;
            // Without Save the cleared unread flag would not be persisted.
            this.OutlookItem.Save();
        }

        /// <summary>
        /// Moves the Outlook item to the specified folder.
        /// </summary>
        /// <param name="outlookFolder">The target Outlook folder.</param>
        public override void Move(Microsoft.Office.Interop.Outlook.Folder outlookFolder)
        {
            this.OutlookItem.Move(outlookFolder);
        }

        /// <summary>
        /// Saves the Outlook item to the specified path in an MSG file format.
        /// </summary>
        /// <param name="filePath">The path where Outlook item will be saved.</param>
        /// <param name="saveAsHtml">A value indicating is the item will be saved as plain text or in HTML format.</param>
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                this.OutlookItem.SaveAs(filePath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olHTML);
            }
            else
            {
                // No format argument is passed, so Outlook uses its default save type.
                this.OutlookItem.SaveAs(filePath);
            }
        }

        /// <summary>
        /// Disposes the managed resouces.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            // Release, then null, so repeated disposal does not release twice; accessors used
            // afterwards throw because OutlookItem is null.
            if (this.OutlookItem != null)
            {
                if (Marshal.IsComObject(this.OutlookItem)) Marshal.ReleaseComObject(this.OutlookItem);

                this.OutlookItem = null;
            }
        }

        public override string GetAttachmentsNames()
        {
            return base.GetAttachmentsNames();
        }

        public override int? GetAttachmentsCount()
        {
            return base.GetAttachmentsCount();
        }

        public override string GetCategories()
        {
            return this.OutlookItem.Categories;
        }

        public override string GetConversationIndex()
        {
            return this.OutlookItem.ConversationIndex;
        }

        public override string GetConversationTopic()
        {
            return this.OutlookItem.ConversationTopic;
        }

        public override string GetFromName()
        {
            // Only the display name is read for meetings; GetFromAddress returns null.
            return this.OutlookItem.SenderName;
        }

        public override string GetFromAddress()
        {
            return null;
        }

        public override bool? GetHasAttachments()
        {
            return base.GetHasAttachments();
        }

        public override int? GetImportance()
        {
            return (int)this.OutlookItem.Importance;
        }

        public override string GetMessageId()
        {
            return base.GetMessageId();
        }

        public override System.DateTime? GetReceivedTime()
        {
            // An item that is not Sent returns null instead of whatever ReceivedTime holds.
            return this.OutlookItem.Sent ? (System.DateTime?)this.OutlookItem.ReceivedTime : null;
        }

        public override System.DateTime? GetReceivedTimeUTC()
        {
            // ToUniversalTime treats a DateTime of unspecified kind as local time. For example,
            // 10:00 in a UTC+2 zone becomes 08:00 UTC.
            return this.OutlookItem.Sent ? (System.DateTime?)this.OutlookItem.ReceivedTime.ToUniversalTime() : null;
        }

        public override int? GetSensitivity()
        {
            return (int)this.OutlookItem.Sensitivity;
        }

        public override System.DateTime? GetSentOn()
        {
            // Same Sent guard as the received time: an unsent item gives null.
            return this.OutlookItem.Sent ? (System.DateTime?)this.OutlookItem.SentOn : null;
        }

        public override System.DateTime? GetSentOnUTC()
        {
            // Converted the same way as the received time, treating the value as local.
            return this.OutlookItem.Sent ? (System.DateTime?)this.OutlookItem.SentOn.ToUniversalTime() : null;
        }

        public override string GetSubject()
        {
            return this.OutlookItem.Subject;
        }

        public override string GetToNames()
        {
            // To names and addresses are not read from meetings; both always return null.
            return null;
        }

        public override string GetToAddresses()
        {
            return null;
        }
    }
}
