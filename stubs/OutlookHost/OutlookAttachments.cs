// Stand-in for the Outlook host: the attachments of an item held in memory.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// The attachments of an item, by 1-based index.
    /// </summary>
    public class OutlookAttachments : Attachments
    {
        public OutlookAttachments()
        {
            List = new List<OutlookAttachment>();
        }

        public List<OutlookAttachment> List { get; private set; }

        public int Count { get { return List.Count; } }

        public Attachment this[object Index] { get { return List[System.Convert.ToInt32(Index) - 1]; } }

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // the file name of a Windows or Unix path
            string path = System.Convert.ToString(Source);
            var attachment = new OutlookAttachment(path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1), OlAttachmentType.olByValue);
            List.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }

    /// <summary>
    /// One attachment: file name, kind and MAPI properties (PR_ATTACH_FLAGS marks inline MHTML parts).
    /// </summary>
    public class OutlookAttachment : Attachment
    {
        public OutlookAttachment(string fileName, OlAttachmentType type)
        {
            FileName = fileName;
            Type = type;
            Properties = new OutlookPropertyAccessor();
            Properties.Values[AttachFlagsProperty] = 0;
        }

        /// <summary>
        /// PR_ATTACH_FLAGS: 4 (ATT_MHTML_REF) marks a part of an HTML body rather than a real attachment.
        /// </summary>
        public const string AttachFlagsProperty = "http://schemas.microsoft.com/mapi/proptag/0x37140003";

        public OutlookPropertyAccessor Properties { get; private set; }

        public string FileName { get; private set; }

        public OlAttachmentType Type { get; private set; }

        public PropertyAccessor PropertyAccessor { get { return Properties; } }
    }
}
