/*
 * Adapts an Outlook interop mail item to the OutlookItem base. Most getters pass straight through
 * to interop properties, and several defer to the base class. The sender address is resolved to
 * SMTP form when needed. Recipient address lists are built in two steps: GetRecipients filters
 * recipients by type, and GetRecipientsAddresses converts each one to an SMTP address and joins
 * them. Every COM object is released along the way, and disposing the wrapper releases the mail
 * item itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Office.Interop.Outlook;

namespace DALTETEC.GARSALIX.Outlook
{
    public class MailItem:OutlookItem
    {
        public MailItem(Microsoft.Office.Interop.Outlook.MailItem outlookItem)
            : base()
        {
            OutlookItem = outlookItem;
        }

        public Microsoft.Office.Interop.Outlook.MailItem OutlookItem { get; private set; }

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
        /// Saves as Unicode .msg by default, or as HTML when saveAsHtml is true.
        /// </summary>
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                OutlookItem.SaveAs(filePath, OlSaveAsType.olHTML);
            }
            else
            {
                OutlookItem.SaveAs(filePath, OlSaveAsType.olMSGUnicode);
            }
        }

        public override void SaveAsWebPage(string filePath)
        {
            base.SaveAsWebPage(filePath);
        }

        public override string GetAttachmentsNames()
        {
            return base.GetAttachmentsNames();
        }

        public override int? GetAttachmentsCount()
        {
            return base.GetAttachmentsCount();
        }



        public override string GetBccNames()
        {
            return OutlookItem.BCC;
        }

        public override string GetBccAddresses()
        {
            return GetRecipientsAddresses(OlMailRecipientType.olBCC);
        }

        public override string GetCategories()
        {
            return OutlookItem.Categories;
        }

        public override string GetCcNames()
        {
            return OutlookItem.CC;
        }

        public override string GetCcAddresses()
        {
            return GetRecipientsAddresses(OlMailRecipientType.olCC);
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
        /// A non-empty SenderEmailType other than "EX" (for example "SMTP") returns
        /// SenderEmailAddress directly. An Exchange or empty type, or an empty address, falls back
        /// to the Sender address entry resolved through GetSmtpAddress.
        /// </summary>
        public override string GetFromAddress()
        {
            string result = null;

            string emailType = OutlookItem.SenderEmailType;

            if (!string.IsNullOrWhiteSpace(emailType) && !emailType.Equals("EX", StringComparison.OrdinalIgnoreCase))
            {
                result = OutlookItem.SenderEmailAddress;
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                AddressEntry sender = null;

                try
                {
                    sender = OutlookItem.Sender;

                    if (sender != null)
                    {
                        result = GetSmtpAddress(sender);
                    }
                }
                finally
                {
                    // The sender COM object is released even if GetSmtpAddress throws.
                    if (sender != null)
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(sender)) System.Runtime.InteropServices.Marshal.ReleaseComObject(sender);
                        sender = null;
                    }
                }
            }

            return result;
        }


        public override bool? GetHasAttachments()
        {
            return base.GetHasAttachments();
        }


        public override int? GetImportance()
        {
            return (int)OutlookItem.Importance;
        }


        /// <summary>
        /// Mailbox name and address are always null for mail items.
        /// </summary>
        public override string GetMailboxName()
        {
            return null;
        }

        public override string GetMailboxAddress()
        {
            return null;
        }


        public override string GetMessageId()
        {
            return base.GetMessageId();
        }



        /// <summary>
        /// Returns null when the item's Sent flag is false.
        /// </summary>
        public override DateTime? GetReceivedTime()
        {
            return OutlookItem.Sent ? OutlookItem.ReceivedTime : new DateTime?();
        }

        public override DateTime? GetReceivedTimeUTC()
        {
            // ToUniversalTime treats a local or unspecified time as local before converting it.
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

        public override string GetToNames()
        {
            return OutlookItem.To;
        }

        public override string GetToAddresses()
        {
            return GetRecipientsAddresses(OlMailRecipientType.olTo);
        }

        #region Helpers
        /// <summary>
        /// Walks the recipients from 1 to Count and keeps those whose Type equals recipientType.
        /// The kept COM objects are returned unreleased and become the caller's responsibility.
        /// </summary>
        private List<Recipient> GetRecipients(OlMailRecipientType recipientType)
        {
            List<Recipient> recipients = new List<Recipient>();

            Recipients outlookRecipients = null;

            try
            {
                outlookRecipients = this.OutlookItem.Recipients;

                if (outlookRecipients != null)
                {
                    int count = outlookRecipients.Count;
                    for (int i = 1; i <= count; i++)
                    {
                        Recipient outlookRecipient = null;

                        try
                        {
                            outlookRecipient = outlookRecipients[i];

                            if (outlookRecipient != null)
                            {
                                if (outlookRecipient.Type == (int)recipientType)
                                {
                                    recipients.Add(outlookRecipient);
                                }
                            }
                        }
                        finally
                        {
                            if (outlookRecipient != null)
                            {
                                // Only recipients that were not kept are released here; the ones
                                // in the returned list stay alive for the caller.
                                if (!recipients.Contains(outlookRecipient))
                                {
                                    if (System.Runtime.InteropServices.Marshal.IsComObject(outlookRecipient)) System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookRecipient);
                                    outlookRecipient = null;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The Recipients collection itself is always released.
                if (outlookRecipients != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(outlookRecipients)) System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookRecipients);
                    outlookRecipients = null;
                }
            }

            return recipients;
        }

        /// <summary>
        /// Joins the SMTP addresses with "; " after every entry except the last, so a, b and c give
        /// "a; b; c". Recipients with a blank address are skipped, and an empty result comes back
        /// as null.
        /// </summary>
        private string GetRecipientsAddresses(OlMailRecipientType recipientType)
        {
            StringBuilder result = new StringBuilder();

            List<Recipient> recipients = GetRecipients(recipientType);

            if (recipients != null)
            {
                for (int i = 0; i < recipients.Count; i++)
                {
                    Recipient recipient = recipients[i];

                    try
                    {
                        if (recipient != null)
                        {
                            string emailAddress = GetSmtpAddress(recipient);

                            if (!string.IsNullOrWhiteSpace(emailAddress))
                            {
                                if (i == recipients.Count - 1)
                                {
                                    result.Append(emailAddress);
                                }
                                else
                                {
                                    result.AppendFormat("{0}; ", emailAddress);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Each recipient handed over by GetRecipients is released once it has been
                        // used.
                        if (recipient != null)
                        {
                            if (System.Runtime.InteropServices.Marshal.IsComObject(recipient)) System.Runtime.InteropServices.Marshal.ReleaseComObject(recipient);
                            recipient = null;
                        }
                    }
                }

                recipients.Clear();
            }

            string results = result.ToString();
            if (!string.IsNullOrWhiteSpace(results))
            {
                return results;
            }

            return null;
        }
        #endregion


        /// <summary>
        /// Releases the wrapped mail item and sets it to null so that later calls cannot reach it.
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
