using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Outlook
{
	using Outlook = Microsoft.Office.Interop.Outlook;

	/// <summary>
	/// Outlook TaskRequestAcceptItem.
	/// </summary>
	public class TaskRequestAcceptItem : OutlookItem
	{
		#region " Constructors "

		/// <summary>
		/// Constructor.
		/// </summary>
		public TaskRequestAcceptItem(Outlook.TaskRequestAcceptItem outlookItem)
		{
			// Wraps an Outlook TaskRequestAcceptItem. GetRecipients returns null rather than a
			// collection, so callers must null-check it.
			OutlookItem = outlookItem;
		}

		#endregion

		#region " Properties "

		/// <summary>
		/// Gets the Outlook item.
		/// </summary>
		public Outlook.TaskRequestAcceptItem OutlookItem { get; private set; }

		#endregion
		
		#region " Methods "

		/// <summary>
		/// Gets the inspector for the Outlook item.
		/// </summary>
		/// <returns>The inspector.</returns>
		public override Outlook.Inspector GetInspector()
		{
			// Returns the item's inspector property. No window is shown by this call.
			return OutlookItem.GetInspector;
		}

		/// <summary>
		/// Gets the property accessor for the Outlook item.
		/// </summary>
		/// <returns>The property accessor.</returns>
		public override Outlook.PropertyAccessor GetPropertyAccessor()
		{
			return OutlookItem.PropertyAccessor;
		}

		/// <summary>
		/// Gets the attachment collection from the Outlook item.
		/// </summary>
		/// <returns>The attachment collection.</returns>
		public override Outlook.Attachments GetAttachments()
		{
			return OutlookItem.Attachments;
		}

		/// <summary>
		/// Gets the recipient collection from the Outlook item.
		/// </summary>
		/// <returns>The recipient collection.</returns>
		public override Outlook.Recipients GetRecipients()
		{
			// Always returns null for this item type, so code iterating recipients must guard
			// against it.
			return null;
		}

		/// <summary>
		/// Gets the entry id of the Outlook item.
		/// </summary>
		/// <returns>Entry ID string.</returns>
		public override string GetEntryId()
		{
			return OutlookItem.EntryID;
		}

		/// <summary>
		/// Categorizes the Outlook item.
		/// </summary>
		/// <param name="categories">Category names.</param>
		public override void Categorize(string categories)
		{
			OutlookItem.Categories = categories;
			// Save is required for the new categories to reach the store.
			OutlookItem.Save();
		}

		/// <summary>
		/// Marks the Outlook item as read.
		/// </summary>
		public override void MarkAsRead()
		{
			OutlookItem.UnRead = false;
			// UnRead is written to the store only by this Save.
			OutlookItem.Save();
		}

		/// <summary>
		/// Moves the Outlook item to the specified folder.
		/// </summary>
		/// <param name="outlookFolder">Destination folder.</param>
		public override void Move(Outlook.Folder outlookFolder)
		{
			OutlookItem.Move(outlookFolder);
		}

		/// <summary>
		/// Saves the Outlook item to the specified file path.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="saveAsHtml">Should the item be saved as an HTML file.</param>
		public override void SaveAs(string filePath, bool saveAsHtml = false)
		{
			if (saveAsHtml)
			{
				OutlookItem.SaveAs(filePath, Outlook.OlSaveAsType.olHTML);
			}
			else
			{
				// Missing.Value stands for the omitted optional format argument, so Outlook picks
				// its default format for the item.
				OutlookItem.SaveAs(filePath, System.Reflection.Missing.Value);
			}
		}

		#endregion

		#region " Overrides "

		/// <summary>
		/// Release the resources associated to the managed objects.
		/// </summary>
		protected override void DisposeManagedResouces()
		{
			if (OutlookItem != null)
			{
				// The item is released only if it is a COM wrapper. It is then cleared so a second
				// dispose is a no-op.
				if (Marshal.IsComObject(OutlookItem)) Marshal.ReleaseComObject(OutlookItem);
				OutlookItem = null;
			}
		}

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
			return OutlookItem.Categories;
		}

		public override string GetConversationIndex()
		{
			return OutlookItem.ConversationIndex;
		}

		public override string GetConversationTopic()
		{
			return OutlookItem.ConversationTopic;
		}

		public override bool? GetHasAttachments()
		{
			return base.GetHasAttachments();
		}

		public override int? GetImportance()
		{
			// Exposes the OlImportance enum as its integer value.
			return (int)OutlookItem.Importance;
		}

		public override string GetMessageId()
		{
			return base.GetMessageId();
		}

		#endregion
	}
}
