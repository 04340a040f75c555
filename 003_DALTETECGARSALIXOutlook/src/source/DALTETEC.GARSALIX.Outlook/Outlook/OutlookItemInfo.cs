namespace DALTETEC.GARSALIX.Outlook
{
    using System;

    using Microsoft.Office.Interop.Outlook;


    public class OutlookItemInfo
    {
        #region Constructors

        private OutlookItemInfo() { }

        #endregion


        #region Properties

        public Guid InstanceId { get; private set; }

        public OutlookItemType ItemType { get; private set; }

        public string EntryId { get; private set; } 
        
        public string Subject { get; private set; }

        public DateTime CreationOrReceivedTime { get; set; }

        #endregion


        #region Functions

        public static OutlookItemInfo FromOutlookItem(object outlookItem)
        {
            if (outlookItem == null)
            {
                throw new ArgumentNullException("outlookItem");
            }

            OutlookItemType outlookItemType = OutlookItem.ResolveItemType(outlookItem);

            OutlookItemInfo outlookItemInfo = new OutlookItemInfo();
            
            outlookItemInfo.InstanceId = Guid.NewGuid();
            outlookItemInfo.ItemType = outlookItemType;

            switch (outlookItemType)
            {
                case OutlookItemType.AppointmentItem:
                    {
                        outlookItemInfo.EntryId = ((AppointmentItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((AppointmentItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((AppointmentItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.ContactItem:
                    {
                        outlookItemInfo.EntryId = ((ContactItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((ContactItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((ContactItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.DistListItem:
                    {
                        outlookItemInfo.EntryId = ((DistListItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((DistListItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((DistListItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.DocumentItem:
                    {
                        outlookItemInfo.EntryId = ((DocumentItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((DocumentItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((DocumentItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.JournalItem:
                    {
                        outlookItemInfo.EntryId = ((JournalItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((JournalItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((JournalItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.MailItem:
                    {
                        outlookItemInfo.EntryId = ((MailItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((MailItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((MailItem)outlookItem).ReceivedTime;

                        break;
                    }
                case OutlookItemType.MeetingItem:
                    {
                        outlookItemInfo.EntryId = ((MeetingItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((MeetingItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((MeetingItem)outlookItem).ReceivedTime;

                        break;
                    }
                case OutlookItemType.MobileItem:
                    {
                        outlookItemInfo.EntryId = ((MobileItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((MobileItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((MobileItem)outlookItem).ReceivedTime;

                        break;
                    }
                case OutlookItemType.NoteItem:
                    {
                        outlookItemInfo.EntryId = ((NoteItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((NoteItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((NoteItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.PostItem:
                    {
                        outlookItemInfo.EntryId = ((PostItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((PostItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((PostItem)outlookItem).ReceivedTime;

                        break;
                    }
                case OutlookItemType.RemoteItem:
                    {
                        outlookItemInfo.EntryId = ((RemoteItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((RemoteItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((RemoteItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.ReportItem:
                    {
                        outlookItemInfo.EntryId = ((ReportItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((ReportItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((ReportItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.SharingItem:
                    {
                        outlookItemInfo.EntryId = ((SharingItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((SharingItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((SharingItem)outlookItem).ReceivedTime;

                        break;
                    }
                case OutlookItemType.StorageItem:
                    {
                        outlookItemInfo.EntryId = ((StorageItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((StorageItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((StorageItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskItem:
                    {
                        outlookItemInfo.EntryId = ((TaskItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((TaskItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((TaskItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskRequestAcceptItem:
                    {
                        outlookItemInfo.EntryId = ((TaskRequestAcceptItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((TaskRequestAcceptItem)outlookItem).Subject;
                        
                        outlookItemInfo.CreationOrReceivedTime = ((TaskRequestAcceptItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskRequestDeclineItem:
                    {
                        outlookItemInfo.EntryId = ((TaskRequestDeclineItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((TaskRequestDeclineItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((TaskRequestDeclineItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskRequestItem:
                    {
                        outlookItemInfo.EntryId = ((TaskRequestItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((TaskRequestItem)outlookItem).Subject;
                        
                        outlookItemInfo.CreationOrReceivedTime = ((TaskRequestItem)outlookItem).CreationTime;

                        break;
                    }
                case OutlookItemType.TaskRequestUpdateItem:
                    {
                        outlookItemInfo.EntryId = ((TaskRequestUpdateItem)outlookItem).EntryID;
                        outlookItemInfo.Subject = ((TaskRequestUpdateItem)outlookItem).Subject;

                        outlookItemInfo.CreationOrReceivedTime = ((TaskRequestUpdateItem)outlookItem).CreationTime;

                        break;
                    }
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
