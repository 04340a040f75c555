/*
 * Enumerates Outlook item kinds with fixed numeric values, such as MailItem and TaskItem, listed
 * alphabetically from 1 to 19.
 */
namespace DALTETEC.GARSALIX.Outlook
{
    public enum OutlookItemType
    {
        /// <summary>
        /// Zero is the default, so an unassigned OutlookItemType reads as Unkown.
        /// </summary>
        Unkown = 0,
        AppointmentItem = 1,
        ContactItem = 2,
        DistListItem = 3,
        DocumentItem = 4,
        JournalItem = 5,
        MailItem = 6,
        MeetingItem = 7,
        MobileItem = 8,
        NoteItem = 9,
        PostItem = 10,
        RemoteItem = 11,
        ReportItem = 12,
        SharingItem = 13,
        StorageItem = 14,
        TaskItem = 15,
        TaskRequestAcceptItem = 16,
        TaskRequestDeclineItem = 17,
        TaskRequestItem = 18,
        TaskRequestUpdateItem = 19,
    }
}
