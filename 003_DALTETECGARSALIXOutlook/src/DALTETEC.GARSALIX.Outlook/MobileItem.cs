/*
 * Adapts an Outlook interop mobile item to the OutlookItem base in the same way as MailItem,
 * passing most getters through to interop properties or to the base. It differs in a few places:
 * the sender address, To names and To addresses always return null, and a non-HTML save lets
 * Outlook pick the format. Disposing the wrapper releases the interop item.
 */
using System;

using Microsoft.Office.Interop.Outlook;

namespace DALTETEC.GARSALIX.Outlook
{
    public class MobileItem : OutlookItem
    {
        public MobileItem(Microsoft.Office.Interop.Outlook.MobileItem outlookItem)
            : base()
        {
            OutlookItem = outlookItem;
        }

        public Microsoft.Office.Interop.Outlook.MobileItem OutlookItem { get; private set; }

        public override Inspector GetInspector()
        {
            return OutlookItem.GetInspector;
        }

        public override PropertyAccessor GetPropertyAccessor()
        {
            return OutlookItem.PropertyAccessor;
        }

        public override Attachments GetAttachments()
        {
            return OutlookItem.Attachments;
        }

        public override Recipients GetRecipients()
        {
            return OutlookItem.Recipients;
        }

        public override string GetEntryId()
        {
            return OutlookItem.EntryID;
        }

        /// <summary>
        /// Replaces the whole categories string, then saves the item immediately.
        /// </summary>
        public override void Categorize(string categories)
        {
            OutlookItem.Categories = categories;
            OutlookItem.Save();
        }

        /// <summary>
        /// Clears the unread flag and saves at once.
        /// </summary>
        public override void MarkAsRead()
        {
            OutlookItem.UnRead = false;
            OutlookItem.Save();
        }

        public override void Move(Folder outlookFolder)
        {
            OutlookItem.Move(outlookFolder);
        }

        /// <summary>
        /// Saves as HTML when saveAsHtml is true. Otherwise Type.Missing is passed, so Outlook uses
        /// its default format for the item.
        /// </summary>
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                OutlookItem.SaveAs(filePath, OlSaveAsType.olHTML);
            }
            else
            {
                OutlookItem.SaveAs(filePath, Type.Missing);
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

        public override string GetFromName()
        {
            return OutlookItem.SenderName;
        }


        /// <summary>
        /// Always null for mobile items.
        /// </summary>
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
            return (int)OutlookItem.Importance;
        }


        public override string GetMessageId()
        {
            return base.GetMessageId();
        }



        /// <summary>
        /// Returns null when the Sent flag is false; the UTC variant converts a local or
        /// unspecified time.
        /// </summary>
        public override DateTime? GetReceivedTime()
        {
            return OutlookItem.Sent ? OutlookItem.ReceivedTime : new DateTime?();
        }

        public override DateTime? GetReceivedTimeUTC()
        {
            return OutlookItem.Sent ? OutlookItem.ReceivedTime.ToUniversalTime() : new DateTime?();
        }

        public override int? GetSensitivity()
        {
            return (int)OutlookItem.Sensitivity;
        }

        public override DateTime? GetSentOn()
        {
            return OutlookItem.Sent ? OutlookItem.SentOn : new DateTime?();
        }

        public override DateTime? GetSentOnUTC()
        {
            return OutlookItem.Sent ? OutlookItem.SentOn.ToUniversalTime() : new DateTime?();
        }

        public override string GetSubject()
        {
            return OutlookItem.Subject;
        }

        /// <summary>
        /// To names and To addresses are always null for mobile items.
        /// </summary>
        public override string GetToNames()
        {
            return null;
        }

        public override string GetToAddresses()
        {
            return null;
        }


        /// <summary>
        /// Releases the wrapped interop item and sets it to null.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            if (OutlookItem != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(OutlookItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(OutlookItem);
                OutlookItem = null;
            }
        }
    }
}
