/*
 * Tests the OutlookItem wrapper over in-memory Outlook mail objects. FromOutlookItem picks a
 * wrapper for the object, and its getters flatten the sender, recipients, dates and attachments
 * into strings, counts and nullable dates. Mail() builds a sent message with a sender, two To
 * recipients and one CC recipient, and each test changes one aspect before wrapping it.
 * Multi-valued results are joined with a semicolon and a space in the order the entries were
 * added, and a field with no entries gives null rather than an empty string.
 */
using System;

using DALTETEC.GARSALIX.Outlook;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Outlook
{
    public class OutlookItemTests
    {
        /// <summary>
        /// Sent is true so the date getters report the SentOn and ReceivedTime set here. The
        /// recipient types decide whether an entry shows up in the To getters or the CC getters.
        /// </summary>
        private static OutlookMailItem Mail()
        {
            var mail = new OutlookMailItem { Subject = "Quarterly report", Sent = true };
            mail.From("Ann Smith", "ann@example.com");
            mail.SentOn = new DateTime(2024, 3, 1, 9, 30, 0);
            mail.ReceivedTime = new DateTime(2024, 3, 1, 9, 31, 0);
            mail.RecipientList.Add("Bob", "bob@example.com", OlMailRecipientType.olTo);
            mail.RecipientList.Add("Carol", "carol@example.com", OlMailRecipientType.olTo);
            mail.RecipientList.Add("Dave", "dave@example.com", OlMailRecipientType.olCC);
            return mail;
        }

        [Fact]
        public void Mail_wrapper_reads_subject_sender_recipients_dates_and_attachments()
        {
            var mail = Mail();
            // Attachments are added by full path, but the names getter reports only the file-name
            // part of each.
            mail.AttachmentList.Add(@"C:\files\report.xlsx", null, null, null);
            mail.AttachmentList.Add(@"C:\files\notes.txt", null, null, null);

            var item = OutlookItem.FromOutlookItem(mail);

            // A mail object gets the mail wrapper, which also implements the getters used below.
            Assert.IsType<DALTETEC.GARSALIX.Outlook.MailItem>(item);
            Assert.Equal("Quarterly report", item.GetSubject());
            Assert.Equal("Ann Smith", item.GetFromName());
            Assert.Equal("ann@example.com", item.GetFromAddress());
            // The two To recipients are joined in the order they were added; the CC recipient is
            // left out.
            Assert.Equal("Bob; Carol", item.GetToNames());
            Assert.Equal("bob@example.com; carol@example.com", item.GetToAddresses());
            // A single CC entry gives its address with no separator, and the absence of any BCC
            // recipient gives null.
            Assert.Equal("dave@example.com", item.GetCcAddresses());
            Assert.Null(item.GetBccAddresses());
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), item.GetSentOn());
            Assert.Equal(new DateTime(2024, 3, 1, 9, 31, 0), item.GetReceivedTime());
            Assert.Equal("report.xlsx; notes.txt", item.GetAttachmentsNames());
            Assert.Equal(2, item.GetAttachmentsCount());
            // Holds because two non-inline attachments were added above.
            Assert.True(item.GetHasAttachments());
        }

        [Fact]
        public void Inline_html_parts_are_not_counted_as_attachments()
        {
            var mail = Mail();
            mail.AttachmentList.Add(@"C:\files\report.xlsx", null, null, null);
            var inlineImage = (OutlookAttachment)mail.AttachmentList.Add("image001.png", null, null, null);
            // An attachment whose flags property holds 4 is expected to be left out of both the
            // names and the count, leaving only the workbook.
            inlineImage.Properties.Values[OutlookAttachment.AttachFlagsProperty] = 4;

            var item = OutlookItem.FromOutlookItem(mail);

            Assert.Equal("report.xlsx", item.GetAttachmentsNames());
            Assert.Equal(1, item.GetAttachmentsCount());
        }

        [Fact]
        public void Unsent_mail_has_no_dates()
        {
            var mail = Mail();
            // Only Sent changes here: the dates set in Mail() remain on the object, yet both
            // getters return null.
            mail.Sent = false;

            var item = OutlookItem.FromOutlookItem(mail);

            Assert.Null(item.GetSentOn());
            Assert.Null(item.GetReceivedTime());
        }

        [Fact]
        public void Exchange_sender_address_is_read_through_the_exchange_user()
        {
            var mail = Mail();
            // With the sender type set to EX, the stored sender address is an Exchange directory
            // path. The test expects the getter to return the address from the sender's
            // ExchangeUser instead.
            mail.SenderEmailType = "EX";
            mail.SenderEmailAddress = "/o=Org/ou=Exchange/cn=Recipients/cn=ann";
            var sender = (OutlookAddressEntry)mail.Sender;
            sender.Type = "EX";
            sender.AddressEntryUserType = OlAddressEntryUserType.olExchangeUserAddressEntry;
            sender.ExchangeUser = new OutlookExchangeUser("ann.smith@example.com");

            var item = OutlookItem.FromOutlookItem(mail);

            Assert.Equal("ann.smith@example.com", item.GetFromAddress());
        }

        [Fact]
        public void Item_types_are_resolved_and_unknown_objects_give_no_wrapper()
        {
            // ResolveItemType accepts any object: a plain string resolves to Unkown, and
            // FromOutlookItem then returns null instead of throwing.
            Assert.Equal(OutlookItemType.MailItem, OutlookItem.ResolveItemType(new OutlookMailItem()));
            Assert.Equal(OutlookItemType.Unkown, OutlookItem.ResolveItemType("not an Outlook item"));
            Assert.Null(OutlookItem.FromOutlookItem("not an Outlook item"));
        }

        [Fact]
        public void Categorize_and_mark_as_read_save_the_item()
        {
            var mail = Mail();
            var item = OutlookItem.FromOutlookItem(mail);

            // Each call saves the item once, so the two calls leave SaveCount at 2, along with the
            // category and the cleared UnRead flag.
            item.Categorize("Projects");
            item.MarkAsRead();

            Assert.Equal("Projects", mail.Categories);
            Assert.False(mail.UnRead);
            Assert.Equal(2, mail.SaveCount);
        }
    }
}
