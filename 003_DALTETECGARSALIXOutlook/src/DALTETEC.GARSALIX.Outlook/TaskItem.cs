/*
 * Adapts an Outlook task to the shared OutlookItem contract by forwarding each accessor and action
 * to the wrapped interop TaskItem. Categorize and MarkAsRead save the task right away. Disposal
 * releases the COM reference and clears OutlookItem, so the wrapper must not be used afterwards.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Attachments = Microsoft.Office.Interop.Outlook.Attachments;

namespace DALTETEC.GARSALIX.Outlook
{    
    public class TaskItem : OutlookItem
    {
        public TaskItem(Microsoft.Office.Interop.Outlook.TaskItem outlookItem)
        {
            this.OutlookItem = outlookItem;
        }

        public Microsoft.Office.Interop.Outlook.TaskItem OutlookItem
        {
            get;
            private set;
        }
        public override Inspector GetInspector()
        {
            return this.OutlookItem.GetInspector;
        }

        public override PropertyAccessor GetPropertyAccessor()
        {
            return this.OutlookItem.PropertyAccessor;
        }

        public override Attachments GetAttachments()
        {
            return this.OutlookItem.Attachments;
        }

        public override Recipients GetRecipients()
        {
            return this.OutlookItem.Recipients;
        }

        public override string GetEntryId()
        {
            return this.OutlookItem.EntryID;
        }

        /// <summary>
        /// Replaces the whole categories string rather than adding to it, and saves at once so the
        /// change persists without a further call.
        /// </summary>
        public override void Categorize(string categories)
        {
            this.OutlookItem.Categories = categories;
            this.OutlookItem.Save();
        }

        public override void MarkAsRead()
        {
            this.OutlookItem.UnRead = false;
            this.OutlookItem.Save();
        }

        public override void Move(Folder outlookFolder)
        {
            this.OutlookItem.Move(outlookFolder);
        }

        /// <summary>
        /// With saveAsHtml the task is written as OlSaveAsType.olHTML; otherwise SaveAs gets only
        /// the path, and Outlook picks its default format for a task.
        /// </summary>
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                this.OutlookItem.SaveAs(filePath, OlSaveAsType.olHTML);
            }
            else
            {
                this.OutlookItem.SaveAs(filePath);
            }
        }

        /// <summary>
        /// Releases only the wrapped task's COM reference and sets it to null; a later call sees
        /// null and does nothing.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            if (this.OutlookItem != null)
            {
                if (Marshal.IsComObject(this.OutlookItem)) Marshal.ReleaseComObject(this.OutlookItem);
                this.OutlookItem = null;
            }
        }

        /// <summary>
        /// The attachment-name, attachment-count, has-attachments and message-id overrides all
        /// defer to the OutlookItem base versions.
        /// </summary>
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

        public override bool? GetHasAttachments()
        {
            return base.GetHasAttachments();
        }

        public override int? GetImportance()
        {
            // Casts the OlImportance enum to its number: olImportanceLow 0, olImportanceNormal 1,
            // olImportanceHigh 2.
            return (int)this.OutlookItem.Importance;
        }

        public override string GetMessageId()
        {
            return base.GetMessageId();
        }
    }
}
