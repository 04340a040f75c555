/*
 * Adapts an Outlook interop note item to the OutlookItem base. Only the inspector, property
 * accessor, entry ID, categories, subject, move and save-as pass through to the note, and the
 * message ID defers to the base. Attachments, recipients, conversation data, importance and
 * sensitivity all return null. Disposing the wrapper releases the note.
 */
using System;

using Microsoft.Office.Interop.Outlook;

namespace DALTETEC.GARSALIX.Outlook
{
    public class NoteItem : OutlookItem
    {
        public NoteItem(Microsoft.Office.Interop.Outlook.NoteItem outlookItem)
            : base()
        {
            OutlookItem = outlookItem;
        }

        public Microsoft.Office.Interop.Outlook.NoteItem OutlookItem { get; private set; }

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
            return null;
        }

        public override Recipients GetRecipients()
        {
            return null;
        }

        public override string GetEntryId()
        {
            return OutlookItem.EntryID;
        }

        /// <summary>
        /// Replaces the whole categories string, then saves the note immediately.
        /// </summary>
        public override void Categorize(string categories)
        {
            OutlookItem.Categories = categories;
            OutlookItem.Save();
        }

        public override void Move(Folder outlookFolder)
        {
            OutlookItem.Move(outlookFolder);
        }

        /// <summary>
        /// Saves as HTML when saveAsHtml is true; otherwise Type.Missing lets Outlook choose the
        /// default format.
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


        /// <summary>
        /// Releases the wrapped note and sets it to null.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            if (OutlookItem != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(OutlookItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(OutlookItem);
                OutlookItem = null;
            }
        }

        public override string GetAttachmentsNames()
        {
            return null;
        }

        public override int? GetAttachmentsCount()
        {
            return null;
        }


        public override string GetCategories()
        {
            return OutlookItem.Categories;
        }

        public override string GetConversationIndex()
        {
            return null;
        }

        public override string GetConversationTopic()
        {
            return null;
        }


        public override bool? GetHasAttachments()
        {
            return null;
        }


        public override int? GetImportance()
        {
            return null;
        }


        /// <summary>
        /// The message ID comes from the base implementation rather than from the note.
        /// </summary>
        public override string GetMessageId()
        {
            return base.GetMessageId();
        }



        public override int? GetSensitivity()
        {
            return null;
        }


        public override string GetSubject()
        {
            return OutlookItem.Subject;
        }
    }

}
