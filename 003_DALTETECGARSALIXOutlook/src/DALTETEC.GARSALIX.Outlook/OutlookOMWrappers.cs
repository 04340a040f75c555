/*
 * Wraps three Outlook interop item kinds (remote, journal and document items) as subclasses of
 * OutlookItem, so callers can read, tag, move, save and release any of them through one set of
 * overrides. Each wrapper keeps the COM object given to its constructor and forwards most calls
 * straight to it, while a few overrides pass through to the base class unchanged. Categorize and
 * MarkAsRead call Save at once, so each change is persisted on its own. After disposal the wrapped
 * reference is null, so any later call on the wrapper throws NullReferenceException.
 */
namespace DALTETEC.GARSALIX.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    // Outlook OM wrapper classes
    public class RemoteItem : OutlookItem
    {
        /// <summary>
        /// The reference is stored as is with no null check, so a null item only fails when a
        /// member is first used.
        /// </summary>
        public RemoteItem(Outlook.RemoteItem outlookItem)
        {
            this.OutlookItem = outlookItem;
        }

        /// <summary>
        /// The interop object that every override forwards to; only the constructor and disposal
        /// assign it.
        /// </summary>
        public Outlook.RemoteItem OutlookItem { get; private set; }

        /// <summary>
        /// GetInspector is a property on the interop item, so this returns the item's Inspector
        /// rather than invoking a method.
        /// </summary>
        public override Microsoft.Office.Interop.Outlook.Inspector GetInspector()
        {
            return this.OutlookItem.GetInspector;
        }


        public override Microsoft.Office.Interop.Outlook.PropertyAccessor GetPropertyAccessor()
        {
            return this.OutlookItem.PropertyAccessor;
        }

        public override Microsoft.Office.Interop.Outlook.Attachments GetAttachments()
        {
            return this.OutlookItem.Attachments;
        }

        /// <summary>
        /// Callers must treat a null result as no recipients for this item kind, not as an error.
        /// </summary>
        public override Microsoft.Office.Interop.Outlook.Recipients GetRecipients()
        {
            // no such property
            return null;
        }

        public override string GetEntryId()
        {
            return this.OutlookItem.EntryID;
        }

        /// <summary>
        /// The argument replaces the whole Categories string rather than adding to it, so existing
        /// categories must be passed back in to keep them; Save then writes the change to the store
        /// immediately.
        /// </summary>
        public override void Categorize(string categories)
        {
            this.OutlookItem.Categories = categories;
            this.OutlookItem.Save();
        }

        /// <summary>
        /// Sets UnRead to false and then saves, so the read state is stored and not only changed in
        /// memory.
        /// </summary>
        public override void MarkAsRead()
        {
            this.OutlookItem.UnRead = false;
            this.OutlookItem.Save();
        }

        /// <summary>
        /// Unlike Categorize and MarkAsRead, there is no Save after Move.
        /// </summary>
        public override void Move(Microsoft.Office.Interop.Outlook.Folder outlookFolder)
        {
            this.OutlookItem.Move(outlookFolder);
        }

        /// <summary>
        /// With saveAsHtml true the item is written as HTML; otherwise the type argument is left
        /// out and Outlook uses its default save type.
        /// </summary>
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                this.OutlookItem.SaveAs(filePath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olHTML);
            }
            else
            {
                this.OutlookItem.SaveAs(filePath);
            }
        }

        /// <summary>
        /// ReleaseComObject is called only when the item really is a COM object, since that call
        /// throws for plain managed objects; nulling the property afterwards makes a second call a
        /// no-op.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            if (this.OutlookItem != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(this.OutlookItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(this.OutlookItem);
                this.OutlookItem = null;                
            }
        }

        // non member methods
        public override string GetAttachmentsNames()
        {
            // Delegates to the OutlookItem base unchanged, as do the other base calls in this
            // section.
            return base.GetAttachmentsNames();
        }

        public override int? GetAttachmentsCount()
        {
            return base.GetAttachmentsCount();
        }
        /// <summary>
        /// Returns the same Categories string that Categorize overwrites.
        /// </summary>
        public override string GetCategories()
        {
            return this.OutlookItem.Categories;
        }
        /// <summary>
        /// ConversationIndex and ConversationTopic are read straight from the item with no
        /// conversion.
        /// </summary>
        public override string GetConversationIndex()
        {
            return this.OutlookItem.ConversationIndex;
        }
        public override string GetConversationTopic()
        {
            return this.OutlookItem.ConversationTopic;
        }
        public override bool? GetHasAttachments()
        {
            return base.GetHasAttachments();
        }
        public override string GetMessageId()
        {
            return base.GetMessageId();
        }
        /// <summary>
        /// Casts the Sensitivity enum to int, so this override never returns null despite the
        /// nullable return type.
        /// </summary>
        public override int? GetSensitivity()
        {
            return (int)this.OutlookItem.Sensitivity;
        }
        public override string GetSubject()
        {
            return this.OutlookItem.Subject;
        }
    }

    /// <summary>
    /// Follows the same pattern as RemoteItem, but journal items expose Recipients and Importance,
    /// so GetRecipients returns the item's collection and GetImportance is overridden.
    /// </summary>
    public class JournalItem : OutlookItem
    {
        public JournalItem(Outlook.JournalItem outlookItem)
        {
            this.OutlookItem = outlookItem;
        }

        public Outlook.JournalItem OutlookItem { get; private set; }

        public override Microsoft.Office.Interop.Outlook.Inspector GetInspector()
        {
            return this.OutlookItem.GetInspector;
        }


        public override Microsoft.Office.Interop.Outlook.PropertyAccessor GetPropertyAccessor()
        {
            return this.OutlookItem.PropertyAccessor;
        }

        public override Microsoft.Office.Interop.Outlook.Attachments GetAttachments()
        {
            return this.OutlookItem.Attachments;
        }

        public override Microsoft.Office.Interop.Outlook.Recipients GetRecipients()
        {
            return this.OutlookItem.Recipients;
        }

        public override string GetEntryId()
        {
            return this.OutlookItem.EntryID;
        }

        public override void Categorize(string categories)
        {
            this.OutlookItem.Categories = categories;
            this.OutlookItem.Save();
        }

        public override void MarkAsRead()
        {
            this.OutlookItem.UnRead = false;
            this.OutlookItem.Save();
        }

        public override void Move(Microsoft.Office.Interop.Outlook.Folder outlookFolder)
        {
            this.OutlookItem.Move(outlookFolder);
        }

        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                this.OutlookItem.SaveAs(filePath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olHTML);
            }
            else
            {
                this.OutlookItem.SaveAs(filePath);
            }
        }

        /// <summary>
        /// Releases the COM reference once and clears it, as in RemoteItem.
        /// </summary>
        protected override void DisposeManagedResouces()
        {
            if (this.OutlookItem != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(this.OutlookItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(this.OutlookItem);
                this.OutlookItem = null;
            }
        }

        // non member methods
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
            return this.OutlookItem.Categories;
        }
        public override string GetConversationIndex()
        {
            return this.OutlookItem.ConversationIndex;
        }
        public override string GetConversationTopic()
        {
            return this.OutlookItem.ConversationTopic;
        }
        public override bool? GetHasAttachments()
        {
            return base.GetHasAttachments();
        }
        /// <summary>
        /// Casts OlImportance to int: a high-importance entry gives 2, normal gives 1, low gives 0.
        /// </summary>
        public override int? GetImportance()
        {
            return (int)this.OutlookItem.Importance;
        }
        public override string GetMessageId()
        {
            return base.GetMessageId();
        }
        public override int? GetSensitivity()
        {
            return (int)this.OutlookItem.Sensitivity;
        }
        public override string GetSubject()
        {
            return this.OutlookItem.Subject;
        }
    }

    /// <summary>
    /// Like RemoteItem it has no recipients, but it does override GetImportance; RemoteItem does
    /// not, so GetImportance on a RemoteItem takes the base behavior.
    /// </summary>
    public class DocumentItem : OutlookItem
    {
        public DocumentItem(Outlook.DocumentItem outlookItem)
        {
            this.OutlookItem = outlookItem;
        }

        public Outlook.DocumentItem OutlookItem { get; private set; }

        public override Microsoft.Office.Interop.Outlook.Inspector GetInspector()
        {
            return this.OutlookItem.GetInspector;
        }


        public override Microsoft.Office.Interop.Outlook.PropertyAccessor GetPropertyAccessor()
        {
            return this.OutlookItem.PropertyAccessor;
        }

        public override Microsoft.Office.Interop.Outlook.Attachments GetAttachments()
        {
            return this.OutlookItem.Attachments;
        }

        /// <summary>
        /// Always null, so callers must check before enumerating.
        /// </summary>
        public override Microsoft.Office.Interop.Outlook.Recipients GetRecipients()
        {
            return null;
        }

        public override string GetEntryId()
        {
            return this.OutlookItem.EntryID;
        }

        public override void Categorize(string categories)
        {
            this.OutlookItem.Categories = categories;
            this.OutlookItem.Save();
        }

        public override void MarkAsRead()
        {
            this.OutlookItem.UnRead = false;
            this.OutlookItem.Save();
        }

        public override void Move(Microsoft.Office.Interop.Outlook.Folder outlookFolder)
        {
            this.OutlookItem.Move(outlookFolder);
        }

        /// <summary>
        /// The HTML branch passes olHTML explicitly; the other branch relies on Outlook's default
        /// type for document items.
        /// </summary>
        public override void SaveAs(string filePath, bool saveAsHtml = false)
        {
            if (saveAsHtml)
            {
                this.OutlookItem.SaveAs(filePath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olHTML);
            }
            else
            {
                this.OutlookItem.SaveAs(filePath);
            }
        }

        protected override void DisposeManagedResouces()
        {
            if (this.OutlookItem != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(this.OutlookItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(this.OutlookItem);
                this.OutlookItem = null;
            }
        }

        // non member methods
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
            return this.OutlookItem.Categories;
        }
        public override string GetConversationIndex()
        {
            return this.OutlookItem.ConversationIndex;
        }
        public override string GetConversationTopic()
        {
            return this.OutlookItem.ConversationTopic;
        }
        public override bool? GetHasAttachments()
        {
            return base.GetHasAttachments();
        }
        public override int? GetImportance()
        {
            return (int)this.OutlookItem.Importance;
        }
        public override string GetMessageId()
        {
            return base.GetMessageId();
        }
        public override int? GetSensitivity()
        {
            return (int)this.OutlookItem.Sensitivity;
        }
        public override string GetSubject()
        {
            return this.OutlookItem.Subject;
        }
    }
}
