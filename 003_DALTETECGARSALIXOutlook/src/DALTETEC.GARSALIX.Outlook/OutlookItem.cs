/*
 * Wraps Outlook COM items behind a common base type. A static factory classifies a raw COM object,
 * or looks one up by entry id through the shared MAPI session, and builds the matching derived
 * wrapper. The base supplies null or no-op defaults for the per-item reads and actions, which
 * derived wrappers override. On top of those defaults it adds shared helpers. The attachment
 * helpers split an item's attachments into regular and MHTML-embedded lists and hand the kept COM
 * references to the caller, who must release them. SMTP resolution tries a recipient's own
 * property first and then falls back to its address entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using System.Reflection;
using DALTETEC.GARSALIX.Infrastructure.Core;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Outlook.Utilities;
using Exception = System.Exception;
using Category = DALTETEC.GARSALIX.Infrastructure.Logging.Category;

namespace DALTETEC.GARSALIX.Outlook
{
    /// <summary>
    /// Derived wrappers override the virtual getters. A getter left at its base version reports
    /// null, meaning the value is not available for that item kind.
    /// </summary>
    public abstract class OutlookItem : Disposable
    {
        #region protected const fields

        /// <summary>
        /// Property name passed to PropertyAccessor.GetProperty to read an attachment's flag value.
        /// The attachment classification compares that value with ATT_MHTML_REF.
        /// </summary>
        protected const string PR_ATTACH_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x37140003";

        /// <summary>
        /// The flag value is parsed to an int and compared for equality. A parsed value of 4 marks
        /// the attachment as embedded, and any other parsed value leaves it regular.
        /// </summary>
        protected const int ATT_MHTML_REF = 4;

        /// <summary>
        /// Property name that GetMessageId reads through the item's property accessor.
        /// </summary>
        protected const string PR_INTERNET_MESSAGE_ID = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";

        /// <summary>
        /// Property name for the SMTP address, read from recipients and from Exchange address
        /// entries by the GetSmtpAddress overloads.
        /// </summary>
        protected const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        protected const string PR_EMS_AB_PROXY_ADDRESSES = "http://schemas.microsoft.com/mapi/proptag/0x800F101E";

        protected const string PR_SENDER_ENTRYID = "http://schemas.microsoft.com/mapi/proptag/0x0C190102";

        #endregion // protected const fields

        /// <summary>
        /// Classifies the object with ResolveItemType, then casts it to the matching interop
        /// interface and wraps it. Null input, or an object matching none of the known interfaces,
        /// returns null, so callers must check the result. The COM object is passed to the
        /// wrapper's constructor and is not released here.
        /// </summary>
        public static OutlookItem FromOutlookItem(object outlookItem)
        {
            OutlookItemType outlookItemType = ResolveItemType(outlookItem);

            switch (outlookItemType)
            {
                case OutlookItemType.AppointmentItem:
                    return new AppointmentItem((Microsoft.Office.Interop.Outlook.AppointmentItem)outlookItem);
                case OutlookItemType.ContactItem:
                    return new ContactItem((Microsoft.Office.Interop.Outlook.ContactItem)outlookItem);
                case OutlookItemType.DistListItem:
                    return new DistListItem((Microsoft.Office.Interop.Outlook.DistListItem)outlookItem);
                case OutlookItemType.DocumentItem:
                    return new DocumentItem((Microsoft.Office.Interop.Outlook.DocumentItem)outlookItem);
                case OutlookItemType.JournalItem:
                    return new JournalItem((Microsoft.Office.Interop.Outlook.JournalItem)outlookItem);
                case OutlookItemType.MailItem:
                    return new MailItem((Microsoft.Office.Interop.Outlook.MailItem)outlookItem);
                case OutlookItemType.MeetingItem:
                    return new MeetingItem((Microsoft.Office.Interop.Outlook.MeetingItem)outlookItem);
                case OutlookItemType.NoteItem:
                    return new NoteItem((Microsoft.Office.Interop.Outlook.NoteItem)outlookItem);
                case OutlookItemType.PostItem:
                    return new PostItem((Microsoft.Office.Interop.Outlook.PostItem)outlookItem);
                case OutlookItemType.RemoteItem:
                    return new RemoteItem((Microsoft.Office.Interop.Outlook.RemoteItem)outlookItem);
                case OutlookItemType.ReportItem:
                    return new ReportItem((Microsoft.Office.Interop.Outlook.ReportItem)outlookItem);
                case OutlookItemType.SharingItem:
                    return new SharingItem((Microsoft.Office.Interop.Outlook.SharingItem)outlookItem);
                case OutlookItemType.TaskItem:
                    return new TaskItem((Microsoft.Office.Interop.Outlook.TaskItem)outlookItem);
                case OutlookItemType.TaskRequestAcceptItem:
                    return new TaskRequestAcceptItem((Microsoft.Office.Interop.Outlook.TaskRequestAcceptItem)outlookItem);
                case OutlookItemType.TaskRequestDeclineItem:
                    return new TaskRequestDeclineItem((Microsoft.Office.Interop.Outlook.TaskRequestDeclineItem)outlookItem);
                case OutlookItemType.TaskRequestItem:
                    return new TaskRequestItem((Microsoft.Office.Interop.Outlook.TaskRequestItem)outlookItem);
                case OutlookItemType.TaskRequestUpdateItem:
                    return new TaskRequestUpdateItem((Microsoft.Office.Interop.Outlook.TaskRequestUpdateItem)outlookItem);
                case OutlookItemType.StorageItem:
                    return new StorageItem((Microsoft.Office.Interop.Outlook.StorageItem)outlookItem);
                case OutlookItemType.MobileItem:
                    return new MobileItem((Microsoft.Office.Interop.Outlook.MobileItem)outlookItem);
                // Both the unknown kind and any other enum value yield null rather than an
                // exception.
                case OutlookItemType.Unkown:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Looks the item up by its entry id through MapiUtility.Current, so SetApplication must
        /// have run first for CurrentSession to be set. A blank or whitespace id is rejected with
        /// ArgumentNullException. A lookup that yields null raises a general Exception. A found
        /// item of an unrecognised kind still comes back as null from FromOutlookItem.
        /// </summary>
        public static OutlookItem FromEntryId(string entryId)
        {
            if (string.IsNullOrWhiteSpace(entryId))
            {
                throw new ArgumentNullException("entryId");
            }

            object outlookItem = MapiUtility.Current.CurrentSession.GetItemFromID(entryId);
            if (outlookItem == null)
            {
                throw new Exception("Could not resolve Outlook item.");
            }

            return OutlookItem.FromOutlookItem(outlookItem);
        }

        /// <summary>
        /// Tests the object against each interop interface in a fixed order and returns the first
        /// match. Because `is` on a COM object queries for the interface, an object answering to
        /// several interfaces gets the earliest one (MobileItem is tested before NoteItem,
        /// StorageItem before TaskItem). Null and unrecognised objects fall through to Unkown.
        /// </summary>
        public static OutlookItemType ResolveItemType(object outlookItem)
        {
            if (outlookItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
            {
                return OutlookItemType.AppointmentItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.ContactItem)
            {
                return OutlookItemType.ContactItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.DistListItem)
            {
                return OutlookItemType.DistListItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.DocumentItem)
            {
                return OutlookItemType.DocumentItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.JournalItem)
            {
                return OutlookItemType.JournalItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.MailItem)
            {
                return OutlookItemType.MailItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.MeetingItem)
            {
                return OutlookItemType.MeetingItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.MobileItem)
            {
                return OutlookItemType.MobileItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.NoteItem)
            {
                return OutlookItemType.NoteItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.PostItem)
            {
                return OutlookItemType.PostItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.RemoteItem)
            {
                return OutlookItemType.RemoteItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.ReportItem)
            {
                return OutlookItemType.ReportItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.SharingItem)
            {
                return OutlookItemType.SharingItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.StorageItem)
            {
                return OutlookItemType.StorageItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.TaskItem)
            {
                return OutlookItemType.TaskItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.TaskRequestAcceptItem)
            {
                return OutlookItemType.TaskRequestAcceptItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.TaskRequestDeclineItem)
            {
                return OutlookItemType.TaskRequestDeclineItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.TaskRequestItem)
            {
                return OutlookItemType.TaskRequestItem;
            }
            else if (outlookItem is Microsoft.Office.Interop.Outlook.TaskRequestUpdateItem)
            {
                return OutlookItemType.TaskRequestUpdateItem;
            }

            return OutlookItemType.Unkown;
        }

        public virtual Microsoft.Office.Interop.Outlook.Inspector GetInspector()
        {
            return null;
        }

        /// <summary>
        /// Returns null in the base, which makes GetMessageId return null. Callers release a
        /// returned accessor after use, as GetMessageId does.
        /// </summary>
        public virtual Microsoft.Office.Interop.Outlook.PropertyAccessor GetPropertyAccessor()
        {
            return null;
        }

        /// <summary>
        /// Returns null in the base, which makes both attachment filters return empty lists.
        /// GetAttachmentsCount then returns 0 and GetAttachmentsNames returns null.
        /// </summary>
        public virtual Microsoft.Office.Interop.Outlook.Attachments GetAttachments()
        {
            return null;
        }

        public virtual Microsoft.Office.Interop.Outlook.Recipients GetRecipients()
        {
            return null;
        }

        public virtual string GetEntryId()
        {
            return null;
        }

        /// <summary>
        /// Categorize, MarkAsRead, Move(Folder) and SaveAs do nothing in the base. Calling them on
        /// a wrapper that does not override them has no effect and raises no error.
        /// </summary>
        public virtual void Categorize(string categories)
        {

        }

        public virtual void MarkAsRead()
        {

        }

        /// <summary>
        /// Resolves the path to an entry id through OutlookFolderInfo, fetches the folder from the
        /// shared session and hands it to the Move(Folder) overload. If the fetched object is not a
        /// Folder, the `as` cast gives null and null is passed on. The folder is released in
        /// finally whether or not the move throws, and any exception still propagates.
        /// </summary>
        public virtual void Move(string outlookFolderPath)
        {
            Microsoft.Office.Interop.Outlook.Folder outlookFolder = null;
            try
            {
                OutlookFolderInfo folderInfo = OutlookFolderInfo.FromOutlookFolderPath(outlookFolderPath);
                outlookFolder = MapiUtility.Current.CurrentSession.GetFolderFromID(folderInfo.EntryId) as Microsoft.Office.Interop.Outlook.Folder;
                Move(outlookFolder);
            }
            finally
            {
                if (outlookFolder != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(outlookFolder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookFolder);
                    outlookFolder = null;
                }
            }
        }

        public virtual void Move(Microsoft.Office.Interop.Outlook.Folder outlookFolder)
        {

        }

        public virtual void SaveAs(string filePath, bool saveAsHtml = false)
        {

        }

        /// <summary>
        /// Passes this wrapper itself to HtmlUtility, which writes it to filePath.
        /// </summary>
        public virtual void SaveAsWebPage(string filePath)
        {
            HtmlUtility.SaveAsWebPage(this, filePath);
        }

        /// <summary>
        /// Joins the file names of regular (non-embedded) attachments with "; ", e.g. report.pdf
        /// and photo.png give "report.pdf; photo.png". Returns null both when there are no such
        /// attachments and when the list is null. Each attachment is released after its name is
        /// read, because GetRealAttachments hands over the references it kept.
        /// </summary>
        public virtual string GetAttachmentsNames()
        {
            string result = null;

            List<Microsoft.Office.Interop.Outlook.Attachment> itemAttachments = GetRealAttachments();
            if (itemAttachments != null)
            {
                if (itemAttachments.Count > 0)
                {
                    result = string.Empty;

                    for (int i = 0; i < itemAttachments.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment itemAttachment = null;
                        try
                        {
                            itemAttachment = itemAttachments[i];

                            // Only the last entry is written without a trailing separator.
                            if (i == (itemAttachments.Count - 1))
                            {
                                result += itemAttachment.FileName;
                            }
                            else
                            {
                                result += itemAttachment.FileName + "; ";
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failed name read is logged and skipped, and the loop goes on with
                            // the next attachment.
                            Logger.Current.Log(exc.ToString(), Category.Exception, Priority.Medium);
                        }
                        finally
                        {
                            if (itemAttachment != null)
                            {
                                if (System.Runtime.InteropServices.Marshal.IsComObject(itemAttachment)) System.Runtime.InteropServices.Marshal.ReleaseComObject(itemAttachment);
                                itemAttachment = null;
                            }
                        }
                    }
                }
                // Clears the list once every element has been released, so no released COM
                // reference stays reachable through it.
                itemAttachments.Clear();
            }

            return result;
        }

        /// <summary>
        /// Counts regular attachments: 0 when there are none, and null only if an override of
        /// GetRealAttachments returns null. The loop exists only to release each kept COM
        /// reference, which this method owns once GetRealAttachments returns them.
        /// </summary>
        public virtual int? GetAttachmentsCount()
        {
            int? result = null;

            List<Microsoft.Office.Interop.Outlook.Attachment> itemAttachments = GetRealAttachments();
            if (itemAttachments != null)
            {
                result = itemAttachments.Count;
                if (itemAttachments.Count > 0)
                {
                    for (int i = 0; i < itemAttachments.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment itemAttachment = null;
                        try
                        {
                            itemAttachment = itemAttachments[i];
                        }
                        finally
                        {
                            if (itemAttachment != null)
                            {
                                if (System.Runtime.InteropServices.Marshal.IsComObject(itemAttachment)) System.Runtime.InteropServices.Marshal.ReleaseComObject(itemAttachment);
                                itemAttachment = null;
                            }
                        }
                    }
                }
                itemAttachments.Clear();
            }

            return result;
        }

        public virtual string GetBccNames()
        {
            return null;
        }

        public virtual string GetBccAddresses()
        {
            return null;
        }

        public virtual string GetCategories()
        {
            return null;
        }

        public virtual string GetCcNames()
        {
            return null;
        }

        public virtual string GetCcAddresses()
        {
            return null;
        }

        public virtual string GetConversationIndex()
        {
            return null;
        }

        public virtual string GetConversationTopic()
        {
            return null;
        }

        public virtual string GetFromName()
        {
            return null;
        }

        public virtual string GetFromAddress()
        {
            return null;
        }

        /// <summary>
        /// Derives the answer from GetAttachmentsCount: a count of 2 gives true, 0 gives false and
        /// null gives null. Embedded MHTML parts are not counted, so an item whose only attachments
        /// are embedded reports false.
        /// </summary>
        public virtual bool? GetHasAttachments()
        {
            int? attachmentsCount = GetAttachmentsCount();
            if (attachmentsCount != null)
            {
                return attachmentsCount > 0;
            }

            return null;
        }

        public virtual int? GetImportance()
        {
            return null;
        }

        public virtual string GetMailboxName()
        {
            return null;
        }

        public virtual string GetMailboxAddress()
        {
            return null;
        }

        /// <summary>
        /// Reads the internet message id through the item's property accessor and returns it as
        /// text. Returns null when there is no accessor or the property value is null. Exceptions
        /// from GetProperty propagate, but the accessor is still released in finally.
        /// </summary>
        public virtual string GetMessageId()
        {
            string result = null;

            PropertyAccessor itemPropertyAccessor = null;
            try
            {
                itemPropertyAccessor = GetPropertyAccessor();
                if (itemPropertyAccessor != null)
                {
                    object messageIdPropertyValue = itemPropertyAccessor.GetProperty(PR_INTERNET_MESSAGE_ID);
                    if (messageIdPropertyValue != null)
                    {
                        result = messageIdPropertyValue.ToString();
                    }
                }
            }
            finally
            {
                if (itemPropertyAccessor != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(itemPropertyAccessor)) System.Runtime.InteropServices.Marshal.ReleaseComObject(itemPropertyAccessor);
                    itemPropertyAccessor = null;
                }
            }

            return result;
        }

        public virtual DateTime? GetReceivedTime()
        {
            return null;
        }

        public virtual DateTime? GetReceivedTimeUTC()
        {
            return null;
        }

        public virtual int? GetSensitivity()
        {
            return null;
        }

        public virtual DateTime? GetSentOn()
        {
            return null;
        }

        public virtual DateTime? GetSentOnUTC()
        {
            return null;
        }

        public virtual string GetSubject()
        {
            return null;
        }

        public virtual string GetToNames()
        {
            return null;
        }

        public virtual string GetToAddresses()
        {
            return null;
        }

        /// <summary>
        /// Collects the attachments that are not MHTML-embedded, using the same test as
        /// GetEmbeddedAttachments. Together the two lists cover every attachment that has a
        /// property accessor. Attachments kept in the list are returned unreleased, and the caller
        /// must release each one. Every other attachment, each per-attachment accessor and the
        /// collection itself are released here, even when a COM call throws.
        /// </summary>
        protected virtual List<Microsoft.Office.Interop.Outlook.Attachment> GetRealAttachments()
        {
            List<Microsoft.Office.Interop.Outlook.Attachment> result = new List<Microsoft.Office.Interop.Outlook.Attachment>();

            Microsoft.Office.Interop.Outlook.Attachments attachments = null;
            try
            {
                attachments = GetAttachments();
                if (attachments != null)
                {
                    // The COM collection is 1-based, so i runs from 1 to Count inclusive, with
                    // Count read once into j; with 3 attachments, i takes 1, 2 and 3.
                    for (int j = attachments.Count, i = 1; i <= j; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment attachment = null;
                        Microsoft.Office.Interop.Outlook.PropertyAccessor attachPA = null;

                        try
                        {
                            attachment = attachments[i];
                            if (attachment != null)
                            {
                                attachPA = attachment.PropertyAccessor;
                                // An attachment whose property accessor comes back null is left
                                // out of the result.
                                if (attachPA != null)
                                {
                                    // OLE attachments count as embedded without reading the flags;
                                    // for every other type, the flag property decides.
                                    bool isAttachmentMHTML = attachment.Type == OlAttachmentType.olOLE;
                                    if (!isAttachmentMHTML)
                                    {
                                        object itemAttachmentFlags = attachPA.GetProperty(PR_ATTACH_FLAGS);
                                        if (itemAttachmentFlags != null)
                                        {
                                            int flags = 0;
                                            // The flag is parsed from its string form, so a
                                            // missing or non-numeric value leaves the attachment
                                            // regular.
                                            if (int.TryParse(itemAttachmentFlags.ToString(), out flags))
                                            {
                                                if (flags == ATT_MHTML_REF)
                                                {
                                                    isAttachmentMHTML = true;
                                                }
                                            }
                                        }
                                    }

                                    if (!isAttachmentMHTML)
                                    {
                                        result.Add(attachment);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (attachPA != null)
                            {
                                if (Marshal.IsComObject(attachPA)) Marshal.ReleaseComObject(attachPA);
                                attachPA = null;
                            }

                            // Releases only references not handed to the caller; releasing one
                            // held in the result would leave the caller with a dead COM object.
                            if (attachment != null && !result.Contains(attachment))
                            {
                                if (Marshal.IsComObject(attachment)) Marshal.ReleaseComObject(attachment);
                                attachment = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (attachments != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(attachments)) System.Runtime.InteropServices.Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Counterpart of GetRealAttachments that keeps only embedded attachments: those of OLE
        /// type, or whose flags equal ATT_MHTML_REF. It follows the same ownership rule, so the
        /// returned references belong to the caller.
        /// </summary>
        internal virtual List<Microsoft.Office.Interop.Outlook.Attachment> GetEmbeddedAttachments()
        {
            List<Microsoft.Office.Interop.Outlook.Attachment> result = new List<Microsoft.Office.Interop.Outlook.Attachment>();

            Microsoft.Office.Interop.Outlook.Attachments attachments = null;
            try
            {
                attachments = GetAttachments();
                if (attachments != null)
                {
                    for (int j = attachments.Count, i = 1; i <= j; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Attachment attachment = null;
                        Microsoft.Office.Interop.Outlook.PropertyAccessor attachPA = null;

                        try
                        {
                            attachment = attachments[i];
                            if (attachment != null)
                            {
                                attachPA = attachment.PropertyAccessor;
                                if (attachPA != null)
                                {
                                    bool isAttachmentMHTML = attachment.Type == OlAttachmentType.olOLE;
                                    if (!isAttachmentMHTML)
                                    {
                                        object itemAttachmentFlags = attachPA.GetProperty(PR_ATTACH_FLAGS);
                                        if (itemAttachmentFlags != null)
                                        {
                                            int flags = 0;
                                            if (int.TryParse(itemAttachmentFlags.ToString(), out flags))
                                            {
                                                if (flags == ATT_MHTML_REF)
                                                {
                                                    isAttachmentMHTML = true;
                                                }
                                            }
                                        }
                                    }

                                    if (isAttachmentMHTML)
                                    {
                                        result.Add(attachment);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (attachPA != null)
                            {
                                if (Marshal.IsComObject(attachPA)) Marshal.ReleaseComObject(attachPA);
                                attachPA = null;
                            }

                            // Same rule as above: a kept reference is left for the caller to
                            // release.
                            if (attachment != null && !result.Contains(attachment))
                            {
                                if (Marshal.IsComObject(attachment)) Marshal.ReleaseComObject(attachment);
                                attachment = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (attachments != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(attachments)) System.Runtime.InteropServices.Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves the SMTP address in two steps: first the SMTP property on the recipient's own
        /// accessor, then, if that is blank, the address-entry overload. Every COM error is
        /// swallowed, so the result is null or blank instead of an exception when neither step
        /// succeeds. A null recipient also ends in null, because both reads throw into the empty
        /// catches.
        /// </summary>
        protected virtual string GetSmtpAddress(Microsoft.Office.Interop.Outlook.Recipient recipient)
        {
            string result = null;

            PropertyAccessor recipientPropertyAccessor = null;
            try
            {
                recipientPropertyAccessor = recipient.PropertyAccessor;
                result = recipientPropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
            }
            catch { }
            finally
            {
                if (recipientPropertyAccessor != null)
                {
                    if (Marshal.IsComObject(recipientPropertyAccessor)) Marshal.ReleaseComObject(recipientPropertyAccessor);
                    recipientPropertyAccessor = null;
                }
            }

            // Whitespace counts as missing, so a blank property value also triggers the fallback.
            if (string.IsNullOrWhiteSpace(result))
            {
                AddressEntry recipientAddressEntry = null;
                try
                {
                    recipientAddressEntry = recipient.AddressEntry;
                    result = GetSmtpAddress(recipientAddressEntry);
                }
                catch { }
                finally
                {
                    if (recipientAddressEntry != null)
                    {
                        if (Marshal.IsComObject(recipientAddressEntry)) Marshal.ReleaseComObject(recipientAddressEntry);
                        recipientAddressEntry = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For entries of type "EX" (any case), it first tries the Exchange user's primary SMTP
        /// address when the entry is a local or remote Exchange user. It then tries the entry's
        /// SMTP property. For every other non-null type, it returns Address as is. A null entry or
        /// a null type gives null. Reads of Type and AddressEntryUserType are not guarded here, so
        /// their errors reach the caller.
        /// </summary>
        protected virtual string GetSmtpAddress(Microsoft.Office.Interop.Outlook.AddressEntry addressEntry)
        {
            string result = null;

            if (addressEntry != null)
            {
                string type = addressEntry.Type;

                if (type != null)
                {
                    if (type.Equals("EX", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            if ((addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry) ||
                                (addressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry))
                            {
                                ExchangeUser exchangeUser = null;
                                try
                                {
                                    exchangeUser = addressEntry.GetExchangeUser();
                                    if (exchangeUser != null)
                                    {
                                        result = exchangeUser.PrimarySmtpAddress;
                                    }
                                }
                                catch { }
                                finally
                                {
                                    if (exchangeUser != null)
                                    {
                                        if (Marshal.IsComObject(exchangeUser)) Marshal.ReleaseComObject(exchangeUser);
                                        exchangeUser = null;
                                    }
                                }
                            }

                            // Runs for Exchange entries that are not users, and for users whose
                            // primary address came back blank or whose lookup threw.
                            if (string.IsNullOrWhiteSpace(result))
                            {
                                PropertyAccessor recipientPropertyAccessor = null;
                                try
                                {
                                    recipientPropertyAccessor = addressEntry.PropertyAccessor;
                                    try
                                    {
                                        result = recipientPropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
                                    }
                                    catch { }
                                }
                                catch { }
                                finally
                                {
                                    if (recipientPropertyAccessor != null)
                                    {
                                        if (Marshal.IsComObject(recipientPropertyAccessor)) Marshal.ReleaseComObject(recipientPropertyAccessor);
                                        recipientPropertyAccessor = null;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other type returns Address unchanged; e.g. an entry of type SMTP
                        // returns its stored address.
                        result = addressEntry.Address;
                    }
                }
            }

            return result;
        }
    }
}
