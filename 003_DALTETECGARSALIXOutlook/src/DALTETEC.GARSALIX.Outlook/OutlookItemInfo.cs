/*
 * Builds a small snapshot of an Outlook COM item that keeps no reference to the object itself.
 * FromOutlookItem asks OutlookItem.ResolveItemType for the item's kind. It then casts to the
 * matching interop interface to copy EntryID, Subject and one timestamp. Mail, meeting, mobile,
 * post and sharing items supply ReceivedTime, and the remaining recognised kinds supply
 * CreationTime. Every call gets a fresh InstanceId, and a kind not handled by the switch yields a
 * snapshot with only InstanceId and ItemType set.
 */
namespace DALTETEC.GARSALIX.Outlook
{
    using System;

    using Microsoft.Office.Interop.Outlook;


    public class OutlookItemInfo
    {
        #region Constructors

        /// <summary>
        /// Private so that instances come only from FromOutlookItem and always have an InstanceId
        /// and ItemType.
        /// </summary>
        private OutlookItemInfo() { }

        #endregion


        #region Properties

        /// <summary>
        /// A new value per snapshot: two snapshots of the same item share EntryId but differ here.
        /// </summary>
        public Guid InstanceId { get; private set; }

        public OutlookItemType ItemType { get; private set; }

        /// <summary>
        /// Stays null, like Subject, when the item's kind falls to the default case.
        /// </summary>
        public string EntryId { get; private set; } 
        
        public string Subject { get; private set; }

        /// <summary>
        /// Unlike the other properties its setter is public, so callers can overwrite it. It holds
        /// DateTime.MinValue when the kind is not handled.
        /// </summary>
        public DateTime CreationOrReceivedTime { get; set; }

        #endregion


        #region Functions

        public static OutlookItemInfo FromOutlookItem(object outlookItem)
        {
            // A null item is rejected before any type resolution or COM access.
            if (outlookItem == null)
            {
                throw new ArgumentNullException("outlookItem");
            }

            // Each case below casts on the strength of this result; if the resolved kind did not
            // match the object's real interface, the cast would throw InvalidCastException out of
            // this method.
            OutlookItemType outlookItemType = OutlookItem.ResolveItemType(outlookItem);

            OutlookItemInfo outlookItemInfo = new OutlookItemInfo();
            
            // Set before the switch so it is present even when no case matches.
            outlookItemInfo.InstanceId = Guid.NewGuid();
            outlookItemInfo.ItemType = outlookItemType;

            switch (outlookItemType)
            {
                // For appointments the creation time is stored, not the start time.
                case OutlookItemType.AppointmentItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.AppointmentItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.AppointmentItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.AppointmentItem)outlookItem).CreationTime;

                        break;
                    }
                // Contacts store Subject and CreationTime the same way as appointments.
                case OutlookItemType.ContactItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.ContactItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.ContactItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.ContactItem)outlookItem).CreationTime;

                        break;
                    }
                // Distribution lists take the same creation-time path.
                case OutlookItemType.DistListItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.DistListItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.DistListItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.DistListItem)outlookItem).CreationTime;

                        break;
                    }
                // Document items take the same creation-time path.
                case OutlookItemType.DocumentItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.DocumentItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.DocumentItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.DocumentItem)outlookItem).CreationTime;

                        break;
                    }
                // Journal entries store their creation time, not the entry's own start.
                case OutlookItemType.JournalItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.JournalItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.JournalItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.JournalItem)outlookItem).CreationTime;

                        break;
                    }
                // Mail items store ReceivedTime, the first of the five kinds that do.
                case OutlookItemType.MailItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.MailItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.MailItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.MailItem)outlookItem).ReceivedTime;

                        break;
                    }
                // Meeting items also store ReceivedTime, matching mail.
                case OutlookItemType.MeetingItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.MeetingItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.MeetingItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.MeetingItem)outlookItem).ReceivedTime;

                        break;
                    }
                // Mobile items store ReceivedTime like mail.
                case OutlookItemType.MobileItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.MobileItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.MobileItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.MobileItem)outlookItem).ReceivedTime;

                        break;
                    }
                // Note items store CreationTime.
                case OutlookItemType.NoteItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.NoteItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.NoteItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.NoteItem)outlookItem).CreationTime;

                        break;
                    }
                // Post items store ReceivedTime like mail.
                case OutlookItemType.PostItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.PostItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.PostItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.PostItem)outlookItem).ReceivedTime;

                        break;
                    }
                // Remote items store CreationTime even though they are mail headers, so sorting
                // them with mail by this value mixes the two time kinds.
                case OutlookItemType.RemoteItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.RemoteItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.RemoteItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.RemoteItem)outlookItem).CreationTime;

                        break;
                    }
                // Report items likewise store CreationTime, not ReceivedTime.
                case OutlookItemType.ReportItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.ReportItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.ReportItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.ReportItem)outlookItem).CreationTime;

                        break;
                    }
                // Sharing items store ReceivedTime like mail.
                case OutlookItemType.SharingItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.SharingItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.SharingItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.SharingItem)outlookItem).ReceivedTime;

                        break;
                    }
                // Storage items store CreationTime.
                case OutlookItemType.StorageItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.StorageItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.StorageItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.StorageItem)outlookItem).CreationTime;

                        break;
                    }
                // Task items store CreationTime; the due and start dates are not copied.
                case OutlookItemType.TaskItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.TaskItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.TaskItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.TaskItem)outlookItem).CreationTime;

                        break;
                    }
                // The four task request kinds each use their own interface but copy the same three
                // values with CreationTime.
                case OutlookItemType.TaskRequestAcceptItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.TaskRequestAcceptItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.TaskRequestAcceptItem)outlookItem).Subject;
                        
                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.TaskRequestAcceptItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskRequestDeclineItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.TaskRequestDeclineItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.TaskRequestDeclineItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.TaskRequestDeclineItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskRequestItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.TaskRequestItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.TaskRequestItem)outlookItem).Subject;
                        
                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.TaskRequestItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskRequestUpdateItem:
                    {
                        outlookItemInfo.EntryId = ((Microsoft.Office.Interop.Outlook.TaskRequestUpdateItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((Microsoft.Office.Interop.Outlook.TaskRequestUpdateItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((Microsoft.Office.Interop.Outlook.TaskRequestUpdateItem)outlookItem).CreationTime;

                        break;
                    }
                // Unhandled kinds return a partly filled snapshot rather than throwing.
                default:
                    {
                        break;
                    }
            }

            return outlookItemInfo;
        }

        #endregion
    }
}
