/*
 * Adapts an Outlook sharing item to the OutlookItem base, forwarding each operation and property
 * read to the wrapped COM object. Unlike the post item wrapper, it exposes the item's recipients.
 * Its received and sent times are reported only once the item has been sent. Categorize and
 * MarkAsRead save the item immediately, while Move and SaveAs do not call Save. Disposal releases
 * the COM reference and clears it, so no member that reads OutlookItem may be used afterwards.
 */
using System;
using System.Runtime.InteropServices;
using DALTETEC.GARSALIX.Infrastructure.Logging;
namespace DALTETEC.GARSALIX.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    public class SharingItem : OutlookItem
    {
        public SharingItem(Outlook.SharingItem outlookItem)
        {
            this.OutlookItem = outlookItem;
        }
        #region Public Members
        public Outlook.SharingItem OutlookItem
        {
            get;
            private set;
        }
        public override Outlook.Inspector GetInspector()
        {
            return this.OutlookItem.GetInspector;
        }
        public override Outlook.PropertyAccessor GetPropertyAccessor()
        {
            return this.OutlookItem.PropertyAccessor;
        }
        public override Outlook.Attachments GetAttachments()
        {
            return this.OutlookItem.Attachments;
        }
        public override Outlook.Recipients GetRecipients()
        {
            // Returns the item's Recipients collection; disposal releases only the item itself,
            // not this collection.
            return this.OutlookItem.Recipients;
        }
        public override string GetEntryId()
        {
            return this.OutlookItem.EntryID;
        }
        public override void Categorize(string categories)
        {
            // Replaces the whole category string, and Save persists it at once.
            this.OutlookItem.Categories = categories;
            this.OutlookItem.Save();
        }
        public override void MarkAsRead()
        {
            this.OutlookItem.UnRead = false;
            this.OutlookItem.Save();
        }
        public override void Move(Outlook.Folder outlookFolder)
        {
            this.OutlookItem.Move(outlookFolder);
        }
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                this.OutlookItem.SaveAs(filePath, Outlook.OlSaveAsType.olHTML);
            }
            else
            {
                this.OutlookItem.SaveAs(filePath);
            }
        }
        #endregion
        #region Disposable Pattern Members
        protected override void DisposeManagedResouces()
        {
            if (OutlookItem != null)
            {
                // Releases this wrapper's reference once; clearing the property keeps a repeated
                // dispose from releasing it again.
                if (Marshal.IsComObject(OutlookItem)) Marshal.ReleaseComObject(OutlookItem);
                OutlookItem = null;
            }
        }
        #endregion
        #region Interface IMessage Methods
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
            return OutlookItem.Categories;
        }
        public override string GetConversationIndex()
        {
            return OutlookItem.ConversationIndex;
        }
        public override string GetConversationTopic()
        {
            return OutlookItem.ConversationTopic;
        }
        public override bool? GetHasAttachments()
        {
            return base.GetHasAttachments();
        }
        public override int? GetImportance()
        {
            // Returns the numeric value of the Outlook enum; Sensitivity works the same way.
            return (int)OutlookItem.Importance;
        }
        public override string GetMessageId()
        {
            return base.GetMessageId();
        }
        public override DateTime? GetReceivedTime()
        {
            // For an unsent item, such as a draft, this and the other three time getters return
            // null without reading the time at all.
            if (OutlookItem.Sent)
            {
                return OutlookItem.ReceivedTime;
            }
            return null;
        }
        public override DateTime? GetReceivedTimeUTC()
        {
            if (OutlookItem.Sent)
            {
                // ToUniversalTime treats a value whose Kind is Local or Unspecified as local time
                // and converts it using the machine's time zone.
                return OutlookItem.ReceivedTime.ToUniversalTime();
            }
            return null;
        }
        public override int? GetSensitivity()
        {
            return (int)OutlookItem.Sensitivity;
        }
        public override DateTime? GetSentOn()
        {
            if (OutlookItem.Sent)
            {
                return OutlookItem.SentOn;
            }
            return null;
        }
        public override DateTime? GetSentOnUTC()
        {
            if (OutlookItem.Sent)
            {
                return OutlookItem.SentOn.ToUniversalTime();
            }
            return null;
        }
        public override string GetSubject()
        {
            return OutlookItem.Subject;
        }
        #endregion
    }
}
