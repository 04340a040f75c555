// Stand-in for the Outlook host: a mail item held in memory (the MailItem interop object).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// What every in-memory item shares: its folder and its MAPI properties.
    /// </summary>
    public abstract class OutlookItemBase
    {
        protected OutlookItemBase()
        {
            Properties = new OutlookPropertyAccessor();
        }

        public OutlookFolder Folder { get; internal set; }

        public OutlookPropertyAccessor Properties { get; private set; }
    }

    /// <summary>
    /// A mail: subject, sender, recipients (To/CC/BCC), dates, body, categories and attachments.
    /// </summary>
    public class OutlookMailItem : OutlookItemBase, MailItem
    {
        public OutlookMailItem()
        {
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Body = string.Empty;
            HTMLBody = "<HTML><BODY></BODY></HTML>";
            AttachmentList = new OutlookAttachments();
            RecipientList = new OutlookRecipients();
            Inspector = new OutlookInspector();
            Importance = OlImportance.olImportanceNormal;
            Sensitivity = OlSensitivity.olNormal;
            UnRead = true;
            SavedAs = new List<KeyValuePair<string, object>>();
        }

        public OutlookAttachments AttachmentList { get; private set; }

        public OutlookRecipients RecipientList { get; private set; }

        public OutlookInspector Inspector { get; private set; }

        /// <summary>
        /// Gets the Save calls made on this item.
        /// </summary>
        public int SaveCount { get; private set; }

        /// <summary>
        /// Gets whether Delete was called.
        /// </summary>
        public bool IsDeleted { get; private set; }

        /// <summary>
        /// Gets the SaveAs calls made on this item (path and format).
        /// </summary>
        public List<KeyValuePair<string, object>> SavedAs { get; private set; }

        public Attachments Attachments { get { return AttachmentList; } }

        public string Body { get; set; }

        public string Categories { get; set; }

        public string ConversationIndex { get; set; }

        public string ConversationTopic { get; set; }

        public string EntryID { get; set; }

        public Inspector GetInspector { get { return Inspector; } }

        public OlImportance Importance { get; set; }

        public OlSensitivity Sensitivity { get; set; }

        public string Subject { get; set; }

        public bool UnRead { get; set; }

        /// <summary>
        /// Setting BCC is ignored here; Outlook replaces the BCC recipients.
        /// </summary>
        public string BCC { get { return RecipientList.Names(OlMailRecipientType.olBCC); } set { } }

        /// <summary>
        /// Setting CC is ignored here; Outlook replaces the CC recipients.
        /// </summary>
        public string CC { get { return RecipientList.Names(OlMailRecipientType.olCC); } set { } }

        public string To
        {
            get { return RecipientList.Names(OlMailRecipientType.olTo); }
            // Adds one To recipient per set, keeping earlier ones; Outlook replaces the To
            // recipients.
            set { RecipientList.Add(value); }
        }

        public string HTMLBody { get; set; }

        public DateTime ReceivedTime { get; set; }

        public Recipients Recipients { get { return RecipientList; } }

        public string SenderName { get; set; }

        public bool Sent { get; set; }

        public DateTime SentOn { get; set; }

        public string SenderEmailAddress { get; set; }

        public string SenderEmailType { get; set; }

        public PropertyAccessor PropertyAccessor { get { return Properties; } }

        public AddressEntry Sender { get; set; }

        public void Delete()
        {
            IsDeleted = true;
            if (Folder != null)
            {
                Folder.Contents.List.Remove(this);
                Folder = null;
            }
        }

        public object Move(MAPIFolder DestFldr)
        {
            ((OutlookFolder)DestFldr).AddItem(this);
            return this;
        }

        public void Save()
        {
            // Only counts the call; Outlook writes the item to its store.
            SaveCount++;
        }

        public void SaveAs(string Path, object Type)
        {
            SavedAs.Add(new KeyValuePair<string, object>(Path, Type));
            // Other types write the plain body as text; Outlook writes, for example, a .msg file
            // for olMSG.
            File.WriteAllText(Path, (Type is OlSaveAsType && (OlSaveAsType)Type == OlSaveAsType.olHTML) ? HTMLBody : Body);
        }

        /// <summary>
        /// Shows no dialog here.
        /// </summary>
        public void ShowCategoriesDialog()
        {
        }

        /// <summary>
        /// Adds a sender given by display name and SMTP address.
        /// </summary>
        public OutlookMailItem From(string name, string smtpAddress)
        {
            SenderName = name;
            SenderEmailAddress = smtpAddress;
            SenderEmailType = "SMTP";
            Sender = new OutlookAddressEntry(name, smtpAddress);
            return this;
        }
    }
}
